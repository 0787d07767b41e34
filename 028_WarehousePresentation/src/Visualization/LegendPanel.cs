using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Widgets;

namespace Warehouse.Presentation.Visualization
{
	/// <summary>What the labels of a chart's slices show.</summary>
	public enum LabelMode
	{
		Empty,
		Percentage,
		Value,
		Name,
		NameValue,
		NamePercentage
	}

	/// <summary>
	/// A chart in <see cref="Alignment"/> with its legend, a row or column of
	/// <see cref="LegendItem"/>s, on the side <see cref="Position"/> names (none hides it).
	/// Toggling an item raises <see cref="ItemToggled"/> with the item as sender.
	/// </summary>
	public class LegendPanel : Table
	{
		private readonly Alignment alignment = new Alignment (0f, 0f, 1f, 1f);
		private Box items = new HBox (false, 2);
		private WidgetPosition position = WidgetPosition.Bottom;
		private const int ItemWidth = 130;

		public event EventHandler ItemToggled;

		public LegendPanel () : base (3, 3, false)
		{
			alignment.Show ();
			Attach (alignment, 1, 2, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 0);
			PlaceItems ();
		}

		public Alignment Alignment => alignment;

		public WidgetPosition Position
		{
			get { return position; }
			set
			{
				position = value;
				PlaceItems ();
			}
		}

		public void Add (LegendItem item)
		{
			item.Toggled += (sender, args) => ItemToggled?.Invoke (sender, args);
			item.WidthRequest = ItemWidth;
			item.Show ();
			items.PackStart (item, false, false, 0);
		}

		public void Clear ()
		{
			foreach (Widget child in items.Children) {
				items.Remove (child);
				child.Destroy ();
			}
		}

		private void PlaceItems ()
		{
			if (items.Parent != null)
				Remove (items);
			bool vertical = position == WidgetPosition.Left || position == WidgetPosition.Right;
			if (vertical != items is VBox) {
				Box moved = vertical ? (Box) new VBox (false, 2) : new HBox (false, 2);
				foreach (Widget child in items.Children) {
					items.Remove (child);
					moved.PackStart (child, false, false, 0);
				}
				items = moved;
			}
			switch (position) {
			case WidgetPosition.Top:
				Attach (items, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 2, 2);
				break;
			case WidgetPosition.Bottom:
				Attach (items, 1, 2, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 2, 2);
				break;
			case WidgetPosition.Left:
				Attach (items, 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 2, 2);
				break;
			case WidgetPosition.Right:
				Attach (items, 2, 3, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 2, 2);
				break;
			default:
				return;
			}
			items.Show ();
		}
	}

	/// <summary>The legend's settings on a visualizer settings page: where it stands and how wide its items are.</summary>
	public class LegendSettingsPanel : Alignment
	{
		private readonly ComboBox cboPosition = ComboBox.NewText ();
		private readonly SpinButton spbItemWidth = new SpinButton (20, 500, 10);
		private static readonly WidgetPosition [] positions = { WidgetPosition.None, WidgetPosition.Top, WidgetPosition.Bottom, WidgetPosition.Left, WidgetPosition.Right };

		public LegendSettingsPanel () : base (0f, 0f, 1f, 0f)
		{
			var table = new Table (2, 2, false) { ColumnSpacing = 4, RowSpacing = 2 };
			table.Attach (new Label (Translator.GetString ("Position:")) { Xalign = 0f }, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			table.Attach (new Label (Translator.GetString ("Item width:")) { Xalign = 0f }, 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			foreach (WidgetPosition p in positions)
				cboPosition.AppendText (Translator.GetString (p == WidgetPosition.None ? "Hidden" : p.ToString ()));
			cboPosition.Active = 2;
			table.Attach (cboPosition, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			table.Attach (spbItemWidth, 1, 2, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			table.ShowAll ();
			Add (table);
		}

		public WidgetPosition Position
		{
			get { return cboPosition.Active < 0 ? WidgetPosition.None : positions [cboPosition.Active]; }
			set { cboPosition.Active = Math.Max (0, Array.IndexOf (positions, value)); }
		}

		public int ItemWidth
		{
			get { return spbItemWidth.ValueAsInt; }
			set { spbItemWidth.Value = value; }
		}
	}
}
