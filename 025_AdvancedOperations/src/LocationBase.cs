/*
 * Defines location rows that expose a name, a type name, a status and a hook for receiving
 * bookings. BookingLocation2 stands for a single aggregated row. It puts one translated label into
 * either its name or its type name, depending on the sheet view type. It reports a fixed status
 * and holds whatever booking list it is handed.
 */
using System.Collections.Generic;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Data;

internal abstract class LocationBase
{
    public abstract string LocationName { get; }

    public abstract string LocationTypeName { get; }

    /// <summary>The name the sheet's first column shows and its filter matches.</summary>
    public string Value => LocationName;

    public abstract int LocationStatus { get; set; }

    /// <summary>
    /// The default does nothing, so a subclass that does not override this ignores the bookings
    /// passed to it.
    /// </summary>
    public virtual void AssignBookings(List<Booking> bookings) { }
}

internal sealed class BookingLocation2 : OperationPageBase
{
    private List<Booking> bookings;

    private readonly long locationId;

    private readonly string locationName = string.Empty;

    private readonly string locationTypeName = string.Empty;

    /// <summary>
    /// In the Locations and LocationAndLocationType views the label becomes the name and the type
    /// name stays empty; in every other view it is the reverse. The int id is widened to long for
    /// storage.
    /// </summary>
    public BookingLocation2(int locationId, BookingConfiguration configuration)
    {
        if (configuration.BookingSheetViewType.IsIn(BookingSheetViewType.Locations, BookingSheetViewType.LocationAndLocationType))
        {
            locationName = Translator.GetString("AggregatedOperations");
        }
        else
        {
            locationTypeName = Translator.GetString("AggregatedOperations");
        }

        this.locationId = locationId;
    }

    public override string LocationName => locationName;

    public override string LocationTypeName => locationTypeName;

    public override int LocationStatus
    {
        // The status is constant; the setter discards any assigned value.
        get => 4;
        set { }
    }

    public List<Booking> GetBookings()
    {
        // Returns null until StoreBookings or AssignBookings has been called.
        return bookings;
    }

    public void StoreBookings(List<Booking> bookings)
    {
        this.bookings = bookings;
    }

    public long GetLocationId()
    {
        return locationId;
    }

    /// <summary>
    /// Replaces the stored list reference with the given one rather than merging the two.
    /// </summary>
    public override void AssignBookings(List<Booking> bookings)
    {
        StoreBookings(bookings);
    }
}
