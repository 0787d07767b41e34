/*
 * A book page that hosts one booking plan flow layout for a given location. When the layout's
 * panel icon starts with a resolved prefix, the page paints the layout's background from the
 * matching attachment. SetLayout swaps the hosted layout, disposing whatever child widget came
 * first.
 */
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation.Widgets;
using Warehouse.Widgets;
using Warehouse.AdvancedOperations.Bookings;
internal sealed class BookingPlanPage2 : EntityBookPage
{
    readonly Location location;
    FlowLayout<LocationBookingButton, BookingPlanEntity> flwBookingPlan;
    public BookingPlanPage2(FlowLayout<LocationBookingButton, BookingPlanEntity> flwBookingPlan, string pageTitle, Location xtraArgs)  
    {
        this.location = xtraArgs;
        this.PageTitle = pageTitle;
		this.flwBookingPlan = flwBookingPlan;
        flwBookingPlan.Show();
        Add(flwBookingPlan);
		CustomConfig attachment = null;
		// The null-conditional chain with ?? false treats missing panel settings or a missing icon
		// as no match, so no attachment lookup happens.
		if (flwBookingPlan.PanelSettings?.Icon?.StartsWith(StringResolver.ResolveString(-1290940879)) ?? false)
			attachment = BookingPlanEntity.GetAttachment(flwBookingPlan.PanelSettings.Icon);
		// A lookup that finds nothing leaves the layout's background unchanged.
		if (attachment != null)
				flwBookingPlan.SetBackground(attachment.Data.LoadGtkImage());
    }

    public Location GetLocation()
    {
        return location;
    }

    public FlowLayout<LocationBookingButton, BookingPlanEntity> GetLayout()
    {
        return flwBookingPlan;
    }
    public void SetLayout(FlowLayout<LocationBookingButton, BookingPlanEntity> flwBookingPlan)
    {
        // The old first child is removed and disposed before the null check. Passing null
        // therefore empties the page, and the field still points at the disposed layout.
        if (Children.Length > 0)
        {
            Gtk.Widget flwBookingPlan0 = Children[0];
            Remove(flwBookingPlan0);
            flwBookingPlan0.Dispose();
        }
        if (flwBookingPlan == null) return;
        this.flwBookingPlan = flwBookingPlan;
        this.flwBookingPlan.Show();
        Add(this.flwBookingPlan);
    }
}
