/*
 * Lets a dock item supply its own label widget, built for a given orientation.
 */
using Gtk;

namespace MonoDevelop.Components.Docking
{
	public interface IDockItemLabelProvider
	{
		Widget CreateLabel (Orientation orientation);
	}
}
