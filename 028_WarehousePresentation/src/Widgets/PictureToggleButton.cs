using Gtk;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>A toggle button with a picture before its text.</summary>
	public class PictureToggleButton : ToggleButton
	{
		public PictureToggleButton (string text, string imageName)
		{
			var box = new HBox (false, 4);
			box.PackEnd (new Label { TextWithMnemonic = text ?? string.Empty }, false, false, 0);
			if (!string.IsNullOrEmpty (imageName))
				box.PackStart (FormHelper.LoadImage (imageName), false, false, 0);
			Add (box);
			box.ShowAll ();
		}
	}
}
