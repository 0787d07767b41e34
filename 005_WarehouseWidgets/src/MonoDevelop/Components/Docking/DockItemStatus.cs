/*
 * Names the three status values a dock item can hold.
 */
namespace MonoDevelop.Components.Docking {
    public enum DockItemStatus {

		Dockable,
		Floating,
		AutoHide,
	}
}
