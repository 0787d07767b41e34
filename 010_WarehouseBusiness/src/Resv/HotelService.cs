using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.Resv;

/// <summary>Rooms, rates, the rack data and the front-desk operations on stays: check-in, date changes,
/// room moves, folio charges, interim invoices and room blocks.</summary>
public static class HotelService
{
    public const string BoardNote = "Board";
    public const string MaintenanceCode = "HOTEL-MAINT";

    /// <summary>The hotel rooms, ordered as the rack shows them.</summary>
    public static List<Resource> GetRooms(bool includeInactive = false)
    {
        return Resource.GetAll()
            .Where(r => r.Kind == ResourceKind.HotelRoom && (includeInactive || r.IsActive))
            .OrderBy(r => r.Ordinal).ThenBy(r => r.Code).ThenBy(r => r.Name)
            .ToList();
    }

    public static List<BookableService> GetRates()
    {
        return BookableService.GetAll()
            .Where(s => s.IsActive && s.RequiredKind == ResourceKind.HotelRoom
                        && Item.Cache.GetById(s.ItemId) != null)
            .OrderBy(s => Item.Cache.GetById(s.ItemId).Name)
            .ToList();
    }

    /// <summary>The room rate for a guest, including its partner special price; the plain retail price
    /// when there is no partner.</summary>
    public static double RateFor(long rateItemId, Partner guest)
    {
        // The cache is tried first, then the store, so an item not yet cached still gets a price;
        // a missing item prices at zero.
        var item = Item.Cache.GetById(rateItemId) ?? Item.GetById(rateItemId);
        if (item == null)
        {
            return 0d;
        }
        return guest == null ? item.RetailPrice : GymAccounts.PriceFor(item, guest);
    }

    /// <summary>The price of each night: the rate times the season factor for that night. Seasons are
    /// matched by night inside the stay, not by the season covering the arrival day, so a stay crossing a
    /// season border changes the board per day. Pass an explicit season list to price without reloading
    /// it (screens do, on every edit).</summary>
    public static List<NightPrice> QuoteNights(long rateItemId, Partner guest, DateTime arrival, int nights,
                                               IList<HotelSeason> seasons = null)
    {
        var base_ = RateFor(rateItemId, guest);
        return HotelSeasons.Quote(seasons ?? HotelSeasons.Load(), base_, arrival, nights);
    }

    /// <summary>The next free room code for prefix (H-001, H-002...). The caller suggests it; the user
    /// may still change it.</summary>
    public static string NextRoomCode(IEnumerable<Resource> all, string prefix = "H")
    {
        // Codes are compared ignoring case, and a null code counts as empty. Example: with H-001
        // and h-002 used, H-003 is returned.
        var used = new HashSet<string>(all.Select(r => r.Code ?? string.Empty),
            StringComparer.OrdinalIgnoreCase);
        var n = 1;
        while (true)
        {
            var code = $"{prefix}-{n:000}";
            if (!used.Contains(code))
            {
                return code;
            }
            n++;
        }
    }

    public static void SetCleanState(Resource room, RoomCleanState state)
    {
        if (room == null)
        {
            throw new InvalidOperationException(Translator.GetString("The resource no longer exists"));
        }
        room.CleanState = (int)state;
        room.CommitChanges();
    }

    /// <summary>Whether any active hotel room exists. Drives the rack's setup guide.</summary>
    public static bool IsInUse()
    {
        try
        {
            return Resource.GetAll().Any(r => r.Kind == ResourceKind.HotelRoom && r.IsActive);
        }
        catch (Exception error)
        {
            // A failure reading resources is logged and treated as no rooms, so the setup guide
            // shows.
            ErrorHandling.LogException(error);
            return false;
        }
    }

    /// <summary>The nightly quantity of the room lines: the days between arrival and departure. A stay
    /// counts at least once.</summary>
    public static int NightsOf(Booking booking)
    {
        if (booking == null)
        {
            return 0;
        }
        // Rounded days between the calendar dates; a same-day stay still counts as one night, for
        // example arrival and departure both on the 5th gives 1.
        var byDate = (int)Math.Round((booking.EndDate.Date - booking.StartDate.Date).TotalDays);
        return byDate < 1 ? 1 : byDate;
    }

