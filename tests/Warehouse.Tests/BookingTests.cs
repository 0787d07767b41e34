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
    /// <summary>The bookings' settings are read off the program's provider, which an earlier test may have replaced.</summary>
    private static void Run(string kind, Action<DataProvider> test)
    {
        BusinessDomain.AppConfiguration = new ConfigurationProvider();
        BusinessServicesTests.Run(kind, test);
    }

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

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheBillConfirmationAndRegistrationCardsAreMadeFromABookingAndPrintedOnTheirForms(string kind) => Run(kind, provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        var profile = new BookingProfile { Name = "Hotel" };
        new CompanyRecord { Name = "Hotel Ltd", IsDefault = true }.CommitChanges();
        Partner guest = new Partner { Name = "Guest", Name2 = "Ann Lee", Birthday = new DateTime(1990, 5, 1) }.CommitChanges();
        new PartnerCountryProperty { PartnerId = guest.Id, StringValue = "FR" }.CommitChanges();
        new PartnerGenderProperty { PartnerId = guest.Id, IntValue = 2 }.CommitChanges();
        Location room = new Location { Name = "101" }.CommitChanges();
        Item rate = new Item { Name = "Night", RetailPrice = 50 }.CommitChanges();
        Booking booking = NewBooking(profile, guest, room, rate);
        booking.Commit(profile);
        booking = Booking.GetById(booking.Id);

        // the bill lists each night with its date and room; combined, the nights of a price are one line
        var bill = new Warehouse.AdvancedOperations.Business.Documents.BookingBill(false, booking, "room");
        Assert.Equal((2, 100.0), (bill.ReceiptDetails.Count, bill.TotalPlusVat));
        Assert.All(bill.ReceiptDetails.Cast<Warehouse.AdvancedOperations.Business.Documents.BookingReceiptDetail>(), d => Assert.Equal("101", d.Location));
        Assert.Equal(("Room", BusinessDomain.GetFormattedDate(arrival)), (bill.DetailHeaderLocation, bill.Arrival));
        var confirmation = new Warehouse.AdvancedOperations.Business.Documents.BookingConfirmation(true, booking, "room");
        Assert.Equal(2.0, confirmation.ReceiptDetails.Single().Quantity);
        // their forms name their layouts by hidden strings: printing stops there
        foreach (Warehouse.Business.Documenting.DocumentBase document in new Warehouse.Business.Documenting.DocumentBase[] { bill, confirmation })
            Assert.Contains("ResourceStrings", Record.Exception(() => Warehouse.Component.ComponentHelper.GetFormXmlRoot(document, out _, useCache: false)).StackTrace);

        // a card for the guest of the stay, printed on its layout
        var cards = new Warehouse.AdvancedOperations.Business.Documents.BookingRegistrationCards();
        cards.RegistrationCards.Add(new Warehouse.AdvancedOperations.Business.Documents.BookingRegistrationCard(booking, booking.AdditionalDetails[0], guest));
        var card = cards.RegistrationCards[0];
        Assert.Equal(("101", "Ann Lee", "Female", "France", BusinessDomain.GetFormattedDate(new DateTime(1990, 5, 1))),
            (card.RoomValue, card.GuestFirstAndLastNameValue, card.SexValue, card.GuestNationalityValue, card.GuestBirthdayValue));
        Warehouse.Component.Documenting.Form form = Warehouse.Component.ComponentHelper.LoadForm(cards);
        var table = form.Children.OfType<Warehouse.Component.Documenting.VBox>().Single().Children.OfType<Warehouse.Component.Documenting.Table>().Single();
        Assert.Equal(2, table.Rows.Count);
        Assert.Contains("Ann Lee", ((Warehouse.Component.Documenting.TableRow) table.Rows[1]).Children.Cast<Warehouse.Component.Documenting.TableCell>()
            .SelectMany(c => c.Children).OfType<Warehouse.Component.Documenting.TextBox>().Select(b => b.BindableFields[b.SourceField]));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void ThePriceRulesOfARoomTypeAndOfTheDaysApplyWhenTheStayMovesToSuchARoomOrDay(string kind) => Run(kind, provider => {
        var profile = new BookingProfile { Name = "Hotel" };
        Partner guest = new Partner { Name = "Guest" }.CommitChanges();
        var suites = new LocationsTag { Name = "Suites", Code = "S" };
        suites.CommitChanges();
        Location room = new Location { Name = "101" }.CommitChanges();
        Location suite = new Location { Name = "201" }.CommitChanges();
        LocationsTag.AttachToLocation(suite.Id, suites.Id, TagConnectionType.Attached);
        Item rate = new Item { Name = "Night", RetailPrice = 50 }.CommitChanges();
        void Rule(PriceRule.ConditionType condition, double value1, double value2, double price)
        {
            provider.ExecuteNonQuery("INSERT INTO pricerules (Name, Priority) VALUES ('Rule', 1)");
            long id = provider.GetLastAutoId();
            provider.ExecuteNonQuery("INSERT INTO pricerule_actions (RuleID, Type, Value) VALUES (@id, @type, @value)",
                new DbParam("id", id), new DbParam("type", (int) PriceRuleAction.ActionType.SetFixedPrice), new DbParam("value", price));
            provider.ExecuteNonQuery("INSERT INTO pricerule_conditions (RuleID, Type, Value1, Value2) VALUES (@id, @type, @v1, @v2)",
                new DbParam("id", id), new DbParam("type", (int) condition), new DbParam("v1", value1), new DbParam("v2", value2));
        }
        Rule(PriceRuleCondition.ConditionType.LocationTag, suites.Id, double.MaxValue, 80);
        Booking booking = NewBooking(profile, guest, room, rate);
        // the suites' rule does not hold in an ordinary room
        Assert.All(booking.Details, d => Assert.Equal(50, d.PriceOut));

        BookingDetail stay = booking.AdditionalDetails[0];
        stay.LocationEvaluate(suite, profile);
        booking.AdjustSaleDetails(profile, stay);
        booking.ReapplyPriceRulesOnLocationChanged(stay, room);
        Assert.All(booking.Details, d => Assert.Equal((suite.Id, 80.0), (d.LocationId, d.PriceOut)));

        // a rule of the days from the 13th holds for the nights that move onto them
        stay.LocationEvaluate(room, profile);
        booking.AdjustSaleDetails(profile, stay);
        Rule(PriceRuleCondition.ConditionType.Booking, arrival.Date.AddDays(3).ToOADate(), arrival.Date.AddDays(30).ToOADate(), 60);
        DateTime oldArrival = stay.Arrival.Value;
        stay.Arrival = oldArrival.AddDays(2);
        stay.Departure = stay.Departure.Value.AddDays(2);
        booking.AdjustSaleDetails(profile, stay);
        booking.ReapplyPriceRulesOnDateChanged(stay, oldArrival);
        Assert.Equal(new[] { (arrival.Date.AddDays(2), 50.0), (arrival.Date.AddDays(3), 60.0) },
            booking.Details.Where(d => d.Quantity > 0).OrderBy(d => d.SaleDate).Select(d => (d.SaleDate, d.PriceOut)));
        booking.Commit(profile);
        Assert.Equal(110, Booking.GetById(booking.Id).TotalDue);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void ANightWithAnInvoiceIsNotChangedAStayIsCheckedOutWhenPaidAndTheRoomsFreeForTheDatesStopAtTheExtendersStatement(string kind) => Run(kind, provider => {
        var profile = new BookingProfile { Name = "Hotel" };
        Partner guest = new Partner { Name = "Guest" }.CommitChanges();
        Location room = new Location { Name = "101" }.CommitChanges();
        Item rate = new Item { Name = "Night", RetailPrice = 50 }.CommitChanges();
        Booking booking = NewBooking(profile, guest, room, rate);
        booking.Commit(profile);
        booking = Booking.GetById(booking.Id);
        BookingDetail stay = booking.AdditionalDetails[0];

        // a stay still reserved is checked out only when nothing is owed for the booking
        stay.BookingStatus = BookingStatus.Reservation;
        foreach (Sale night in booking.AllSales)
            new Payment(night, PaymentMode.Due) { Quantity = 50 }.CommitChanges();
        booking.ReloadPayments();
        Assert.False(booking.CanCheckOut(stay));
        // the room chooser's amount due of the room is what its nights' sales were not paid: a payment still owed pays nothing
        Type chosenRoom = typeof(BusinessDomain).Assembly.GetType("BookingLocation3");
        double RoomDue() => (double) chosenRoom.GetProperty("AmountDue").GetValue(Activator.CreateInstance(chosenRoom, booking, room, true));
        Assert.Equal(100, RoomDue());
        foreach (Sale night in booking.AllSales)
            new Payment(night, PaymentMode.Paid) { Quantity = 50 }.CommitChanges();
        booking.ReloadPayments();
        Assert.Equal((100.0, 100.0, 0.0), (booking.TotalDue, booking.TotalPaid, RoomDue()));
        Assert.True(booking.CanCheckOut(stay));

        // once the first night's sale is invoiced, its line may not be changed
        Warehouse.Business.Documents.Invoice invoice = Warehouse.Business.Documents.Invoice.CreateFromSale(booking.AllSales.OrderBy(s => s.Date).First());
        invoice.CommitChanges();
        BookingSaleDetail first = booking.Details.OrderBy(d => d.SaleDate).First();
        var refused = Assert.Throws<ReadOnlyOperationException>(() => first.CheckEditingAllowed());
        Assert.Equal((ReadOnlyOperationException.ErrorReason.LinkedDocuments, first.SaleId, invoice.Number.ToString()), (refused.Reason, refused.SaleId, refused.InvoiceNumber));
        booking.Details.OrderBy(d => d.SaleDate).Last().CheckEditingAllowed();

        // the rooms free for the dates are read from another schema's bookings by the extender's given statement: the search stops there
        Exception stopped = Record.Exception(() => booking.GetAllAvailableLocations(new[] { 1L }));
        Assert.Contains("BookingUsage.GetAllUsages", stopped.StackTrace);
        Assert.Contains("operation", stopped.Message);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheBookedGuestsReportsAndTheChangeHistoryStopAtTheirHiddenNamesOrTheExtendersGivenStatements(string kind) => Run(kind, provider => {
        Configuration.DataAccessExtenderType = null;
        new CompanyRecord { Name = "Hotel Ltd", IsDefault = true }.CommitChanges();
        Exception Run(Func<Warehouse.Business.Reporting.ReportQueryBase> make) =>
            Record.Exception(() => { var report = make(); report.ExecuteReport(report.GetDataQuery()).Result.Count.ToString(); });
        // the guests' details read another schema's bookings by the extender's given statement
        Exception details = Run(() => new Warehouse.AdvancedOperations.Business.Reporting.ReportBookedGuestsDetails());
        Assert.Contains("DataAccessExtender.ReportBookedGuestsDetails", details.StackTrace);
        Assert.Contains("operation", details.Message);
        // the others name their keys, titles or statements by hidden strings
        foreach (Func<Warehouse.Business.Reporting.ReportQueryBase> make in new Func<Warehouse.Business.Reporting.ReportQueryBase>[] {
            () => new Warehouse.AdvancedOperations.Business.Reporting.ReportBookedGuestsSummary(), () => new Warehouse.AdvancedOperations.Business.Reporting.ReportHousekeeping(),
            () => new Warehouse.AdvancedOperations.Business.Reporting.ReportBookedGuestsESTI(), () => new Warehouse.AdvancedOperations.Business.Reporting.ReportBookableLocations() })
            Assert.Contains("ResourceStrings", Run(make).ToString());
        // a booking's change history (the change history menu's for a booking) reads its payment changes by the extender's hidden statement
        var history = new Warehouse.AdvancedOperations.Business.Reporting.BookingChangeHistoryNaturalLanguageQuery(1);
        Exception stopped = Record.Exception(() => history.ExecuteReport(history.GetDataQuery()).Result.Count.ToString());
        Assert.Contains("GetBookingPaymentChanges", stopped.StackTrace);
        Assert.Contains("ResourceStrings", stopped.ToString());
    });
}
