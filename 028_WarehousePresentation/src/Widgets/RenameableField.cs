using System;
using System.Collections.Generic;
using Gtk;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>A caption that is clicked to rename what it names; it carries the caller's data by key.</summary>
	public class RenameableField : EventBox
	{
		readonly Label label = new Label { Xalign = 0 };

		public Dictionary<string, object> Data { get; } = new Dictionary<string, object> ();

		public string Markup
		{
			set { label.Markup = value; }
		}

		public RenameableField (string markup)
		{
			Markup = markup;
			Add (label);
			ShowAll ();
		}

		public RenameableField SetData (string key, object value)
		{
			Data [key] = value;
			return this;
		}

		public RenameableField SetOnClick (EventHandler handler)
		{
			ButtonReleaseEvent += (o, args) => handler (this, EventArgs.Empty);
			return this;
		}
	}
}