    /// <summary>Joins bookings with their lines and resolves line → resource → room. A stay line books the
    /// room on the nights from its own day (14:00) to the day after its last night (12:00).</summary>
    private static List<StayInfo> Shape(IEnumerable<Booking> bookings, IEnumerable<BookingLine> lines,
                                        List<Resource> rooms)
    {
        // Only stay bookings are kept; lines of other bookings drop out through the key check
        // below.
        var byId = bookings.Where(b => b.Kind == BookingKind.Stay).ToDictionary(b => b.Id);
        if (byId.Count == 0)
        {
            return new List<StayInfo>();
        }
        var byBooking = lines.Where(l => byId.ContainsKey(l.BookingId))
                             .GroupBy(l => l.BookingId)
                             .ToDictionary(g => g.Key, g => g.OrderBy(l => l.Id).ToList());
        var stays = new List<StayInfo>();
        foreach (var booking in byId.Values)
        {
            if (!byBooking.TryGetValue(booking.Id, out var bookingLines))
            {
                bookingLines = new List<BookingLine>();
            }
            stays.Add(new StayInfo
            {
                Booking = booking,
                Lines = bookingLines,
                Rooms = bookingLines.Select(l => rooms.FirstOrDefault(r => r.Id == l.ResourceId))
                                    .Where(r => r != null).ToList(),
                Guest = Partner.Cache.GetById(booking.PartnerId)
            });
        }
        return stays.OrderBy(s => s.CheckIn).ThenBy(s => s.Id).ToList();
    }

    /// <summary>Every hotel booking inside [from, to).</summary>
    public static List<StayInfo> GetStays(DateTime from, DateTime to)
    {
        var rooms = GetRooms(includeInactive: true);
        return Shape(Booking.GetInRange(from, to), BookingLine.GetInRange(from, to), rooms);
    }

    /// <summary>One booking, shaped like its rack row; null when it does not exist or is not a stay.
    /// The check-out window has to re-read the folio after a charge without reshaping the whole month.</summary>
    public static StayInfo Load(long bookingId)
    {
        var booking = Booking.GetById(bookingId);
        if (booking == null || booking.Kind != BookingKind.Stay)
        {
            return null;
        }
        return Shape(new List<Booking> { booking }, BookingLine.GetForBooking(bookingId),
                     GetRooms(includeInactive: true)).FirstOrDefault();
    }

    /// <summary>The rack over a window of days, together with the rooms it shows in its order: inactive
    /// rows don't appear, but a booking on such a room is still joined in through all the rooms.</summary>
    public static HotelRack LoadRack(DateTime from, int days)
    {
        from = from.Date;
        // Never below one day and never above 62.
        var days_ = Math.Max(1, Math.Min(62, days));
        var to = from.AddDays(days_);
        var rooms = GetRooms(includeInactive: false);
        return new HotelRack
        {
            From = from,
            Days = days_,
            Rooms = rooms,
            Stays = Shape(Booking.GetInRange(from, to), BookingLine.GetInRange(from, to),
                          GetRooms(includeInactive: true)),
            Rates = GetRates()
        };
    }

    /// <summary>The stays expected on a day (draft or confirmed, present that day); for the rack header.</summary>
    public static List<StayInfo> Arrivals(DateTime day)
    {
        day = day.Date;
        // The range starts a week back so a stay that arrived earlier and is still present on the
        // day is found too.
        return GetStays(day.AddDays(-7), day.AddDays(1))
            .Where(s => !s.IsBlock && (s.Status == BookingStatus.Confirmed || s.Status == BookingStatus.Draft)
                        && s.ArrivalDay <= day && s.DepartureDay > day)
            .ToList();
    }

    /// <summary>The guests going out today; for the rack header.</summary>
    public static List<StayInfo> Departures(DateTime day)
    {
        day = day.Date;
        // Any in-house stay whose departure is on or before the day counts, so overdue guests show
        // up as departures too.
        return InHouse().Where(s => s.DepartureDay <= day).ToList();
    }

