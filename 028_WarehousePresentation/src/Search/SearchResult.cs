using System;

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

		/// <summary>Label and value pairs, one after the other.</summary>
		public string [] GetDescription ()
		{
			return description == null ? new string [0] : description ();
		}
	}
}
