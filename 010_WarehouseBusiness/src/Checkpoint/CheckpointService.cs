/*
 * Lists sales from the operations table, one entry per sale number and location, and lets a door
 * checker record exits, partial exits and incidents as formatted application log entries.
 * Bootstrap, Recent and Find list sales for the user's allowed location, Detail loads one sale's
 * lines, and Mark checks a request, writes one log entry and returns the refreshed sale. Status is
 * not stored on the sale. Decorate and Detail rebuild it each time by parsing the "checkpoint|"
 * log entries and adding unpaid amounts from the payments table. ScopeLocation confines a user
 * with a locked location in every public query, and a static lock serializes marks within the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Restaurant.Guest;
using Warehouse.Data;

namespace Warehouse.Business.Checkpoint;

/// <summary>
/// Exit checkpoint: whoever stands at the door confirms that what
/// was sold is what walks out. Exits, partial exits and problems are
/// kept in the application log, so it shows who checked what and at what time.
/// </summary>
public static class CheckpointService
{
    /// <summary>
    /// Notes longer than this are cut to this many characters before they go into the log entry.
    /// </summary>
    public const int MaxNoteLength = 200;
    /// <summary>
    /// Cap on how many sales Recent returns. LoadDocuments enforces it while reading rows.
    /// </summary>
    public const int MaxDocuments = 80;

    /// <summary>
    /// First field of every log details string that Mark writes. LoadMarks searches for it followed
    /// by a pipe and skips rows whose first field differs.
    /// </summary>
    private const string Prefix = "checkpoint";
    /// <summary>
    /// Bit mask tested against an item's type in Detail. A type that shares any bit with it is
    /// treated as not physical, so its lines are left out of exit counting and of the remaining
    /// quantities in Mark.
    /// </summary>
    private const int NonPhysicalTypes = 56;
    /// <summary>
    /// Lock object for Mark, so that reading a sale's marks and writing the new entry happen as one
    /// step for every caller in this process.
    /// </summary>
    private static readonly object marking = new object();

    private static DataProvider Db => BusinessDomain.DataAccessProvider;

    /// <summary>
    /// Builds the start-up data for a checkpoint screen. Locations are the non-deleted objects with
    /// a positive ID, sorted by name. A locked user gets only their location, preselected and
    /// flagged as locked. Other users get all locations and a default of 0, meaning nothing is
    /// chosen. An unknown user id gives an empty name and no lock.
    /// </summary>
    public static CheckpointBootstrap Bootstrap(long userId)
    {
        var user = Entities.User.Cache.GetById(userId);
        long locked = user?.LockedLocationId ?? 0;
        var locations = new List<CheckpointLocation>();
        using (var reader = Db.ExecuteReader(
                   "SELECT ID, COALESCE(Name, '') AS Name FROM objects WHERE ID > 0 AND Deleted = 0 ORDER BY Name"))
        {
            while (reader.Read())
            {
                long id = GuestDb.Long(reader, "ID");
                // If the locked ID is not among these rows, the list ends up empty.
                if (locked > 0 && id != locked)
                    continue;
                locations.Add(new CheckpointLocation { Id = id, Name = GuestDb.Text(reader, "Name") });
            }
        }
        return new CheckpointBootstrap
        {
            UserId = userId,
            UserName = user?.Name ?? string.Empty,
            Locations = locations,
            DefaultLocationId = locked > 0 ? locked : 0,
            LocationLocked = locked > 0,
        };
    }

    /// <summary>A user locked to one place never sees another.</summary>
    private static long ScopeLocation(long userId, long requested)
    {
        // A lock always overrides the request. Otherwise a negative request becomes 0, which
        // LoadDocuments reads as every location. Example: locked 4 with request 9 gives 4;
        // unlocked with request -1 gives 0.
        long locked = Entities.User.Cache.GetById(userId)?.LockedLocationId ?? 0;
        return locked > 0 ? locked : Math.Max(0, requested);
    }

    public static List<CheckpointDocument> Recent(long userId, long locationId, int hours)
    {
        locationId = ScopeLocation(userId, locationId);
        // The window is clamped to between 1 hour and 336 hours (two weeks). Example: 0 becomes 1,
        // and 1000 becomes 336.
        hours = Math.Max(1, Math.Min(336, hours));
        var since = BusinessDomain.Now.AddHours(-hours);
        var docs = LoadDocuments(since, locationId, 0, MaxDocuments);
        // Decorate uses the same cut-off, so only marks written since then count towards status.
        Decorate(docs, since);
        return docs;
    }

    /// <summary>
    /// Look for a sale. Accepts the full number or its last digits.
    /// For partial text only the recent sales are examined.
    /// </summary>
    public static List<CheckpointDocument> Find(long userId, string text, long locationId)
    {
        locationId = ScopeLocation(userId, locationId);
        // Only the digits are kept, so "A-0042" becomes "0042", and compact drops the leading
        // zeros to give "42". Text with no digits, or with only zeros, returns an empty list.
        string digits = new string((text ?? string.Empty).Where(char.IsDigit).ToArray());
        string compact = digits.TrimStart('0');
        if (compact.Length == 0)
            return new List<CheckpointDocument>();

        var found = new List<CheckpointDocument>();
        // TryParse fails when the digits overflow a long. In that case only the suffix search
        // below can match.
        if (long.TryParse(compact, NumberStyles.None, CultureInfo.InvariantCulture, out long number))
        {
            // An exact number can reach far back.
            found.AddRange(LoadDocuments(BusinessDomain.Now.AddDays(-30), locationId, number, 20));
        }
        // This suffix search covers up to 600 sales from the last week. A sale matches when its
        // formatted number ends with the digits as typed, zeros included. When compact has at
        // least 3 digits, a sale also matches if its raw account number ends with compact. For
        // "0042" only the formatted test applies, because "42" is shorter than 3.
        if (digits.Length >= 3)
        {
            foreach (var doc in LoadDocuments(BusinessDomain.Now.AddDays(-7), locationId, 0, 600))
            {
                if (!doc.Number.EndsWith(digits, StringComparison.Ordinal)
                    && (compact.Length < 3 || !doc.Acct.ToString(CultureInfo.InvariantCulture).EndsWith(compact, StringComparison.Ordinal)))
                    continue;
                // A sale counts as already found when both its account and location match, so an
                // exact hit is not added twice.
                if (!found.Any(d => d.Acct == doc.Acct && d.LocationId == doc.LocationId))
                    found.Add(doc);
            }
        }
        // Keeps the newest 20 results. Marks are then read from a minute before the oldest hit, so
        // every mark made on these sales since they were created is included.
        found = found.OrderByDescending(d => d.At).Take(20).ToList();
        Decorate(found, found.Count > 0 ? found.Min(d => d.At).AddMinutes(-1) : BusinessDomain.Now.AddDays(-1));
        return found;
    }

    /// <summary>
    /// Groups by account and location, so one account number used at two locations gives two
    /// entries. A null since means no date limit, acct 0 means any sale, and locationId 0 means any
    /// location.
    /// </summary>
    private static List<CheckpointDocument> LoadDocuments(DateTime? since, long locationId, long acct, int limit)
    {
        var docs = new List<CheckpointDocument>();
        // One row per sale, its total taken after the discounts.
        string sql = @"
                SELECT op.Acct AS Acct, op.ObjectID AS LocationId, MAX(op.PartnerID) AS PartnerId, MAX(op.UserID) AS UserId,
                       MAX(op.UserRealTime) AS At, MAX(op.Date) AS Dt, COUNT(*) AS `Lines`,
                       SUM(op.Qtty * (op.PriceOut + @addVat * op.VATOut) * (1 - COALESCE(op.Discount, 0) / 100.0)) AS Total
                  FROM operations op
                 WHERE op.OperType = 2 AND op.Acct > 0 AND op.Qtty <> 0";
        // addVat is 0 when prices already include VAT and 1 when VAT must be added. Example:
        // quantity 2, price 10, VAT 2, discount 10, VAT not included gives 2 × 12 × 0.9 = 21.6.
        var parameters = new List<DbParam> { new DbParam("addVat", VatIncluded ? 0 : 1) };
        if (since != null)
        {
            // The SQL compares by calendar day only. The time check in the loop below drops sales
            // from earlier in that same day.
            sql += " AND op.Date >= @day";
            parameters.Add(new DbParam("day", since.Value.Date));
        }
        if (acct > 0)
        {
            sql += " AND op.Acct = @acct";
            parameters.Add(new DbParam("acct", acct));
        }
        if (locationId > 0)
        {
            sql += " AND op.ObjectID = @loc";
            parameters.Add(new DbParam("loc", locationId));
        }
        sql += " GROUP BY op.Acct, op.ObjectID ORDER BY MAX(op.UserRealTime) DESC, op.Acct DESC";

        using (var reader = Db.ExecuteReader(sql, parameters.ToArray()))
        {
            // Rows dropped by the time check do not count towards the limit. Reading stops once
            // limit sales have been collected.
            while (reader.Read() && docs.Count < limit)
            {
                // The sale time is the latest real time among its lines. If that is missing, the
                // latest date is used, and failing both, DateTime.MinValue.
                var time = ReadTime(reader, "At") ?? ReadTime(reader, "Dt") ?? DateTime.MinValue;
                if (since != null && time < since.Value)
                    continue;
                long llocation = GuestDb.Long(reader, "LocationId");
                long lacct = GuestDb.Long(reader, "Acct");
                docs.Add(new CheckpointDocument
                {
                    LocationId = llocation,
                    Location = Entities.Location.Cache.GetById(llocation)?.Name ?? string.Empty,
                    Acct = lacct,
                    Number = Operation.GetFormattedOperationNumber(lacct),
                    At = time,
                    Partner = Entities.Partner.Cache.GetById(GuestDb.Long(reader, "PartnerId"))?.Name ?? string.Empty,
                    Cashier = Entities.User.Cache.GetById(GuestDb.Long(reader, "UserId"))?.Name ?? string.Empty,
                    Lines = (int)GuestDb.Long(reader, "Lines"),
                    Total = Math.Round(GuestDb.Double(reader, "Total"), 2),
                });
            }
        }
        return docs;
    }

    private static DateTime? ReadTime(System.Data.IDataReader reader, string column)
    {
        // The column may come back as a DateTime or as text. Text is parsed with the invariant
        // culture, and null, DBNull or unparseable text gives null.
        object value = reader.GetValue(reader.GetOrdinal(column));
        if (value == null || value is DBNull)
            return null;
        if (value is DateTime time)
            return time;
        return DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture),
            CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed) ? parsed : (DateTime?)null;
    }

    /// <summary>Unpaid amount and the marks left on each sale.</summary>
    private static void Decorate(List<CheckpointDocument> docs, DateTime since)
    {
        // An empty list returns before any query runs.
        if (docs.Count == 0)
            return;

        // Payments are looked up by account number alone but keyed per location and account, so
        // each sale picks its own pair. A sale with no payment rows counts as 0 unpaid.
        var unpaid = Unpaid(docs.Select(d => d.Acct).Distinct().ToList());
        // Loads every checkpoint mark since the cut-off, for any sale, then filters them per sale
        // in memory.
        var marks = LoadMarks(since);
        foreach (var doc in docs)
        {
            doc.Unpaid = unpaid.TryGetValue((doc.LocationId, doc.Acct), out double due) ? due : 0;
            // The latest mark governs, but any exit outranks it.
            var history = marks.Where(m => m.LocationId == doc.LocationId && m.Acct == doc.Acct)
                .OrderByDescending(m => m.Mark.At).ThenByDescending(m => m.Id).ToList();
            ApplyStatus(doc, history.Select(m => m.Mark).ToList());
        }
    }

    private static void ApplyStatus(CheckpointDocument doc, List<CheckpointMark> marks)
    {
        // With no marks, the document's status fields stay as they were. Any exit, even an older
        // one, gives "exited" and takes its user, time and note from that exit. Otherwise the
        // newest mark decides: "incident" stays "incident", and every other status counts as
        // "partial". Example: with marks [incident, exited], newest first, the result is "exited"
        // with the exit's user.
        var latest = marks.FirstOrDefault();
        if (latest == null)
            return;
        var exited = marks.FirstOrDefault(m => m.Status == "exited");
        string status = exited != null ? "exited" : (latest.Status == "incident" ? "incident" : "partial");
        var governing = exited ?? latest;
        doc.Status = status;
        doc.MarkedBy = governing.User;
        doc.MarkedAt = governing.At;
        doc.Note = governing.Note;
    }

    private static Dictionary<(long Location, long Acct), double> Unpaid(List<long> numbers)
    {
        // An empty input runs no query and returns an empty dictionary.
        var result = new Dictionary<(long, long), double>();
        const int batch = 200;
        // Numbers are queried in batches of 200 so the IN list stays bounded. They are written
        // with the invariant culture because they are placed directly into the SQL text.
        foreach (var part in numbers.Select((n, i) => new { n, i }).GroupBy(x => x.i / batch)
                     .Select(g => g.Select(x => x.n).ToList()))
        {
            const string sql = "SELECT Acct, ObjectID, SUM(CASE WHEN Mode = -1 THEN Qtty ELSE 0 END) AS Due, SUM(CASE WHEN Mode = 1 THEN Qtty ELSE 0 END) AS Paid FROM payments WHERE OperType = 2 AND Acct IN (";
            string list = string.Join(",", part.Select(n => n.ToString(CultureInfo.InvariantCulture)));
            using (var reader = Db.ExecuteReader(sql + list + ") GROUP BY Acct, ObjectID"))
            {
                while (reader.Read())
                {
                    // The amount due is the sum of Mode -1 quantities minus the sum of Mode 1
                    // quantities. Example: 50 due and 30 paid gives 20. An overpaid sale, or one
                    // within 0.004 of settled, gives 0.
                    double due = Math.Round(GuestDb.Double(reader, "Due") - GuestDb.Double(reader, "Paid"), 2);
                    result[(GuestDb.Long(reader, "ObjectID"), GuestDb.Long(reader, "Acct"))] = due > 0.004 ? due : 0;
                }
            }
        }
        return result;
    }

    private sealed class StoredMark
    {
        /// <summary>
        /// Log row id, used to break ties between marks that have the same time.
        /// </summary>
        public long Id;
        public long LocationId;
        public long Acct;
        public CheckpointMark Mark;
    }

    private static List<StoredMark> LoadMarks(DateTime since)
    {
        var marks = new List<StoredMark>();
        const string sql = @"
                SELECT a.ID AS Id, a.UserID AS UserId, a.UserRealTime AS At, a.Details AS Details
                  FROM applicationlog a
                 WHERE a.UserRealTime >= @since AND a.Details LIKE @prefix
                 ORDER BY a.UserRealTime DESC, a.ID DESC";
        using (var reader = Db.ExecuteReader(sql,
                   new DbParam("since", since), new DbParam("prefix", Prefix + "|%")))
        {
            while (reader.Read())
            {
                // checkpoint|location|acct|status|note|id:qty,id:qty  (the last part only on partial exits)
                var parts = GuestDb.Text(reader, "Details").Split('|', 6);
                // Skips rows with fewer than four fields, a different prefix, or a location or
                // account that is not plain digits. NumberStyles.None rejects signs and spaces.
                if (parts.Length < 4 || parts[0] != Prefix
                    || !long.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out long llocation)
                    || !long.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out long lacct))
                    continue;
                marks.Add(new StoredMark
                {
                    Id = GuestDb.Long(reader, "Id"),
                    LocationId = llocation,
                    Acct = lacct,
                    Mark = new CheckpointMark
                    {
                        Status = parts[3],
                        User = Entities.User.Cache.GetById(GuestDb.Long(reader, "UserId"))?.Name ?? string.Empty,
                        At = ReadTime(reader, "At") ?? DateTime.MinValue,
                        Note = parts.Length > 4 ? parts[4] : string.Empty,
                        Lines = parts.Length > 5 ? ParseLines(parts[5]) : new List<CheckpointExitLine>(),
                    },
                });
            }
        }
        return marks;
    }

    private static List<CheckpointExitLine> ParseLines(string text)
    {
        var lines = new List<CheckpointExitLine>();
        // Reads "id:qty" pairs separated by commas. Example: "15:2,16:0.5" gives item 15 × 2 and
        // item 16 × 0.5. Malformed pairs are dropped without an error.
        foreach (string item in (text ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] pair = item.Split(':');
            if (pair.Length == 2
                && long.TryParse(pair[0], NumberStyles.None, CultureInfo.InvariantCulture, out long id)
                && double.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double qty))
            {
                lines.Add(new CheckpointExitLine { ItemId = id, Quantity = qty });
            }
        }
        return lines;
    }

    private static string FormatLines(IEnumerable<CheckpointExitLine> lines)
    {
        // Writes the format that ParseLines reads. The invariant culture keeps the decimal point
        // from becoming a comma, which would split a pair. Up to four decimals are kept, so 2
        // becomes "2" and 0.125 becomes "0.125".
        return string.Join(",", lines.Select(l =>
            l.ItemId.ToString(CultureInfo.InvariantCulture) + ":" + l.Quantity.ToString("0.####", CultureInfo.InvariantCulture)));
    }

    public static CheckpointDetail Detail(long userId, long locationId, long acct)
    {
        locationId = ScopeLocation(userId, locationId);
        // No date limit applies here. With location 0, the newest sale with this number at any
        // location is chosen. If nothing matches, the method returns null.
        var doc = LoadDocuments(null, locationId, acct, 5)
            .FirstOrDefault(d => locationId == 0 || d.LocationId == locationId);
        if (doc == null)
            return null;
        // Status and unpaid amount come from marks made from a minute before the sale onward.
        Decorate(new List<CheckpointDocument> { doc }, doc.At.AddMinutes(-1));

        var detail = new CheckpointDetail { Document = doc };
        bool addVat = !VatIncluded;

        var withImage = new System.Collections.Generic.HashSet<long>();
        const string sql = @"
                SELECT op.GoodID AS ItemId, COALESCE(g.Name, '') AS Name, COALESCE(g.Code, '') AS Code, COALESCE(g.Measure1, '') AS MUnit,
                       COALESCE(g.Type, 0) AS Type, op.Qtty AS Qtty, op.PriceOut AS PriceOut, op.VATOut AS VatOut, COALESCE(op.Discount, 0) AS Discount
                  FROM operations op LEFT JOIN goods g ON g.ID = op.GoodID
                 WHERE op.OperType = 2 AND op.Acct = @acct AND op.ObjectID = @loc AND op.Qtty <> 0
                 ORDER BY op.ID";
        using (var reader = Db.ExecuteReader(sql,
                   new DbParam("acct", acct), new DbParam("loc", doc.LocationId)))
        {
            while (reader.Read())
            {
                // The type falls back to 0 when the goods row is missing, so that line counts as
                // physical.
                var type = (ItemType)GuestDb.Long(reader, "Type");
                // Unit price after discount, rounded to 4 places, with VAT added only when prices
                // exclude it. This matches the per-line part of Total in LoadDocuments.
                double unit = GuestDb.Double(reader, "PriceOut") + (addVat ? GuestDb.Double(reader, "VatOut") : 0);
                detail.Lines.Add(new CheckpointLine
                {
                    ItemId = GuestDb.Long(reader, "ItemId"),
                    Name = GuestDb.Text(reader, "Name"),
                    Code = GuestDb.Text(reader, "Code"),
                    MUnit = GuestDb.Text(reader, "MUnit"),
                    Quantity = Math.Round(GuestDb.Double(reader, "Qtty"), 4),
                    Price = Math.Round(unit * (1 - GuestDb.Double(reader, "Discount") / 100.0), 4),
                    // Kinds of items that leave nothing for anyone to count.
                    Physical = ((int)type & NonPhysicalTypes) == 0,
                });
            }
        }
        // Reads every goods id that has an image, not only the items in this sale.
        using (var reader = Db.ExecuteReader(
                   "SELECT DISTINCT GoodsID FROM goodsimages"))
        {
            while (reader.Read())
                withImage.Add(GuestDb.Long(reader, "GoodsID"));
        }
        foreach (var line in detail.Lines)
            line.HasImage = withImage.Contains(line.ItemId);
        // Uses the same newest-first order as Decorate. Mark's checks depend on the Exited values
        // that ApplyExited sets from this history.
        detail.History = LoadMarks(doc.At.AddMinutes(-1))
            .Where(m => m.LocationId == doc.LocationId && m.Acct == doc.Acct)
            .OrderByDescending(m => m.Mark.At).ThenByDescending(m => m.Id).Select(m => m.Mark).ToList();
        ApplyExited(detail);
        return detail;
    }

    /// <summary>Marks the lines that already left before this exit.</summary>
    private static void ApplyExited(CheckpointDetail detail)
    {
        // A sale already left marks every line, whatever the quantities said.
        if (detail.History.Any(m => m.Status == "exited"))
        {
            foreach (var line in detail.Lines)
                line.Exited = line.Quantity;
            return;
        }
        // Sums the quantities per item over all partial marks, then spreads them over the physical
        // lines in sale order, each line taking at most its own quantity. Example: item 7 on lines
        // of 3 and 2 with a partial total of 4 gives 3, then 1.
        var left = detail.History.Where(m => m.Status == "partial")
            .SelectMany(m => m.Lines).GroupBy(l => l.ItemId).ToDictionary(g => g.Key, g => g.Sum(l => l.Quantity));
        foreach (var line in detail.Lines.Where(l => l.Physical))
        {
            // Non-physical lines, and items never partially exited, keep their default Exited
            // value.
            if (!left.TryGetValue(line.ItemId, out double gone) || gone <= 0)
                continue;
            double chosen = Math.Min(line.Quantity, gone);
            line.Exited = Math.Round(chosen, 4);
            left[line.ItemId] = gone - chosen;
        }
    }

    /// <summary>
    /// Adds the mark line: an exit, a partial exit or an incident.
    /// An incident does not change the sale for anyone.
    /// </summary>
    public static CheckpointDocument Mark(long userId, CheckpointMarkRequest request)
    {
        // Every refusal throws CheckpointException. Its second argument is "exited" or "unpaid"
        // for those two refusals and null for the rest.
        if (request == null || request.Acct <= 0)
            throw new CheckpointException(Translator.GetString("Choose a sale.", null), null);
        string status = (request.Status ?? string.Empty).Trim().ToLowerInvariant();
        // A request may only ask for "exited" or "incident". Whether an exit is "partial" is
        // decided below from the quantities.
        if (status != "exited" && status != "incident")
            throw new CheckpointException(Translator.GetString("This mark is not valid.", null), null);
        // Pipes would shift the fields that LoadMarks splits on, so they become slashes. Line
        // breaks become spaces before the 200-character cut.
        string note = (request.Note ?? string.Empty).Replace('|', '/').Replace('\r', ' ').Replace('\n', ' ').Trim();
        if (note.Length > MaxNoteLength)
            note = note.Substring(0, MaxNoteLength);
        if (status == "incident" && note.Length == 0)
            throw new CheckpointException(Translator.GetString("Write what is wrong.", null), null);
        if (Entities.User.Cache.GetById(userId) == null)
            throw new CheckpointException(Translator.GetString("The user does not exist.", null), null);

        // One exit at a time: two checkpoints reading the sale together would
        // block the same quantities and leave a sale that never really exits.
        lock (marking)
        {
            // The location is scoped and Detail is read inside the lock, so the exit check sees
            // every mark written by earlier calls in this process.
            long location = ScopeLocation(userId, request.LocationId);
            var detail = Detail(userId, location, request.Acct);
            // Rejects a sale that was found at a location other than the scoped one.
            if (detail == null || (location > 0 && detail.Document.LocationId != location))
                throw new CheckpointException(Translator.GetString("That sale does not exist.", null), null);
            var doc = detail.Document;
            // A sale with any exit cannot be marked again, not even with an incident. The message
            // gives the time and user of that exit.
            if (doc.Status == "exited")
                throw new CheckpointException(string.Format(
                    Translator.GetString("This sale already left at {0} (checked by {1}).", null),
                    doc.MarkedAt?.ToString("HH:mm", CultureInfo.CurrentCulture), doc.MarkedBy), "exited");

            string left = string.Empty;
            if (status == "exited")
            {
                // AllowUnpaid lets the exit go ahead while money is still due.
                if (doc.Unpaid > 0 && !request.AllowUnpaid)
                    throw new CheckpointException(string.Format(
                        Translator.GetString("This sale is not fully paid: {0} is missing.", null),
                        Math.Round(doc.Unpaid, 2).ToString("0.00", CultureInfo.CurrentCulture)), "unpaid");

                // What each physical item still has left to leave.
                var remaining = detail.Lines.Where(l => l.Physical)
                    .GroupBy(l => l.ItemId).ToDictionary(g => g.Key, g => Math.Round(g.Sum(l => l.Quantity - l.Exited), 4));
                // Collects, per physical item, the quantity this exit takes.
                var leaving = new List<CheckpointExitLine>();
                if (request.Lines == null || request.Lines.Count == 0)
                {
                    // Nothing chosen: everything that is left.
                    leaving.AddRange(remaining.Where(r => r.Value > 0)
                        .Select(r => new CheckpointExitLine { ItemId = r.Key, Quantity = r.Value }));
                }
                else
                {
                    // Null entries and non-positive quantities are ignored, and entries for the
                    // same item are summed. An item that is not physical or not in the sale
                    // rejects the whole request, as does a total above what is left by more than
                    // 0.000001. A total within that tolerance is capped. Example: 3 left and
                    // 3.0000005 asked gives 3.
                    foreach (var group in request.Lines.Where(l => l != null && l.Quantity > 0).GroupBy(l => l.ItemId))
                    {
                        double total = Math.Round(group.Sum(l => l.Quantity), 4);
                        if (!remaining.TryGetValue(group.Key, out double available) || total > available + 0.000001)
                            throw new CheckpointException(Translator.GetString("A quantity is more than what is left to leave.", null), null);
                        leaving.Add(new CheckpointExitLine { ItemId = group.Key, Quantity = Math.Min(total, available) });
                    }
                }
                // When nothing is left to leave, for example a sale with only non-physical lines,
                // an empty list is allowed and the mark stays an exit.
                if (leaving.Count == 0 && remaining.Values.Any(v => v > 0))
                    throw new CheckpointException(Translator.GetString("Choose what leaves.", null), null);

                // Leaving it all in a partial exit is just an exit.
                bool all = remaining.All(r => r.Value <= 0.000001
                    || leaving.Any(l => l.ItemId == r.Key && l.Quantity >= r.Value - 0.000001));
                // Example: remaining {7: 3, 9: 1} with a request of 7:3 leaves 9 uncovered, giving
                // "partial" with lines "7:3". A request of 7:3 and 9:1 gives "exited", and no line
                // list is stored.
                if (!all)
                {
                    status = "partial";
                    left = FormatLines(leaving);
                }
            }

            // This is the readable log text. The status strings themselves are stored only in the
            // details field.
            string logText = string.Format(status == "exited"
                        ? Translator.GetString("Exit checkpoint: sale {0} marked as left.", null)
                        : status == "partial"
                            ? Translator.GetString("Exit checkpoint: part of sale {0} left.", null)
                            : Translator.GetString("Exit checkpoint: problem with sale {0}.", null),
                    doc.Number)
                + (note.Length > 0 ? " " + note : string.Empty);
            string text = logText.Length > 255 ? logText.Substring(0, 255) : logText;
            // Details always hold five fields, even with an empty note: prefix, location, account,
            // status and note. This keeps a partial exit's line list in the sixth field, where
            // LoadMarks expects it.
            ApplicationLogEntry.AddNew(text, userId,
                string.Join("|", Prefix, doc.LocationId.ToString(CultureInfo.InvariantCulture), doc.Acct.ToString(CultureInfo.InvariantCulture), status, note)
                + (left.Length > 0 ? "|" + left : string.Empty));
            // Reads the sale again while still under the lock, so the returned document carries
            // the status this mark produced.
            return Detail(userId, location, request.Acct).Document;
        }
    }

    private static bool VatIncluded
    {
        get
        {
            // If reading the setting throws either of these exceptions, prices are treated as
            // excluding VAT, and VAT is added to them.
            try { return BusinessDomain.AppConfiguration.VATIncluded; }
            catch (NullReferenceException) { return false; }
            catch (InvalidOperationException) { return false; }
        }
    }
}
