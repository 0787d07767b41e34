using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Resv
{
    /// <summary>
    /// The hotel's own data about a guest — document, nationality, vehicle, preferences — kept apart from
    /// the shared partner record.
    /// </summary>
    public sealed class HotelGuestInfo
    {
        /// <summary>The agency partner that books on the guest's behalf.</summary>
        public long AgencyPartnerId { get; set; }
        /// <summary>"DNI", "Passport"…</summary>
        public string DocumentType { get; set; } = string.Empty;
        public string DocumentNumber { get; set; } = string.Empty;
        public string Nationality { get; set; } = string.Empty;
        public string VehiclePlate { get; set; } = string.Empty;
        public string Preferences { get; set; } = string.Empty;

        /// <summary>
        /// DocumentType is left out on purpose: its value alone carries no guest data, so a record
        /// holding only a type still counts as empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrWhiteSpace(DocumentNumber) && string.IsNullOrWhiteSpace(Nationality)
            && string.IsNullOrWhiteSpace(VehiclePlate) && string.IsNullOrWhiteSpace(Preferences)
            && AgencyPartnerId <= 0;
    }

    /// <summary>One accompanying guest of a stay — name, document, nationality, birthdate.</summary>
    public sealed class HotelCompanion
    {
        public string Name { get; set; } = string.Empty;
        public string DocumentType { get; set; } = string.Empty;
        public string DocumentNumber { get; set; } = string.Empty;
        public string Nationality { get; set; } = string.Empty;
        public System.DateTime? Birthday { get; set; }
        public long RoomId { get; set; }
    }

    /// <summary>
    /// The accompanying guests of a stay, kept on the booking's profile "companions" (JSON list) —
    /// the party beyond the booker. Each may carry the room they sleep in.
    /// </summary>
    public static class HotelCompanions
    {
        const string Category = "hotel";
        const string Profile = "companions";

        static CustomConfig Find(long bookingId) =>
            CustomConfig.Get(Category, Profile, bookingId.ToString(CultureInfo.InvariantCulture), string.Empty).FirstOrDefault();

        public static List<HotelCompanion> Load(long bookingId)
        {
            try
            {
                var row = Find(bookingId);
                // A missing row or empty payload yields an empty list, never null, so callers can
                // enumerate the result without checking.
                if (row?.Data == null || row.Data.Length == 0)
                    return new List<HotelCompanion>();
                return JsonConvert.DeserializeObject<List<HotelCompanion>>(Encoding.UTF8.GetString(row.Data))
                    ?? new List<HotelCompanion>();
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex, ErrorSeverity.Error);
                return new List<HotelCompanion>();
            }
        }

        public static void Save(long bookingId, IEnumerable<HotelCompanion> companions)
        {
            // Reuses the existing row for this booking so a save replaces the list instead of
            // adding a second row under the same key.
            var row = Find(bookingId) ?? new CustomConfig
            {
                Category = Category,
                Profile = Profile,
                Key = bookingId.ToString(CultureInfo.InvariantCulture),
                SubKey = string.Empty,
                Format = "json"
            };
            // Entries with no name are dropped before saving, so a blank form row never reaches
            // storage; a null argument stores an empty list.
            var list = (companions ?? Enumerable.Empty<HotelCompanion>())
                .Where(c => c != null && !string.IsNullOrWhiteSpace(c.Name)).ToList();
            row.Data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(list));
            row.CommitChanges();
        }

        /// <summary>
        /// Assumes every companion has a non-null Name; lists from Load meet this since Save keeps
        /// only named entries.
        /// </summary>
        public static string Names(IEnumerable<HotelCompanion> companions) =>
            string.Join(", ", (companions ?? Enumerable.Empty<HotelCompanion>()).Select(c => c.Name.Trim()));
    }

    /// <summary>
    /// The stored guest data, loaded before an edit and written after a save. Kept as one JSON config row
    /// per partner rather than columns on the address book.
    /// </summary>
    public static class HotelGuests
    {
        const string Category = "hotel";
        const string Profile = "guest";

        static CustomConfig Find(long partnerId) =>
            CustomConfig.Get(Category, Profile, partnerId.ToString(CultureInfo.InvariantCulture), string.Empty).FirstOrDefault();

        public static HotelGuestInfo Load(long partnerId)
        {
            try
            {
                var row = Find(partnerId);
                // As with companions, a missing or empty row gives a fresh default record rather
                // than null.
                if (row?.Data == null || row.Data.Length == 0)
                    return new HotelGuestInfo();
                return JsonConvert.DeserializeObject<HotelGuestInfo>(Encoding.UTF8.GetString(row.Data)) ?? new HotelGuestInfo();
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex, ErrorSeverity.Error);
                return new HotelGuestInfo();
            }
        }

        public static void Save(long partnerId, HotelGuestInfo info)
        {
            var row = Find(partnerId) ?? new CustomConfig
            {
                Category = Category,
                Profile = Profile,
                Key = partnerId.ToString(CultureInfo.InvariantCulture),
                SubKey = string.Empty,
                Format = "json"
            };
            // A null info is stored as an empty record, so the row always holds valid JSON.
            row.Data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(info ?? new HotelGuestInfo()));
            row.CommitChanges();
        }

        /// <summary>True when the guest's birthday falls inside the stay.</summary>
        public static bool HasBirthdayDuring(Partner guest, System.DateTime arrival, System.DateTime departure)
        {
            var birthday = guest?.Birthday;
            // MinValue is treated like no birthday, since a default date is stored as that value
            // rather than as null.
            if (!birthday.HasValue || birthday.Value == System.DateTime.MinValue)
                return false;
            // Both ends are inclusive, so the departure day counts too; only month and day are
            // compared, so a 29 February birthday matches only in leap years.
            for (var day = arrival.Date; day <= departure.Date; day = day.AddDays(1))
            {
                if (day.Month == birthday.Value.Month && day.Day == birthday.Value.Day)
                    return true;
            }
            return false;
        }

        public static string Line(Partner guest, HotelGuestInfo info)
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(info?.Nationality)) parts.Add(info.Nationality.Trim());
            if (!string.IsNullOrWhiteSpace(info?.DocumentNumber))
                parts.Add((string.IsNullOrWhiteSpace(info.DocumentType) ? string.Empty : info.DocumentType.Trim() + " ")
                    + info.DocumentNumber.Trim());
            if (!string.IsNullOrWhiteSpace(info?.VehiclePlate)) parts.Add(info.VehiclePlate.Trim());
            // Empty fields are skipped, so a guest with no data gives an empty string, not stray
            // separators.
            return string.Join(" · ", parts);
        }
    }

    /// <summary>
    /// Hotel reservation mail: the confirmation a guest receives when a booking is made, through the
    /// gym's mail pipeline. The template carries tokens any editor can reword — {Hotel} {Guest} {Arrival}
    /// {Departure} {Rooms} {Nights} {Persons} {Total} {Code} {CheckInHour} {CheckOutHour}.
    /// </summary>
    public static class HotelMail
    {
        public static string DefaultSubject => Translator.GetString("{Hotel}: your reservation {Code}");

        public static string DefaultBody => Translator.GetString(
            "Dear {Guest},\n\nWe confirm your reservation {Code}:\n\n" +
            "Arrival: {Arrival} (from {CheckInHour}:00)\nDeparture: {Departure} (until {CheckOutHour}:00)\n" +
            "Room: {Rooms}\n{Nights}, {Persons} people\nLodging: {Total}\n\n" +
            "We look forward to welcoming you.\n\n{Hotel}");

        public static string HotelName => GymReminders.GymName;

        public static string Fill(string template, StayInfo stay)
        {
            // A null template comes back as empty text, and a template without a stay comes back
            // unfilled.
            if (string.IsNullOrEmpty(template) || stay == null)
                return template ?? string.Empty;
            // One night or several.
            var nights = stay.Nights == 1
                ? Translator.GetString("1 night")
                : string.Format(Translator.GetString("{0} nights"), stay.Nights);
            // Tokens are replaced literally and case-sensitively; a misspelt token in an edited
            // template stays in the mail as typed.
            return template
                .Replace("{Hotel}", HotelName)
                .Replace("{Guest}", stay.GuestName)
                .Replace("{Code}", stay.Booking.Code ?? string.Empty)
                .Replace("{Arrival}", BusinessDomain.GetFormattedDate(stay.ArrivalDay))
                .Replace("{Departure}", BusinessDomain.GetFormattedDate(stay.DepartureDay))
                .Replace("{Rooms}", stay.RoomsText)
                .Replace("{Nights}", nights)
                .Replace("{Persons}", stay.Booking.Persons.ToString(System.Globalization.CultureInfo.CurrentCulture))
                .Replace("{Total}", Currency.ToString(stay.LodgingTotal, PriceType.SaleTotal))
                .Replace("{CheckInHour}", 14.ToString(System.Globalization.CultureInfo.InvariantCulture))
                .Replace("{CheckOutHour}", 12.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>Builds the confirmation for the booked guest; null when they have no mail.</summary>
        public static GymReminderMail ComposeConfirmation(StayInfo stay, string subject, string body)
        {
            // No valid address means no mail at all; the caller gets null instead of a mail with
            // an empty recipient.
            if (stay?.Guest == null || !Validator.IsValidEmail(stay.Guest.Email))
                return null;
            return new GymReminderMail
            {
                To = stay.Guest.Email.Trim(),
                Subject = Fill(string.IsNullOrWhiteSpace(subject) ? DefaultSubject : subject, stay),
                Body = Fill(string.IsNullOrWhiteSpace(body) ? DefaultBody : body, stay)
            };
        }

        /// <summary>Sends the confirmation through the shared pipeline.</summary>
        public static GymReminderOutcome SendConfirmation(StayInfo stay, string subject, string body)
        {
            var mail = ComposeConfirmation(stay, subject, body);
            // A guest without mail is reported as zero recipients instead of going through the
            // send pipeline.
            if (mail == null)
                return new GymReminderOutcome { Recipients = 0 };
            return GymReminders.Send(new List<GymReminderMail> { mail }, false);
        }
    }

    /// <summary>
    /// A date band with its own nightly rate: a percentage over the rate card's base price or a fixed
    /// one, on chosen weekdays of a date range. Overlapping bands resolve in order — the first one
    /// covering a night wins, so a plan lists the specific bands before the general ones.
    /// </summary>
    public sealed class HotelSeason
    {
        public string Name { get; set; } = string.Empty;
        public System.DateTime From { get; set; }
        public System.DateTime To { get; set; }
        /// <summary>Empty = every night of the range; 1=Monday … 7=Sunday otherwise.</summary>
        public List<int> Weekdays { get; set; } = new List<int>();
        /// <summary>Surcharge over the base price; used when FixedPrice is 0.</summary>
        public double Percent { get; set; }
        /// <summary>Flat nightly price; when positive it replaces the percentage.</summary>
        public double FixedPrice { get; set; }
        public bool IsActive { get; set; } = true;

        public bool Matches(System.DateTime night)
        {
            if (!IsActive)
                return false;
            var day = night.Date;
            // Both ends of the band are inclusive and compared by date only, so the time of day on
            // From or To does not matter.
            if (day < From.Date || day > To.Date)
                return false;
            if (Weekdays == null || Weekdays.Count == 0)
                return true;
            // DayOfWeek counts Sunday as 0; it is mapped to 7 so the values match the stored
            // 1=Monday … 7=Sunday scheme.
            var weekday = (int)night.DayOfWeek == 0 ? 7 : (int)night.DayOfWeek;
            return Weekdays.Contains(weekday);
        }

        public double Apply(double basePrice) =>
            FixedPrice > 0 ? FixedPrice : System.Math.Round(basePrice * (1 + Percent / 100d), 2);
    }

    public sealed class NightPrice
    {
        public System.DateTime Night { get; set; }
        public HotelSeason Season { get; set; }
        public double Price { get; set; }
    }

    /// <summary>
    /// Seasonal rates: the bands live in the shared custom-config table (category "hotel", profile
    /// "seasons", JSON). Quoting a stay walks night by night: each night takes the first band covering
    /// it, otherwise the card's base price.
    /// </summary>
    public static class HotelSeasons
    {
        const string Category = "hotel";
        const string Profile = "seasons";

        static CustomConfig Find() =>
            CustomConfig.Get(Category, Profile, string.Empty, string.Empty).FirstOrDefault();

        public static List<HotelSeason> Load()
        {
            try
            {
                var row = Find();
                if (row?.Data == null || row.Data.Length == 0)
                    return new List<HotelSeason>();
                return JsonConvert.DeserializeObject<List<HotelSeason>>(Encoding.UTF8.GetString(row.Data)) ?? new List<HotelSeason>();
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex, ErrorSeverity.Error);
                return new List<HotelSeason>();
            }
        }

        public static void Save(IList<HotelSeason> seasons)
        {
            var row = Find() ?? new CustomConfig
            {
                Category = Category,
                Profile = Profile,
                Key = string.Empty,
                SubKey = string.Empty,
                Format = "json"
            };
            row.Data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(seasons ?? new List<HotelSeason>()));
            row.CommitChanges();
        }

        public static HotelSeason For(IEnumerable<HotelSeason> seasons, System.DateTime night) =>
            seasons?.FirstOrDefault(s => s.Matches(night));

        /// <summary>The per-night rate of a stay: each night uses its band's rate or the base price.</summary>
        public static List<NightPrice> Quote(IList<HotelSeason> seasons, double basePrice, System.DateTime arrival, int nights)
        {
            var quote = new List<NightPrice>();
            // At least one night is always quoted, so a same-day or zero-night stay is still
            // priced as one night.
            for (var i = 0; i < System.Math.Max(1, nights); i++)
            {
                var night = arrival.Date.AddDays(i);
                var season = For(seasons, night);
                quote.Add(new NightPrice
                {
                    Night = night,
                    Season = season,
                    Price = season != null ? season.Apply(basePrice) : basePrice
                });
            }
            return quote;
        }

        /// <summary>The stay's nightly rate as one figure (the booking line's) — the straight average.</summary>
        public static double AveragePerNight(IList<NightPrice> quote)
        {
            if (quote == null || quote.Count == 0)
                return 0;
            // Example: nights at 95, 95 and 110 sum to 300, giving an average of 100.00 per night.
            return System.Math.Round(quote.Sum(n => n.Price) / quote.Count, 2);
        }

        /// <summary>"3 × 95 (High) + 2 × 110 (Very high)" when any night is in a band, else empty.</summary>
        public static string Describe(IList<NightPrice> quote)
        {
            if (quote == null || quote.All(n => n.Season == null))
                return string.Empty;
            return string.Join(" + ", quote
                .GroupBy(n => new { Name = n.Season?.Name ?? string.Empty, n.Price })
                .Select(g => g.Count() + " × " + Currency.ToString(g.Key.Price, PriceType.Sale)
                    + (g.Key.Name.Length > 0 ? " (" + g.Key.Name + ")" : string.Empty)));
        }
    }

    /// <summary>
    /// One stay as the hotel sees it: the booking, the room it occupies and the folio aggregate.
    /// </summary>
    public class StayInfo
    {
        public Booking Booking { get; set; }
        public Partner Guest { get; set; }
        public List<BookingLine> Lines { get; set; } = new List<BookingLine>();
        public List<Resource> Rooms { get; set; } = new List<Resource>();

        public long Id => Booking.Id;
        public System.DateTime CheckIn => Booking.StartDate;
        public System.DateTime CheckOut => Booking.EndDate;
        public System.DateTime ArrivalDay => Booking.StartDate.Date;
        public System.DateTime DepartureDay => Booking.EndDate.Date;
        public BookingStatus Status => Booking.Status;
        public int Nights => HotelService.NightsOf(Booking);

        public string GuestName => Guest == null ? "—" : Guest.Name;
        public string RoomsText => Rooms.Count > 0 ? string.Join(", ", Rooms.Select(r => r.Name)) : "—";
        public double LodgingTotal { get { return Lines.Sum(l => l.Qty * l.Price); } }

        public bool IsActive => Status == BookingStatus.Draft || Status == BookingStatus.Confirmed || Status == BookingStatus.CheckedIn;
        public bool IsInHouse => Status == BookingStatus.CheckedIn;

        /// <summary>
        /// An out-of-service block held by the maintenance partner, not an actual guest stay.
        /// </summary>
        public bool IsBlock => Guest != null && string.Equals(Guest.Code, "HOTEL-MAINT", System.StringComparison.OrdinalIgnoreCase);

        /// <summary>True when this stay occupies the given room on the given night (arrival-inclusive, departure-exclusive).</summary>
        public bool OccupiesNight(long roomId, System.DateTime day)
        {
            day = day.Date;
            // The departure night is excluded, so a stay that leaves on a day does not clash with
            // one that arrives the same day.
            return Lines.Any(l => l.ResourceId == roomId && l.StartDate.Date <= day && l.EndDate.Date > day);
        }
    }

    /// <summary>
    /// The debit/credit view of one stay: the lodging on one side, the charges book on the other, the
    /// advances that settle it all — and the balance that must reach zero at check-out.
    /// </summary>
    public class FolioInfo
    {
        public StayInfo Stay { get; set; }
        public List<FolioCharge> Charges { get; set; } = new List<FolioCharge>();

        public double LodgingTotal => Stay.LodgingTotal;
        public double ChargesTotal { get { return Charges.Sum(c => c.Qty * c.Price); } }
        public double Total => LodgingTotal + ChargesTotal;
        public double Advances => Stay.Booking.AdvanceAmount;
        /// <summary>
        /// A positive result is still owed; a negative one means the advances exceed the folio.
        /// </summary>
        public double Balance => Total - Advances;
    }

    /// <summary>
    /// The occupancy grid: every room against the days of a horizon, each cell answering "who sleeps
    /// here that night".
    /// </summary>
    public class HotelRack
    {
        public System.DateTime From { get; set; }
        public int Days { get; set; }
        /// <summary>
        /// To is exclusive: a 7-day horizon from the 1st runs to the 8th, covering nights 1 to 7.
        /// </summary>
        public System.DateTime To => From.AddDays(Days);
        public List<Resource> Rooms { get; set; } = new List<Resource>();
        /// <summary>The stays reaching the horizon, guests and rooms attached.</summary>
        public List<StayInfo> Stays { get; set; } = new List<StayInfo>();
        public List<BookableService> Rates { get; set; } = new List<BookableService>();

        /// <summary>The stay occupying a room on a night, or null — the cell's question.</summary>
        public StayInfo StayAt(long roomId, System.DateTime day) =>
            Stays.FirstOrDefault(s => s.IsActive && s.OccupiesNight(roomId, day));
    }
}
