namespace Warehouse.Widgets.CustomDraw
{
	/// <summary>
	/// A widget that takes the key presses its host window receives.
	/// </summary>
	public interface IKeyboardHandlingWidget
	{
		void OnKeyPressEvent (object o, Gtk.KeyPressEventArgs args);
	}
}
