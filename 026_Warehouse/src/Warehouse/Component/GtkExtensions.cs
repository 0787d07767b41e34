using System.Collections;
using Gtk;
using Warehouse.Business.Geometry;
using System.Collections.Generic;

namespace Warehouse.Component
{
	/// <summary>
	/// Helpers on Gtk# widgets and Gdk types used across the program.
	/// </summary>
	public static partial class GtkExtensions
	{
		/// <summary>
		/// Sets the text of a label, as markup or with a mnemonic when the label uses them.
		/// </summary>
		public static void SetText (this Label label, string text)
		{
			ComponentHelper.SetLabelText (label, text);
		}

		/// <summary>Shows the style's text in the label with the style's markup.</summary>
		public static void SetMarkup (this Label label, PangoStyle style)
		{
			label.Markup = style.GetMarkup ();
		}

		public static void SetLabelText (this Label label, string text)
		{
			ComponentHelper.SetLabelText (label, text);
		}

		/// <summary>
		/// Sets the text of the first label inside a button or other container;
		/// <paramref name="useMnemonic"/> says whether an underscore marks the mnemonic key.
		/// </summary>
		public static void SetChildLabelText (this Container container, string text, bool useMnemonic = true)
		{
			Label label = FindChild<Label> (container);
			if (label == null)
				return;
			label.UseUnderline = useMnemonic;
			ComponentHelper.SetLabelText (label, text);
		}

		/// <summary>Shows the style's text, with its markup, in the first label inside a button or other container.</summary>
		public static void SetChildLabelText (this Container container, PangoStyle style, bool useMnemonic = true)
		{
			Label label = FindChild<Label> (container);
			if (label == null)
				return;
			label.UseUnderline = useMnemonic;
			label.SetMarkup (style);
		}

		/// <summary>
		/// Shows the picture of <paramref name="image"/> in the first image inside a button or
		/// other container, or in the one named <paramref name="childName"/>.
		/// </summary>
		public static void SetChildImage (this Container container, Image image, string childName = null)
		{
			ComponentHelper.SetChildImage (container, childName, image);
		}

		/// <summary>
		/// Fills a combo with <paramref name="items"/>, each shown by <paramref name="textMember"/>
		/// and standing for <paramref name="valueMember"/>, and selects <paramref name="selected"/>;
		/// with <paramref name="addEmpty"/> an empty item comes first.
		/// </summary>
		public static void Load (this ComboBox combo, IEnumerable items, string valueMember, string textMember, object selected = null, bool addEmpty = false)
		{
			ComponentHelper.LoadComboBox (combo, items, valueMember, textMember, selected, addEmpty);
		}

		public static object GetSelectedValue (this ComboBox combo)
		{
			return ComponentHelper.GetComboValue (combo);
		}

		public static T GetSelectedValue<T> (this ComboBox combo)
		{
			object value = ComponentHelper.GetComboValue (combo);
			return value is T typed ? typed : default (T);
		}

		/// <summary>
		/// Makes the item that stands for <paramref name="value"/> active; with no such item none is.
		/// </summary>
		public static void SetSelection (this ComboBox combo, object value)
		{
			SetSelection (combo, itemValue => Equals (itemValue, value) || itemValue != null && value != null && itemValue.ToString () == value.ToString ());
		}

		/// <summary>
		/// Makes the first item whose value <paramref name="match"/> accepts active; with none none is.
		/// </summary>
		public static void SetSelection (this ComboBox combo, System.Func<object, bool> match)
		{
			// The values are matched after the walk, so that an error of the match reaches the caller
			// rather than Gtk's callback.
			var values = new List<object> ();
			combo.Model?.Foreach ((model, path, iter) => {
				values.Add (ComponentHelper.GetComboValue (model, iter));
				return false;
			});
			combo.Active = values.FindIndex (value => match (value));
		}

		/// <summary>
		/// The text shown by the active item of a combo.
		/// </summary>
		public static string GetSelectedText (this ComboBox combo)
		{
			if (!combo.GetActiveIter (out TreeIter iter))
				return (combo as ComboBoxEntry)?.Entry.Text;
			return combo.Model.GetValue (iter, 0) as string;
		}

