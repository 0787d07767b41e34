/*
 * A book page tied to one Location that delegates its drawing to a flow layout of LocationButtons.
 * It resizes that layout to the page's allocation and disposes its buttons along with the page.
 * When a layout is assigned whose panel icon refers to a stored attachment, the attachment image
 * becomes the layout background.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Component;

internal sealed class LocationBookPage : Warehouse.Widgets.CustomDraw.CustomDrawBookPage
{
	private readonly Location location;
	private CustomDrawFlowLayout<LocationButton, Warehouse.TouchScreen.Entity> layout;

	public LocationBookPage (object container, string name, Location location) : base (container, name)
	{
		this.location = location;
	}

	public Location GetLocation ()
	{
		return location;
	}

	public CustomDrawFlowLayout<LocationButton, Warehouse.TouchScreen.Entity> GetFlowLayout ()
	{
		return layout;
	}

	public void SetFlowLayout (CustomDrawFlowLayout<LocationButton, Warehouse.TouchScreen.Entity> layout)
	{
		// Reassigning the same layout does nothing, so its background is not reloaded.
		if (this.layout == layout)
			return;
		this.layout = layout;
		CustomConfig ipanel = null;
		// Only icons beginning with the attachment marker are looked up; a null settings object or
		// icon skips the background.
		if (this.layout.PanelSettings?.Icon?.StartsWith (DatabaseSeeder.AttachmentMarker) ?? false) {
			ipanel = Warehouse.TouchScreen.Entity.GetAttachment (this.layout.PanelSettings.Icon);
		}
		if (ipanel != null)
			this.layout.SetBackground (ipanel.Data.LoadGtkImage ());
	}

	protected override void RecalculateWindowSizes (CustomDrawContext context)
	{
		base.RecalculateWindowSizes (context);
		if (layout != null) {
			layout.Allocation = Allocation;
		}
	}

	public override void OnDraw (CustomDrawContext context)
	{
		// Size recalculation is deferred until the next draw after it has been requested.
		if (this.recalculateWindowSizesRequested) {
			this.RecalculateWindowSizes (context);
		}

		if (layout != null)
			layout.OnDraw (context);
	}

	public override void Dispose ()
	{
		base.Dispose ();
		if (layout != null) {
			// Only LocationButton entries are disposed; other entities in the layout are left
			// alone.
			foreach (LocationButton r in layout.Entities.OfType<LocationButton> ()) {
				r.Dispose ();
			}
		}
	}
}
