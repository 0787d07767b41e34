using System;
using System.Collections.Generic;
using Warehouse.Data.Model;
using Warehouse.Presentation.OS;

namespace Warehouse.Presentation.Search
{
	/// <summary>
	/// One hit of a search provider: its text, the action offered on it under a label, and the
	/// label and value pairs that describe it, built only when they are asked for.
	/// </summary>
	public class SearchResult
	{
		public string Text { get; }

		public string ActionLabel { get; private set; }

		public Action Action { get; private set; }

		private Func<string []> description;

		public SearchResult (string text)
		{
			Text = text;
		}

		public SearchResult SetAction (string label, Action action)
		{
			ActionLabel = label;
			Action = action;
			return this;
		}

		public SearchResult SetDescription (Func<string []> getDescription)
		{
			description = getDescription;
			return this;
		}

		/// <summary>The provider this result stands for (a main-menu command's), asked with the words typed after it.</summary>
		public SearchProviderBase SearchProvider { get; set; }

		/// <summary>What that provider last found for those words.</summary>
		public SearchResult [] SubResults { get; set; } = new SearchResult [0];

		public void Activate ()
		{
			Action?.Invoke ();
		}

		/// <summary>The main window's menu commands that carry a search provider, one result each: what the search entry completes from.</summary>
		public static BindingListModel<SearchResult> GetAutoCompleteModel ()
		{
			var results = new List<SearchResult> ();
			if (PresentationDomain.MainForm != null)
				AddMenuResults (PresentationDomain.MainForm.MainMenu, results);
			return new BindingListModel<SearchResult> (results);
		}

		static void AddMenuResults (MenuItemCollectionBase items, List<SearchResult> results)
		{
			foreach (MenuItemBase item in items) {
				if (item.SearchProvider != null)
					results.Add (new SearchResult ((item.Item?.Child as Gtk.Label)?.Text ?? item.Name) { SearchProvider = item.SearchProvider }
						.SetAction (item.Name, () => item.Item?.Activate ()));
				AddMenuResults (item.SubItems, results);
			}
		}

		/// <summary>Label and value pairs, one after the other.</summary>
		public string [] GetDescription ()
		{
			return description == null ? new string [0] : description ();
		}
	}
}
