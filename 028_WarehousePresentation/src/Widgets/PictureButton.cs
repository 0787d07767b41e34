using System;
using Gtk;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A button with a picture before its text; given a drop-down menu, a click opens the menu
	/// under the button.
	/// </summary>
	public class PictureButton : Button
	{
		readonly HBox box = new HBox (false, 4);
		readonly Label label = new Label ();
		Image image;

		public Menu DropDownMenu { get; set; }

		public PictureButton (string text, string imageName = null)
		{
			label.TextWithMnemonic = text ?? string.Empty;
			box.PackEnd (label, false, false, 0);
			Add (box);
			if (!string.IsNullOrEmpty (imageName))
				SetImage (FormHelper.LoadImage (imageName));
			box.ShowAll ();
		}

		public void SetImage (Image picture)
		{
			if (image != null)
				box.Remove (image);
			image = picture;
			if (image == null)
				return;
			box.PackStart (image, false, false, 0);
			image.Show ();
		}

		protected override void OnClicked ()
		{
			base.OnClicked ();
			if (DropDownMenu == null)
				return;
			DropDownMenu.ShowAll ();
			DropDownMenu.Popup (null, null, PositionMenu, 0, Gtk.Global.CurrentEventTime);
		}

		void PositionMenu (Menu menu, out int x, out int y, out bool pushIn)
		{
			GdkWindow.GetOrigin (out x, out y);
			x += Allocation.X;
			y += Allocation.Y + Allocation.Height;
			pushIn = true;
		}
	}
}