    /// <summary>The checked-in stays within a year either side of today; for the rack header.</summary>
    public static List<StayInfo> InHouse()
    {
        var today = DateTime.Today;
        // Only stays within a year either side are loaded; a checked-in stay outside that range is
        // not seen here.
        return GetStays(today.AddYears(-1), today.AddYears(1))
            .Where(s => s.Status == BookingStatus.CheckedIn && !s.IsBlock)
            .ToList();
    }

    /// <summary>The checked-in stay occupying a room right now; null in every other case.</summary>
    public static StayInfo InHouseAt(long roomId)
    {
        return InHouse().FirstOrDefault(s => s.Rooms.Any(r => r.Id == roomId));
    }

    /// <summary>How many rooms of the rack are occupied: one per room, so whatever sum they carry the
    /// count is of rooms, not nights.</summary>
    public static int CountOccupied(HotelRack rack, DateTime day)
    {
        // A room is counted once however many stays touch it that day.
        return rack.Rooms.Count(room => rack.StayAt(room.Id, day) != null);
    }

    /// <summary>Puts a reservation in house: the status walk (draft → confirmed → checked in) through
    /// the regular booking service. When other arrival or departure days are given, the stay's dates
    /// are rewritten first, lines and board charges together, in one transaction.</summary>
    public static void CheckIn(StayInfo stay, DateTime? arrivalDay = null, DateTime? departureDay = null)
    {
        if (stay == null)
        {
            throw new InvalidOperationException(Translator.GetString("Booking not found"));
        }
        var booking = stay.Booking;
        if (booking.Status != BookingStatus.Draft && booking.Status != BookingStatus.Confirmed)
        {
            throw new InvalidOperationException(Translator.GetString("That status change is not allowed"));
        }
        var arrival = (arrivalDay ?? stay.ArrivalDay).Date;
        var departure = (departureDay ?? stay.DepartureDay).Date;

        // Every room of the stay has to be free of other checked-in guests.
        var guests = InHouse();
        foreach (var room in stay.Rooms)
        {
            var occupant = guests.FirstOrDefault(s => s.Id != stay.Id && s.Rooms.Any(r => r.Id == room.Id));
            if (occupant != null)
            {
                throw new InvalidOperationException(string.Format(
                    Translator.GetString("Room {0} is still occupied by another guest"), room.Name));
            }
        }

        // The lines and the folio get their nights rewritten before the booking is checked in.
        if (arrival != stay.ArrivalDay || departure != stay.DepartureDay)
        {
            ChangeDates(stay, arrival, departure);
        }
        // The booking service walks one status at a time, so a draft is confirmed first.
        if (booking.Status == BookingStatus.Draft)
        {
            ResvBookingService.SetStatus(booking, BookingStatus.Confirmed);
        }
        ResvBookingService.SetStatus(booking, BookingStatus.CheckedIn);
    }

    /// <summary>The checks of a date edit, valid for a checked-in stay too: not invoiced, at least one
    /// night, and every room free over the new window.</summary>
    public static void CheckDates(StayInfo stay, DateTime arrivalDay, DateTime departureDay)
    {
        if (stay == null)
        {
            throw new InvalidOperationException(Translator.GetString("Booking not found"));
        }
        var booking = stay.Booking;
        // A checked-in stay is not editable but may still change dates; only a stay linked to a
        // sale is refused outright.
        if (booking.SaleId.HasValue || (!booking.IsEditable && booking.Status != BookingStatus.CheckedIn))
        {
            throw new InvalidOperationException(Translator.GetString("The booking is already invoiced"));
        }
        // Stay lines run from 14:00 on the arrival day to 12:00 on the departure day, so a
        // departure and the next arrival on the same day do not collide.
        var start = arrivalDay.Date.AddHours(14d);
        var end = departureDay.Date.AddHours(12d);
        if (departureDay.Date <= arrivalDay.Date)
        {
            throw new InvalidOperationException(Translator.GetString("A stay needs at least one night"));
        }
        // The free check excludes the booking itself, which is what makes «fix a wrong departure date» a
        // one-step edit whenever nobody took the following nights.
        foreach (var line in stay.Lines)
        {
            // A line whose room is not in the stay's rooms, such as one on a deleted resource, is
            // skipped and not checked.
            var resource = stay.Rooms.FirstOrDefault(r => r.Id == line.ResourceId);
            if (resource == null)
            {
                continue;
            }
            // Passing the booking's own id leaves its current window out of the collision check.
            if (!ResvBookingService.IsSlotFree(resource, start, end, booking.Id))
            {
                throw new InvalidOperationException(string.Format(
                    Translator.GetString("{0} is fully booked in that time range"), resource.Name));
            }
        }
    }

