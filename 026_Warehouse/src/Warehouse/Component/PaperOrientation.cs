namespace Warehouse.Component
{
	/// <summary>How a sheet lies on the paper; the values are Gtk.PageOrientation's.</summary>
	public enum PaperOrientation
	{
		Portrait,
		Landscape,
		PortraitReversed,
		LandscapeReversed
	}
}
