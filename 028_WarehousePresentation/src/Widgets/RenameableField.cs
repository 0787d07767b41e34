using System;
using System.Collections.Generic;
using Gtk;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A name shown as text that the user clicks to rename what it names: it keeps the values the
	/// page ties to it (Data) and calls the page's handler back when clicked.
	/// </summary>
	public class RenameableField : EventBox
	{
		readonly Label label = new Label { Xalign = 0 };
		EventHandler clicked;

		public Dictionary<string, object> Data { get; } = new Dictionary<string, object> ();

		public string Markup
		{
			set { label.Markup = value; }
		}

		public RenameableField (string markup)
		{
			Markup = markup;
			Add (label);
			ButtonPressEvent += (o, args) => clicked?.Invoke (this, EventArgs.Empty);
			ShowAll ();
		}

		public RenameableField SetData (string key, object value)
		{
			Data [key] = value;
			return this;
		}

		public RenameableField SetOnClick (EventHandler handler)
		{
			clicked += handler;
			return this;
		}
	}
}
