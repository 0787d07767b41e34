/*
 * Operation page for one booking location that carries the location's id, one header label and the
 * bookings assigned to it.
 */
using System.Collections.Generic;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

internal sealed class BookingLocationInfo : OperationPageBase
{
    /// <summary>
    /// Null until AssignBookings or SetBookings stores a list; GetBookings hands back that same
    /// stored reference.
    /// </summary>
    List<Booking> availability;
    readonly long locationId;

    readonly string locationNameLabel = string.Empty;
    readonly string locationTypeNameLabel = string.Empty;

    public BookingLocationInfo(int locationId, BookingConfiguration configuration, BookingProfile bookingProfile)
    {
        // Only one of the two labels is filled, chosen by the sheet view type; the other stays
        // empty, so either LocationName or LocationTypeName returns an empty string.
        if (configuration.BookingSheetViewType.IsIn(BookingSheetViewType.Locations, BookingSheetViewType.LocationAndLocationType))
            this.locationNameLabel = Str.ToFirstUpper(string.Format(Translator.GetString("{0}Name", "Filter"), bookingProfile.LocationPluralName));
        else
            this.locationTypeNameLabel = Str.ToFirstUpper(string.Format(Translator.GetString("{0}Name", "Filter"), bookingProfile.LocationPluralName));

        this.locationId = locationId;
    }

    public override string LocationName => this.locationNameLabel;

    public override string LocationTypeName => this.locationTypeNameLabel;

    /// <summary>
    /// Always reports 4 and discards any assignment.
    /// </summary>
    public override int LocationStatus
    {
        get => 4;
        set { }
    }

    public List<Booking> GetBookings() => this.availability;

    public void SetBookings(List<Booking> availability) => this.availability = availability;

    public long GetLocationId() => this.locationId;

    /// <summary>
    /// Stores the list as given, replacing any previous one.
    /// </summary>
    public override void AssignBookings(List<Booking> locationAvailability)
    {
       this.SetBookings(locationAvailability);
    }
}
