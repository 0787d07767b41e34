using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Xunit;

/// <summary>
/// 015's hotel bookings as the program reads them by their type: a booking's stays (rooms, dates,
/// guests, rates) with the sales of their nights, saved and read again, their states changed, the
/// price rules of rooms and dates, on SQLite and MariaDB.
/// </summary>
[Collection("ModulesDatabase")]
public class BookingTests
{
    private static void Run(string kind, Action<DataProvider> test) => BusinessServicesTests.Run(kind, test);

    private static readonly DateTime arrival = new DateTime(2026, 3, 10, 14, 0, 0);

    /// <summary>A booking of the partner's for two nights in the room, at the rate item's price, as the booking page makes it.</summary>
    private static Booking NewBooking(BookingProfile profile, Partner guest, Location room, Item rate)
    {
        var booking = new Booking { PartnerId = guest.Id };
        booking.AdjustBookingDetails(profile, arrival.Date, arrival.TimeOfDay, arrival.Date.AddDays(2), new TimeSpan(11, 0, 0), null, 1);
        BookingDetail stay = booking.AdditionalDetails[0];
        stay.LocationEvaluate(room, profile);
        booking.RateTypeEvaluate(profile, stay, "Standard", rate.Id);
        return booking;
    }

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void ABookingIsSavedWithItsStaysAndNightsReadAgainByItsTypeAndItsStaysCheckInOutAndCancel(string kind) => Run(kind, provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        var profile = new BookingProfile { Name = "Hotel" };
        Partner guest = new Partner { Name = "Guest" }.CommitChanges();
        Location room = new Location { Name = "101" }.CommitChanges();
        LocationsProperty.Cache.Remove(room.Id);
        Item rate = new Item { Name = "Night", RetailPrice = 50 }.CommitChanges();

        Booking booking = NewBooking(profile, guest, room, rate);
        booking.AdditionalDetails[0].Adults = 2;
        Assert.Equal(2, booking.Details.Count(d => d.Quantity > 0));
        booking.Commit(profile);

        var read = (Booking) Operation.GetById(OperationType.Booking, booking.Id);
        BookingDetail stay = Assert.Single(read.AdditionalDetails);
        Assert.Equal((room.Id, "101", rate.Id, 2L, "Standard"), (stay.LocationId, stay.LocationName, stay.ItemId, stay.Adults.Value, stay.RateTypeName));
        Assert.Equal((arrival, arrival.Date.AddDays(2).AddHours(11)), (stay.Arrival.Value, stay.Departure.Value));
        Assert.Equal(new[] { guest.Id }, stay.GuestsIds);
        Assert.Equal(BookingStatus.Booked, stay.BookingStatus);
        // its nights are sales of the guest at the room, one a night, that the booking reads back
        Assert.Equal(2, read.AllSales.Count);
        Assert.All(read.AllSales, s => Assert.Equal((guest.Id, room.Id), (s.PartnerId, s.LocationId)));
        Assert.Equal(new[] { arrival.Date, arrival.Date.AddDays(1) }, read.Details.Select(d => d.SaleDate).OrderBy(d => d));
        Assert.Equal(100, read.TotalDue);

        stay.CheckIn();
        read.Commit(profile);
        read = Booking.GetById(booking.Id);
        Assert.Equal(BookingStatus.CheckedIn, read.AdditionalDetails[0].BookingStatus);
        LocationsProperty.Cache.Remove(room.Id);
        Assert.Equal(1L, LocationsProperty.Cache.Get(room.Id).OfType<LocationBookingStatusProperty>().Single().IntValue);

        read.AdditionalDetails[0].CheckOut();
        read.Commit(profile);
        read = Booking.GetById(booking.Id);
        Assert.Equal(BookingStatus.CheckedOut, read.AdditionalDetails[0].BookingStatus);
        Assert.NotNull(read.AdditionalDetails[0].GetDateTimePropertyValue(AOProperties.CheckOut));

        Booking other = NewBooking(profile, guest, room, rate);
        other.Commit(profile);
        other = Booking.GetById(other.Id);
        other.AdditionalDetails[0].Cancelled();
        other.Commit(profile);
        Assert.Equal(BookingStatus.Cancelled, Booking.GetById(other.Id).AdditionalDetails[0].BookingStatus);
        Assert.Equal(BookingStatus.CheckedOut, Booking.GetById(booking.Id).AdditionalDetails[0].BookingStatus);
    });
}
