/*
 * Serves as a booking-sheet page whose caption depends on the view type and which holds whatever
 * booking list it is handed. The constructor fills exactly one of the two caption fields from the
 * profile's plural location name and leaves the other empty. AssignBookings and AssignBookings2
 * both store the list that GetBookings returns. The operation number passed in is kept and
 * returned by GetBookingId.
 */
using System.Collections.Generic;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class BookingSheetLocation : OperationPageBase
{
    private readonly string locationName = string.Empty;
    private readonly string locationTypeName = string.Empty;
    private List<Booking> statusReservations;
    private readonly long statusFilterLocationId;
    public BookingSheetLocation(int statusOperationNumber, BookingConfiguration configuration, BookingProfile profile)
    {
        // For Locations or LocationAndLocationType the caption goes to LocationName, and for any
        // other view type it goes to LocationTypeName. For example, a plural name "rooms" with an
        // unchanged translation gives "Rooms number".
        if (configuration.BookingSheetViewType == BookingSheetViewType.Locations || configuration.BookingSheetViewType == BookingSheetViewType.LocationAndLocationType)
        {
            locationName = Str.ToFirstUpper(string.Format(Translator.GetString("{0} number"), profile.LocationPluralName));
        }
        else
        {
            locationTypeName = Str.ToFirstUpper(string.Format(Translator.GetString("{0} number"), profile.LocationPluralName));
        }

        // The int operation number widens to long and is stored without any check.
        statusFilterLocationId = statusOperationNumber;
    }

    public override string LocationName => locationName;

    public override string LocationTypeName => locationTypeName;

    /// <summary>
    /// Always reports 4, and assignments are ignored.
    /// </summary>
    public override int LocationStatus
    {
        get => 4;
        set
        {
        }
    }
    /// <summary>
    /// Returns null until a list has been assigned.
    /// </summary>
    public List<Booking> GetBookings() => statusReservations;
    public void AssignBookings2(List<Booking> listReservation) => statusReservations = listReservation;

    public long GetBookingId() => statusFilterLocationId;

    public override void AssignBookings(List<Booking> listReservation)
    {
        AssignBookings2(listReservation);
    }
}