		public static void SetEllipsize (this ComboBox combo, Pango.EllipsizeMode mode)
		{
			foreach (CellRenderer cell in combo.Cells)
				if (cell is CellRendererText text)
					text.Ellipsize = mode;
		}

		/// <summary>
		/// Takes the child out of a bin and destroys it.
		/// </summary>
		public static void DestroyChild (this Bin bin)
		{
			Widget child = bin.Child;
			if (child == null)
				return;
			bin.Remove (child);
			child.Destroy ();
		}

		/// <summary>Destroys the bin's child and shows <paramref name="child"/> in its place; null leaves the bin empty.</summary>
		public static void ReplaceChild (this Bin bin, Widget child)
		{
			bin.DestroyChild ();
			if (child == null)
				return;
			bin.Add (child);
			child.Show ();
		}

		public static void DestroyChildren (this Container container)
		{
			foreach (Widget child in container.Children) {
				container.Remove (child);
				child.Destroy ();
			}
		}

		private static T FindChild<T> (Widget widget) where T : Widget
		{
			if (widget is T found)
				return found;
			if (widget is Container container)
				foreach (Widget child in container.Children) {
					T result = FindChild<T> (child);
					if (result != null)
						return result;
				}
			return null;
		}

		/// <summary>
		/// Redraws <paramref name="widget"/> once the main loop is idle.
		/// </summary>
		public static void QueueDrawIdle (this Gtk.Widget widget)
		{
			GLib.Idle.Add (() => {
				widget.QueueDraw ();
				return false;
			});
		}

		public static RectangleD GetRectangleD (this Gdk.Rectangle rectangle)
		{
			return new RectangleD (rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
		}

		public static RectangleI GetRectangleI (this Gdk.Rectangle rectangle)
		{
			return new RectangleI (rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
		}

		/// <summary>A Gdk colour as an opaque ColorD.</summary>
		public static ColorD ToColorD (this Gdk.Color color)
		{
			return new ColorD (color.Red / 65535.0, color.Green / 65535.0, color.Blue / 65535.0);
		}

		/// <summary>A stored colour as a Gdk colour: each 0-255 channel fills the 16-bit range.</summary>
		public static Gdk.Color ToGDKColor (this Warehouse.Business.ColorSetting color)
		{
			return new Gdk.Color (color.Red, color.Green, color.Blue);
		}

		public static Warehouse.Business.ColorSetting ToColorSetting (this Gdk.Color color)
		{
			return new Warehouse.Business.ColorSetting ((byte) (color.Red >> 8), (byte) (color.Green >> 8), (byte) (color.Blue >> 8));
		}

		/// <summary>
		/// Fills a combo with pairs: each stands for its Key and shows its Value, or, with
		/// <paramref name="keyValues"/>, stands for its Value and shows its Key; the item standing for
		/// <paramref name="selectedValue"/> is selected.
		/// </summary>
		public static void Load<TKey, TValue> (this ComboBox combo, IEnumerable<KeyValuePair<TKey, TValue>> items, bool keyValues = false, object selectedValue = null)
		{
			ComponentHelper.LoadComboBox (combo, items, keyValues ? "Value" : "Key", keyValues ? "Key" : "Value", selectedValue);
		}

		/// <summary>Attaches the child to the table's cells from left to right and top to bottom, with the table's own options.</summary>
		public static void AttachLegacy (this Table table, Widget child, uint leftAttach, uint rightAttach, uint topAttach, uint bottomAttach,
			AttachOptions xoptions, AttachOptions yoptions, uint xpadding, uint ypadding)
		{
			table.Attach (child, leftAttach, rightAttach, topAttach, bottomAttach, xoptions, yoptions, xpadding, ypadding);
		}

		/// <summary>The text the active item of a combo shows; empty when none is active.</summary>
		public static string GetComboText (this ComboBox combo)
		{
			return combo.GetSelectedText () ?? string.Empty;
		}
	}
}
