using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>
/// Reservations (Warehouse.Business.Resv): resources and bookable services, bookings with their
/// lines, and the charges on a stay's folio.
/// </summary>
public abstract partial class DataProvider
{
    /// <summary>The booking states that hold no resource: Cancelled and NoShow of Warehouse.Business.Resv.BookingStatus.</summary>
    private const string ResvReleasedStates = "4, 5";

    public void AddUpdateResvResource<T>(T resource) => SaveEntity("resv_resources", resource);

    public LazyListModel<T> GetAllResvResources<T>() => GetEntities<T>("resv_resources", null, "Ordinal, Name, ID");

    /// <summary>A resource that booking lines use stays.</summary>
    public DeletePermission CanDeleteResvResource(long id) => DeletePermissionByReferences(id, "resv_booking_lines.ResourceId");

    public void DeleteResvResource(long id) => DeleteEntity("resv_resources", id);

    public void AddUpdateResvService<T>(T service) => SaveEntity("resv_services", service);

    public LazyListModel<T> GetAllResvServices<T>() => GetEntities<T>("resv_services");

    public void DeleteResvService(long id) => DeleteEntity("resv_services", id);

    /// <summary>Saves the booking, stamping the time it changed.</summary>
    public void AddUpdateResvBooking<T>(T booking)
    {
        typeof(T).GetProperty("ModifiedAt")?.SetValue(booking, (DateTime?) DateTime.Now);
        SaveEntity("resv_bookings", booking);
    }

    /// <summary>The bookings that overlap the period.</summary>
    public LazyListModel<T> GetResvBookings<T>(DateTime from, DateTime to) =>
        GetEntities<T>("resv_bookings", "StartDate < @to AND EndDate > @from", "StartDate, ID", new DbParam("from", from), new DbParam("to", to));

    public T GetResvBookingById<T>(long id) => GetEntityById<T>("resv_bookings", id);

    /// <summary>Deletes the booking with its lines and its folio charges.</summary>
    public void DeleteResvBooking(long id)
    {
        using var transaction = new DbTransaction(this);
        DeleteResvBookingLines(id);
        ExecuteNonQuery("DELETE FROM resv_folio_charges WHERE BookingId = @id", new DbParam("id", id));
        DeleteEntity("resv_bookings", id);
        transaction.Complete();
    }

    public void AddUpdateResvBookingLine<T>(T line) => SaveEntity("resv_booking_lines", line);

    public LazyListModel<T> GetResvBookingLines<T>(long bookingId) =>
        GetEntities<T>("resv_booking_lines", "BookingId = @id", "StartDate, ID", new DbParam("id", bookingId));

    /// <summary>The lines that overlap the period, of bookings that still hold their resources.</summary>
    public LazyListModel<T> GetResvBookingLinesInRange<T>(DateTime from, DateTime to) =>
        GetEntities<T>("resv_booking_lines", $@"StartDate < @to AND EndDate > @from AND BookingId NOT IN
            (SELECT ID FROM resv_bookings WHERE `Status` IN ({ResvReleasedStates}))", "StartDate, ID", new DbParam("from", from), new DbParam("to", to));

    public void DeleteResvBookingLines(long bookingId) =>
        ExecuteNonQuery("DELETE FROM resv_booking_lines WHERE BookingId = @id", new DbParam("id", bookingId));

    /// <summary>
    /// How many lines on the resource overlap the period, leaving out those of the given booking
    /// and of bookings that no longer hold it.
    /// </summary>
    public long CountResvOverlaps(long resourceId, DateTime start, DateTime end, long excludeBookingId) =>
        ExecuteScalar<long>($@"SELECT COUNT(*) FROM resv_booking_lines l INNER JOIN resv_bookings b ON b.ID = l.BookingId
            WHERE l.ResourceId = @resource AND l.StartDate < @end AND l.EndDate > @start AND l.BookingId <> @exclude
              AND b.`Status` NOT IN ({ResvReleasedStates})",
            new DbParam("resource", resourceId), new DbParam("start", start), new DbParam("end", end), new DbParam("exclude", excludeBookingId));

    public void AddUpdateResvFolioCharge<T>(T charge) => SaveEntity("resv_folio_charges", charge);

    public LazyListModel<T> GetResvFolioCharges<T>(long bookingId) =>
        GetEntities<T>("resv_folio_charges", "BookingId = @id", "At, ID", new DbParam("id", bookingId));

    public void DeleteResvFolioCharge(long id) => DeleteEntity("resv_folio_charges", id);

    public void AddUpdateResvMembership<T>(T membership) => SaveEntity("resv_memberships", membership);

    public LazyListModel<T> GetAllResvMemberships<T>() => GetEntities<T>("resv_memberships", null, "PartnerId, CreatedAt, ID");

    public void AddUpdateResvPass<T>(T pass) => SaveEntity("resv_passes", pass);

    public LazyListModel<T> GetAllResvPasses<T>() => GetEntities<T>("resv_passes", null, "PartnerId, PurchasedAt, ID");

    public void AddUpdateResvClassSchedule<T>(T schedule) => SaveEntity("resv_class_schedules", schedule);

    public LazyListModel<T> GetAllResvClassSchedules<T>() => GetEntities<T>("resv_class_schedules", null, "DayOfWeek, StartMinutes, ID");

    public void DeleteResvClassSchedule(long id) => DeleteEntity("resv_class_schedules", id);

    public void AddUpdateResvCheckIn<T>(T checkIn) => SaveEntity("resv_checkins", checkIn);

    /// <summary>The movements at or after <paramref name="from"/> and before <paramref name="to"/>, in their order.</summary>
    public LazyListModel<T> GetResvCheckIns<T>(DateTime from, DateTime to) =>
        GetEntities<T>("resv_checkins", "At >= @from AND At < @to", "At, ID", new DbParam("from", from), new DbParam("to", to));
}