    /// <summary>The generic window edit of a stay, checked-in included: the reservation lines of every
    /// room, the board charges (one per guest per night) and the booking are written in one transaction.</summary>
    public static void ChangeDates(StayInfo stay, DateTime arrivalDay, DateTime departureDay)
    {
        CheckDates(stay, arrivalDay, departureDay);
        var booking = stay.Booking;
        var start = arrivalDay.Date.AddHours(14d);
        var end = departureDay.Date.AddHours(12d);
        // The quantity is whole days between the dates; CheckDates has already rejected anything
        // below one night.
        var nights = (int)Math.Round((departureDay.Date - arrivalDay.Date).TotalDays);
        // The lines, the board charges and the booking commit together, so the rack never shows
        // lines and a booking on different windows.
        using (var transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
        {
            foreach (var line in stay.Lines)
            {
                line.StartDate = start;
                line.EndDate = end;
                line.Qty = nights;
                line.CommitChanges();
            }
            // The board charges: nights × persons each. Other charges on the folio are not touched by a
            // date change.
            foreach (var charge in FolioCharge.GetForBooking(booking.Id).Where(c => c.Note == BoardNote))
            {
                // Board is rescaled as nights × persons, with at least one person; charges with
                // any other note keep their quantity. Example: 4 nights, 2 persons gives 8.
                charge.Qty = nights * Math.Max(1, booking.Persons);
                charge.CommitChanges();
            }
            booking.StartDate = start;
            booking.EndDate = end;
            booking.ModifiedAt = DateTime.Now;
            booking.CommitChanges();
            transaction.Complete();
        }
    }

    /// <summary>The departure-date change of the rack: the booking is written up to the new departure
    /// day and the charges bill that many nights.</summary>
    public static void ChangeDeparture(StayInfo stay, DateTime newDepartureDay)
    {
        if (stay == null)
        {
            throw new InvalidOperationException(Translator.GetString("Booking not found"));
        }
        ChangeDates(stay, stay.ArrivalDay, newDepartureDay);
    }

    /// <summary>The day a check-out is written with: the given day, or the day after the first night
    /// for a guest going before it.</summary>
    public static DateTime ActualDeparture(StayInfo stay, DateTime day)
    {
        // A guest leaving before the first night still pays one night: the departure is never
        // earlier than the day after arrival.
        var afterFirstNight = stay.ArrivalDay.AddDays(1);
        return day.Date < afterFirstNight ? afterFirstNight : day.Date;
    }

    /// <summary>Moves the room of one line of a stay: the new room has to have the whole line window free
    /// (fails like any other booking collision). The window, the item, the mode and the price don't change.</summary>
    public static void MoveRoom(StayInfo stay, BookingLine line, Resource newRoom)
    {
        if (stay == null || line == null || newRoom == null)
        {
            throw new InvalidOperationException(Translator.GetString("The resource no longer exists"));
        }
        var booking = stay.Booking;
        if (booking.SaleId.HasValue || (!booking.IsEditable && booking.Status != BookingStatus.CheckedIn))
        {
            throw new InvalidOperationException(Translator.GetString("The booking is already invoiced"));
        }
        // Moving to the same room does nothing, and the booking's modified time is not touched.
        if (newRoom.Id == line.ResourceId)
        {
            return;
        }
        // The line keeps its window, and that window is checked free on the new room, excluding
        // this booking.
        if (!ResvBookingService.IsSlotFree(newRoom, line.StartDate, line.EndDate, booking.Id))
        {
            throw new InvalidOperationException(string.Format(
                Translator.GetString("{0} is fully booked in that time range"), newRoom.Name));
        }
        line.ResourceId = newRoom.Id;
        line.CommitChanges();
        booking.ModifiedAt = DateTime.Now;
        booking.CommitChanges();
    }

    /// <summary>A status change of the stay through the regular booking service: the front desk stays
    /// in the rack, the module gives clear errors.</summary>
    public static void SetStatus(StayInfo stay, BookingStatus target)
    {
        if (stay == null)
        {
            throw new InvalidOperationException(Translator.GetString("Booking not found"));
        }
        ResvBookingService.SetStatus(stay.Booking, target);
    }

    /// <summary>The folio of a stay: its booking and its charges.</summary>
    public static FolioInfo LoadFolio(StayInfo stay)
    {
        if (stay == null)
        {
            return null;
        }
        return new FolioInfo { Stay = stay, Charges = FolioCharge.GetForBooking(stay.Id).ToList() };
    }

    /// <summary>A charge may only be entered or removed on an open stay, not on an invoiced one.</summary>
    private static void EnsureOpenFolio(Booking booking)
    {
        if (booking == null)
        {
            throw new InvalidOperationException(Translator.GetString("Booking not found"));
        }
        if (booking.SaleId.HasValue)
        {
            throw new InvalidOperationException(Translator.GetString("The booking is already invoiced"));
        }
        // Cancelled, no-show and completed stays refuse charges, the same as invoiced ones.
        if (booking.Status == BookingStatus.Cancelled || booking.Status == BookingStatus.NoShow
            || booking.Status == BookingStatus.Completed)
        {
            throw new InvalidOperationException(Translator.GetString("That status change is not allowed"));
        }
    }

    /// <summary>Creates a charge on an open stay. A zero quantity counts as one, and a zero price takes
    /// the item's price for the stay's partner (partner special price included).</summary>
    public static FolioCharge AddCharge(Booking booking, long itemId, double qty, double price,
                                        long userId, string note = null)
    {
        EnsureOpenFolio(booking);
        if (Item.GetById(itemId) == null)
        {
            throw new InvalidOperationException(Translator.GetString("Select an item"));
        }
        var charge = new FolioCharge { BookingId = booking.Id, ItemId = itemId };
        // Zero or negative quantity becomes one; zero or negative price falls back to the rate for
        // the stay's partner.
        charge.Qty = qty <= 0 ? 1d : qty;
        charge.Price = price > 0 ? price : RateFor(itemId, Partner.Cache.GetById(booking.PartnerId));
        charge.At = DateTime.Now;
        charge.UserId = userId;
        charge.Note = note;
        charge.CommitChanges();
        return charge;
    }

    public static void RemoveCharge(Booking booking, long chargeId)
    {
        EnsureOpenFolio(booking);
        FolioCharge.Delete(chargeId);
    }

    /// <summary>Adds a kitchen or bar ticket to a stay as folio charges: the ticket's lines, with their
    /// unit price and their quantity, dated now and signed by userId. The ticket is not changed.</summary>
    public static int ChargeOrderToRoom(RestaurantOrder order, StayInfo stay, long userId)
    {
        if (order == null)
        {
            throw new InvalidOperationException(Translator.GetString("Select an order"));
        }
        if (stay == null)
        {
            throw new InvalidOperationException(Translator.GetString("Booking not found"));
        }
        // The kitchen sells to a resident; the cashier settles it at check-out, like the board.
        if (stay.Status != BookingStatus.CheckedIn)
        {
            throw new InvalidOperationException(Translator.GetString("Only a checked-in stay can take charges"));
        }
        EnsureOpenFolio(stay.Booking);

        // An empty location is stored as a null note, so these charges never match BoardNote.
        var note = string.IsNullOrEmpty(order.Location) ? null : order.Location;
        var count = 0;
        // The ticket's rows land on the folio together or not at all.
        using (var transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
        {
            foreach (var d in order.Details)
            {
                // Rows with no quantity or no item are skipped and not counted in the returned
                // number.
                if (d.Quantity <= 0 || d.ItemId <= 0)
                {
                    continue;
                }
                new FolioCharge
                {
                    BookingId = stay.Id,
                    ItemId = d.ItemId,
                    Qty = d.Quantity,
                    Price = d.PriceOut,
                    At = DateTime.Now,
                    UserId = userId,
                    Note = note
                }.CommitChanges();
                count++;
            }
            transaction.Complete();
        }
        return count;
    }

    /// <summary>The nights already used on the reservation up to a day: from the first night (the
    /// arrival day) up to that day, at most the whole stay and never below zero.</summary>
    public static int NightsConsumed(StayInfo stay, DateTime upToDay)
    {
        if (stay == null)
        {
            return 0;
        }
        // Counted from the booking's stored start, which ApplyInterim moves forward, so after an
        // interim invoice the count restarts at the new start day. Example: arrival on the 3rd,
        // upToDay the 6th gives 3 nights.
        var consumed = (int)Math.Round((upToDay.Date - stay.Booking.StartDate.Date).TotalDays);
        // Clamped to [0, Nights]: a day before arrival gives 0 and a day past departure gives the
        // whole stay.
        return Math.Max(0, Math.Min(stay.Nights, consumed));
    }

    /// <summary>The unsaved sale of the stay so far: the booked lines at the consumed nights plus the
    /// folio charges. This method never saves.</summary>
    public static Sale BuildInterimSale(StayInfo stay, DateTime upToDay, long locationId, long userId)
    {
        if (stay == null)
        {
            throw new InvalidOperationException(Translator.GetString("Booking not found"));
        }
        if (stay.Status != BookingStatus.CheckedIn)
        {
            throw new InvalidOperationException(Translator.GetString("Only a checked-in stay can take charges"));
        }
        EnsureOpenFolio(stay.Booking);
        var nights = NightsConsumed(stay, upToDay);
        if (nights < 1)
        {
            throw new InvalidOperationException(Translator.GetString("No night has been consumed yet"));
        }
        // Billing every night early would leave lines with nothing to carry; ApplyInterim would
        // still keep them at one night, so the full stay goes through check-out instead.
        if (nights >= stay.Nights)
        {
            throw new InvalidOperationException(
                Translator.GetString("Every night is consumed: check the guest out instead"));
        }
        var sale = new Sale
        {
            LocationId = locationId,
            PartnerId = stay.Booking.PartnerId,
            UserId = userId,
            LoggedUserId = userId,
            Date = DateTime.Today,
            TimeStamp = DateTime.Now,
            Note = stay.Booking.Code
        };
        // One row per booked line at the consumed quantity, VAT and item cost included.
        foreach (var line in stay.Lines)
        {
            // Every line is billed at the consumed count, whatever its own quantity; the folio
            // charges below keep their full quantity.
            AddSaleLine(sale, line.ItemId, nights, line.Price,
                        Translator.GetString("A booked service no longer exists as an item."));
        }
        // Every folio charge gets a row of its own.
        foreach (var charge in FolioCharge.GetForBooking(stay.Id))
        {
            AddSaleLine(sale, charge.ItemId, charge.Qty, charge.Price,
                        Translator.GetString("A folio charge no longer exists as an item."));
        }
        return sale;
    }

    /// <summary>
    /// After the interim invoice is saved: the stay starts again from the given day. The consumed
    /// nights are taken off the lines (the quantity drops by the consumed count) and every folio charge
    /// is deleted, so nothing bills a second time. The start moves to check-in time of that day and the
    /// booking's note links the interim sale.
    /// </summary>
    public static void ApplyInterim(StayInfo stay, DateTime upToDay, long saleId)
    {
        // Call this only after the interim sale is saved, with the same day used for
        // BuildInterimSale, so the nights taken off the lines match the nights that sale billed.
        var nights = NightsConsumed(stay, upToDay);
        // The new start uses the 14:00 check-in hour, the same hour ChangeDates and CheckDates
        // write, so slot checks stay aligned.
        var start = upToDay.Date.AddHours(14d);
        // The lines, the folio and the booking's note move together or not at all.
        using (var transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
        {
            foreach (var line in stay.Lines)
            {
                line.StartDate = start;
                // The quantity never drops below one, so a line keeps billing at least a night
                // even when the consumed count reaches or passes it; a 5-night line with 2
                // consumed keeps 3.
                line.Qty = Math.Max(1d, line.Qty - nights);
                line.CommitChanges();
            }
            // Every folio charge is deleted, board included, because BuildInterimSale billed all
            // of them at full quantity; a later date change finds no board charge left to rescale.
            foreach (var charge in FolioCharge.GetForBooking(stay.Id))
            {
                FolioCharge.Delete(charge.Id);
            }
            var booking = stay.Booking;
            booking.StartDate = start;
            booking.Note = (string.IsNullOrEmpty(booking.Note) ? string.Empty : booking.Note + " · ")
                           + string.Format(Translator.GetString("Interim invoice {0} up to {1}"),
                                           saleId, upToDay.ToString("d"));
            // The note keeps only its last 1000 characters, so the oldest entries are dropped
            // first and the newest interim link always survives.
            if (booking.Note.Length > 1000)
            {
                booking.Note = booking.Note.Substring(booking.Note.Length - 1000);
            }
            booking.ModifiedAt = DateTime.Now;
            booking.CommitChanges();
            transaction.Complete();
        }
    }

    /// <summary>One sale row of the interim invoice from an item of the catalog; a booking or charge of a
    /// deleted item cannot be sold.</summary>
    private static void AddSaleLine(Sale sale, long itemId, double qty, double price, string missing)
    {
        var product = Item.GetById(itemId);
        if (product == null)
        {
            throw new InvalidOperationException(missing);
        }
        var line = sale.AddNewDetail();
        line.Item = product;
        line.ItemId = product.Id;
        line.ItemName = product.Name;
        line.VatGroup = product.GetVATGroup();
        line.ItemGroupId = product.GroupId;
        line.Quantity = qty;
        line.PriceOut = price;
        line.PriceIn = product.Cost;
        line.VATEvaluate();
        line.PriceEvaluate();
    }

    /// <summary>The pension board charge of a stay: one charge of nights × guests, dated now. Does
    /// nothing when the rate has no board (boardItemId 0).</summary>
    public static FolioCharge AddBoard(Booking booking, long boardItemId, long userId)
    {
        if (booking == null || boardItemId <= 0)
        {
            return null;
        }
        var nights = NightsOf(booking);
        var persons = Math.Max(1, booking.Persons);
        // Priced at zero: the meal's own price (with the partner's special price) is taken.
        return AddCharge(booking, boardItemId, nights * persons, 0d, userId, BoardNote);
    }

    /// <summary>The generic maintenance partner of the blocks; created on first use and reused.</summary>
    public static Partner MaintenancePartner()
    {
        var existing = Partner.GetByCode(MaintenanceCode);
        if (existing != null)
        {
            return existing;
        }
        var partner = new Partner { Code = MaintenanceCode, Name = Translator.GetString("Maintenance (room out of order)") };
        partner.Name2 = partner.Name;
        partner.CommitChanges();
        // The partner cache is cleared so the new partner is found by later cache lookups.
        Partner.Cache.Clear();
        return partner;
    }

    /// <summary>A room out of order: a reservation block with the generic partner and the reason as its
    /// note, for the given nights from the given day.</summary>
    public static Booking BlockRoom(Resource room, DateTime from, int nights, string reason, long userId)
    {
        if (room == null)
        {
            throw new InvalidOperationException(Translator.GetString("The resource no longer exists"));
        }
        var rates = GetRates();
        if (rates.Count == 0)
        {
            throw new InvalidOperationException(Translator.GetString("There are no rates yet. Create one now?"));
        }
        var maintenance = MaintenancePartner();
        // The block books the first rate at price zero, since a block needs a rate item but must
        // bill nothing.
        var picks = new List<System.ValueTuple<Resource, long, double>>
        {
            (room, rates[0].ItemId, 0d)
        };
        return ResvBookingService.CreateStay(maintenance.Id, from, nights, picks, 1, reason, true, userId);
    }
}
