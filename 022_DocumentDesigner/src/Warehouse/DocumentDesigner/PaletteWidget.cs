using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Component.Documenting;

namespace Warehouse.DocumentDesigner
{
	/// <summary>
	/// The designer's palette: a button for each kind of item a form can take. A button is the source
	/// a new item is dragged from (its Data names the item's type under FormDrawableObject, which the
	/// design surface creates on a drop); double-clicking one raises PaletteObjectDoubleClicked.
	/// </summary>
	public class PaletteWidget : Gtk.VBox
	{
		private event EventHandler PaletteObjectDoubleClicked;

		public PaletteWidget ()
		{
			Add ("Text box", typeof (PlaceholderTextBox));
			Add ("Horizontal line", typeof (HorizontalLineItem));
			Add ("Vertical line", typeof (LineItem));
			Add ("Picture", typeof (PictureElement));
			Add ("QR code", typeof (QRCodeItem));
			Add ("Barcode", typeof (BarcodeItem));
			Add ("Frame", typeof (BoxDesignItem));
			ShowAll ();
		}

		private void Add (string text, Type type)
		{
			var button = new Button (Translator.GetString (text)) { Relief = ReliefStyle.None };
			button.Data [typeof (FormDrawableObject)] = type;
			button.ButtonPressEvent += OnButtonPress;
			PackStart (button, false, false, 0);
		}

		// Before the button's own handler, which takes the press.
		[GLib.ConnectBefore]
		private void OnButtonPress (object sender, ButtonPressEventArgs args)
		{
			if (args.Event.Type == Gdk.EventType.TwoButtonPress)
				PaletteObjectDoubleClicked?.Invoke (sender, EventArgs.Empty);
		}

		public void AddPaletteObjectDoubleClicked (EventHandler handler)
		{
			PaletteObjectDoubleClicked += handler;
		}
	}
}
