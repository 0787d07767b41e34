using System;
using System.Collections.Generic;
using Gtk;

namespace Warehouse.Component
{
	/// <summary>
	/// Suggests, under an entry, the entities whose text holds what was typed, through Gtk's
	/// entry completion.
	/// </summary>
	public abstract class EntryAutoComplete
	{
		private Entry entry;

		/// <summary>The entry the suggestions are shown for; setting it attaches them.</summary>
		public Entry Entry
		{
			get => entry;
			set
			{
				if (entry != null) {
					entry.Changed -= OnEntryChanged;
					entry.Completion = null;
				}
				entry = value;
				if (entry == null)
					return;
				entry.Completion = CreateCompletion ();
				entry.Changed += OnEntryChanged;
			}
		}

		protected abstract EntryCompletion CreateCompletion ();

		/// <summary>Loads the suggestions when the user first types.</summary>
		protected abstract void OnEntryChanged (object sender, EventArgs e);
	}

	/// <summary>Suggestions of entities of type T, shown by their text (ToString).</summary>
	public class EntryAutoComplete<T> : EntryAutoComplete
	{
		// the text shown and the entity's index in entities
		private readonly ListStore store = new ListStore (typeof (string), typeof (int));
		private readonly List<T> entities = new List<T> ();
		private IEnumerable<T> sourceModel;
		private bool loaded;

		/// <summary>The name the suggestions are known by.</summary>
		public string Name { get; }

		public EntryAutoComplete (string name)
		{
			Name = name;
		}

		/// <summary>The entities suggested; when unset they are asked for (OnModelRequested) when the user first types.</summary>
		public IEnumerable<T> SourceModel
		{
			get => sourceModel;
			set
			{
				sourceModel = value;
				loaded = false;
			}
		}

		public Func<IEnumerable<T>> OnModelRequested { get; set; }

		public event EventHandler<EntryAutoCompleteSelectedEventArgs<T>> Selected;

		protected override EntryCompletion CreateCompletion ()
		{
			var completion = new Completion (this) { Model = store, TextColumn = 0, MinimumKeyLength = 1 };
			completion.MatchFunc = (c, key, iter) => ((string) store.GetValue (iter, 0) ?? string.Empty).IndexOf (key, StringComparison.CurrentCultureIgnoreCase) >= 0;
			return completion;
		}

		// The pick comes through the signal's class handler: Gtk#'s MatchSelected event isn't raised for it.
		private class Completion : EntryCompletion
		{
			private readonly EntryAutoComplete<T> owner;

			public Completion (EntryAutoComplete<T> owner)
			{
				this.owner = owner;
			}

			protected override bool OnMatchSelected (TreeModel model, TreeIter iter)
			{
				bool handled = base.OnMatchSelected (model, iter);
				owner.OnSelected (owner.entities [(int) model.GetValue (iter, 1)]);
				return handled;
			}
		}

		protected override void OnEntryChanged (object sender, EventArgs e)
		{
			if (loaded)
				return;
			loaded = true;
			store.Clear ();
			entities.Clear ();
			if (sourceModel == null && OnModelRequested != null)
				sourceModel = OnModelRequested ();
			if (sourceModel == null)
				return;
			foreach (T entity in sourceModel) {
				store.AppendValues (entity?.ToString () ?? string.Empty, entities.Count);
				entities.Add (entity);
			}
		}

		/// <summary>Tells the handlers which entity the user picked.</summary>
		protected void OnSelected (T entity)
		{
			Selected?.Invoke (this, new EntryAutoCompleteSelectedEventArgs<T> { SelectedEntity = entity });
		}
	}
}
