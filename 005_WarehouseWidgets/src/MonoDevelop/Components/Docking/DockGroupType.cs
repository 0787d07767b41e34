/*
 * Lists the three dock group kinds: horizontal, vertical and tabbed.
 */
namespace MonoDevelop.Components.Docking
{
	enum DockGroupType
	{
		Horizontal,
		Vertical,
		Tabbed
	}
}
