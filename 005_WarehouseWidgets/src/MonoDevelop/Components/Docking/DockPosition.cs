/*
 * Names the six dock positions, including center and before-center.
 */
namespace MonoDevelop.Components.Docking
{
	enum DockPosition
	{
		Left,
		Right,
		Top,
		Bottom,
		Center,
		CenterBefore
	}
}
