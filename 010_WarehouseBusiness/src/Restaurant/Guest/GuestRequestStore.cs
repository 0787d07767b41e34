using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Restaurant.Guest
{
    /// <summary>
    /// A request as the screens read it — kind, who asked, what, and how far it got. One table for
    /// everything (§7) so the room loop only has to know one queue: a call, a bill and an order all look the
    /// same in it and differ only in what opens when they are touched.
    /// </summary>
    public sealed class GuestRequestRow
    {
        public long Id { get; set; }
        public long LocationId { get; set; }
        public GuestRequestKind Kind { get; set; }
        public GuestRequestState State { get; set; }
        public string ClientRef { get; set; } = string.Empty;
        public string Payload { get; set; }
        public string Note { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
        public DateTime? HandledAt { get; set; }
        public long HandledBy { get; set; }
        public string HandledByName { get; set; } = string.Empty;
        public string HandledNote { get; set; } = string.Empty;
    }

    /// <summary>
    /// Reads and writes the request queue. Each write is one statement: a PC resolving a request while the
    /// tablet of the same table is still offering to cancel it must not meet itself half-written.
    /// </summary>
    public sealed class GuestRequestStore
    {
        /// <summary>
        /// COALESCE makes missing text read as an empty string; Payload and HandledAt are left
        /// nullable on purpose.
        /// </summary>
        private const string Columns = @"r.ID, r.ObjectID, r.Kind, r.State, COALESCE(r.ClientRef, '') AS ClientRef, r.Payload,
                       COALESCE(r.Note, '') AS Note, r.CreatedAt, r.HandledAt, r.HandledBy, COALESCE(u.Name, '') AS HandledByName,
                       COALESCE(r.HandledNote, '') AS HandledNote";

        /// <summary>
        /// LEFT JOIN keeps unhandled rows (HandledBy 0) that match no user; their HandledByName
        /// reads empty.
        /// </summary>
        private const string From = " FROM rt_guest_requests r LEFT JOIN users u ON u.ID = r.HandledBy ";

        private readonly DataProvider db;

        public GuestRequestStore(DataProvider db = null)
        {
            this.db = db ?? BusinessDomain.DataAccessProvider;
        }

        /// <summary>Stores one request and returns its id, so a screen can show exactly this one later.</summary>
        public long Create(long tableId, GuestRequestKind kind, string clientRef, string clientIp,
                           string payloadJson, string note, DateTime now)
        {
            using (DbTransaction tx = new DbTransaction(db))
            {
                // New rows start Pending (0) with HandledBy 0; text is cut to the column limits
                // rather than refused.
                db.ExecuteNonQuery(@"
                    INSERT INTO rt_guest_requests (ObjectID, Kind, State, ClientRef, ClientIp, Payload, Note, CreatedAt, HandledBy, HandledNote)
                    VALUES (@table, @kind, 0, @client, @ip, @payload, @note, @now, 0, '')",
                    new DbParam("table", tableId),
                    new DbParam("kind", (int)kind),
                    new DbParam("client", Trim(clientRef, 64)),
                    new DbParam("ip", Trim(clientIp, 45)),
                    new DbParam("payload", payloadJson ?? (object)DBNull.Value),
                    new DbParam("note", Trim(note, 255)),
                    new DbParam("now", now));
                // Taken inside the same transaction as the insert so the id belongs to this row.
                long id = db.GetLastAutoId();
                tx.Complete();
                return id;
            }
        }

        public GuestRequestRow Get(long id)
        {
            return Read("WHERE r.ID = @id", new DbParam("id", id)).FirstOrDefault();
        }

        /// <summary>The open request of this kind for a table, if there is one — two bill taps are one ask.</summary>
        public GuestRequestRow FindOpen(long tableId, GuestRequestKind kind)
        {
            // Newest first, so if several are open the latest is returned.
            return Read("WHERE r.ObjectID = @table AND r.Kind = @kind AND r.State = 0 ORDER BY r.ID DESC",
                new DbParam("table", tableId), new DbParam("kind", (int)kind)).FirstOrDefault();
        }

        public int CountPending(long tableId, GuestRequestKind? kind = null, string clientRef = null)
        {
            string extra = "WHERE ObjectID = @table AND State = 0";
            List<DbParam> parameters = new List<DbParam> { new DbParam("table", tableId) };
            if (kind.HasValue)
            {
                extra += " AND Kind = @kind";
                parameters.Add(new DbParam("kind", (int)kind.Value));
            }
            // An empty clientRef means every device on the table, not a device with no ref.
            if (!string.IsNullOrEmpty(clientRef))
            {
                extra += " AND ClientRef = @client";
                parameters.Add(new DbParam("client", clientRef));
            }
            object scalar = db.ExecuteScalar("SELECT COUNT(*) FROM rt_guest_requests " + extra, parameters.ToArray());
            // NULL from the scalar reads as 0; Convert handles whichever integer type the provider
            // returns.
            return scalar != null && scalar != DBNull.Value ? Convert.ToInt32(scalar, System.Globalization.CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>Everything one device still has in play on a table — what its web shows as "we have it".</summary>
        public List<GuestRequestRow> ForClient(long tableId, string clientRef, DateTime since)
        {
            return Read("WHERE r.ObjectID = @table AND r.ClientRef = @client AND r.CreatedAt >= @since ORDER BY r.CreatedAt DESC, r.ID DESC",
                new DbParam("table", tableId), new DbParam("client", clientRef), new DbParam("since", since)).Take(20).ToList();
        }

        /// <summary>The open ones plus the ones handled since a moment — what the room loop shows.</summary>
        public List<GuestRequestRow> ForTable(long tableId, DateTime handledSince)
        {
            // Ordering by State puts open (0) rows before handled ones.
            return Read(@"WHERE r.ObjectID = @table AND (r.State = 0 OR (r.HandledAt IS NOT NULL AND r.HandledAt >= @since))
                          ORDER BY r.State, r.CreatedAt DESC, r.ID DESC",
                new DbParam("table", tableId), new DbParam("since", handledSince)).Take(50).ToList();
        }

        /// <summary>Open requests across a set of location groups, oldest first — the tablet queue reads these.</summary>
        public List<GuestRequestRow> Pending(IEnumerable<long> groupIds = null, GuestRequestKind? kind = null)
        {
            // Non-positive ids are dropped, and an empty list means every group. Ids come in as
            // longs and the kind as an int, so only numbers reach the SQL text.
            List<long> groups = (groupIds ?? Enumerable.Empty<long>()).Where(g => g > 0).Distinct().ToList();
            string where = "WHERE r.State = 0" + (kind.HasValue ? " AND r.Kind = " + ((int)kind.Value).ToString() : string.Empty)
                + " AND r.ObjectID IN (SELECT o.ID FROM objects o WHERE o.Deleted = 0" + (groups.Count > 0
                    ? " AND ABS(o.GroupID) IN (" + string.Join(",", groups.Select(g => g.ToString(System.Globalization.CultureInfo.InvariantCulture))) + ")" : string.Empty) + ") ORDER BY r.CreatedAt, r.ID";
            return Read(where);
        }

        /// <summary>The most recent request of a kind made by this device.</summary>
        public GuestRequestRow FindByClientRef(GuestRequestKind kind, string clientRef)
        {
            return Read("WHERE r.Kind = @kind AND r.ClientRef = @client ORDER BY r.ID DESC",
                new DbParam("kind", (int)kind), new DbParam("client", Trim(clientRef, 64))).FirstOrDefault();
        }

        /// <summary>Every row of a kind since a date, oldest first.</summary>
        public List<GuestRequestRow> ForKind(GuestRequestKind kind, DateTime since)
        {
            return Read("WHERE r.Kind = @kind AND r.CreatedAt >= @since ORDER BY r.CreatedAt, r.ID",
                new DbParam("kind", (int)kind), new DbParam("since", since));
        }

        /// <summary>Replaces the stored payload of a request.</summary>
        public void UpdatePayload(long id, string payloadJson)
        {
            db.ExecuteNonQuery("UPDATE rt_guest_requests SET Payload = @payload WHERE ID = @id",
                new DbParam("payload", payloadJson ?? (object)DBNull.Value), new DbParam("id", id));
        }

        /// <summary>Resolved requests still on screen; the recap (§8) is about these, not the open ones.</summary>
        public List<GuestRequestRow> Handled(IEnumerable<long> groupIds, DateTime since)
        {
            List<long> groups = (groupIds ?? Enumerable.Empty<long>()).Where(g => g > 0).Distinct().ToList();
            string where = "WHERE r.State <> 0 AND r.HandledAt IS NOT NULL AND r.HandledAt >= @since "
                + "AND r.ObjectID IN (SELECT o.ID FROM objects o WHERE o.Deleted = 0" + (groups.Count > 0
                    ? " AND ABS(o.GroupID) IN (" + string.Join(",", groups.Select(g => g.ToString(System.Globalization.CultureInfo.InvariantCulture))) + ")" : string.Empty) + ") ORDER BY r.HandledAt DESC, r.ID DESC";
            // The cap of 50 is applied after reading every matching row.
            return Read(where, new DbParam("since", since)).Take(50).ToList();
        }

        /// <summary>
        /// The guest takes back what they asked for — but only their own, only while the room has not taken
        /// it. The state guard decides the race; the caller learns whether it won (§7).
        /// </summary>
        public bool Withdraw(long id, long tableId, string clientRef, DateTime now)
        {
            // Matching table and client as well as id means a device can withdraw only its own
            // request on its own table; State = 0 loses to staff who got there first.
            int done = db.ExecuteNonQuery(@"
                UPDATE rt_guest_requests SET State = @state, HandledAt = @now
                 WHERE ID = @id AND ObjectID = @table AND ClientRef = @client AND State = 0",
                new DbParam("state", (int)GuestRequestState.Withdrawn), new DbParam("now", now),
                new DbParam("id", id), new DbParam("table", tableId), new DbParam("client", clientRef));
            return done > 0;
        }

        /// <summary>
        /// Closes one open request the way the waiter decided. Refuses if it is no longer open — somebody
        /// else settled it first, or the guest withdrew — so two consoles can never both act on it.
        /// </summary>
        public bool Handle(long id, GuestRequestState state, long userId, string note, DateTime now)
        {
            // Only a row still Pending can be closed; zero rows updated tells the caller someone
            // else settled it.
            int done = db.ExecuteNonQuery(@"
                UPDATE rt_guest_requests SET State = @state, HandledAt = @now, HandledBy = @user, HandledNote = @note
                 WHERE ID = @id AND State = 0",
                new DbParam("state", (int)state), new DbParam("now", now), new DbParam("user", userId),
                new DbParam("note", Trim(note, 255)), new DbParam("id", id));
            return done > 0;
        }

        /// <summary>
        /// Closes everything a table still has open — when the table is settled (§8). The bill request is
        /// handled, the call is handled, and a food order that never got marked is expired.
        /// </summary>
        public int CloseForTable(long tableId, long userId, string note, bool onlyBills, DateTime now)
        {
            // Bills close first, so onlyBills can stop without touching calls or orders.
            int closed = Close(tableId, GuestRequestKind.Bill, GuestRequestState.Handled, userId, note, now);
            if (onlyBills) return closed;
            closed += Close(tableId, GuestRequestKind.Call, GuestRequestState.Handled, userId, note, now);
            // Orders expire rather than count as handled; this matches StateWhenTableCloses.
            closed += Close(tableId, GuestRequestKind.Order, GuestRequestState.Expired, userId, note, now);
            return closed;
        }

        private int Close(long tableId, GuestRequestKind kind, GuestRequestState state, long userId, string note, DateTime now)
        {
            return db.ExecuteNonQuery(@"
                UPDATE rt_guest_requests SET State = @state, HandledAt = @now, HandledBy = @user, HandledNote = @note
                 WHERE ObjectID = @table AND State = 0 AND Kind = @kind",
                new DbParam("state", (int)state), new DbParam("now", now), new DbParam("user", userId),
                new DbParam("note", Trim(note, 255)), new DbParam("table", tableId), new DbParam("kind", (int)kind));
        }

        /// <summary>
        /// Ages out requests nobody answered. Online requests follow their own, longer cutoff.
        /// </summary>
        public int ExpirePending(TimeSpan age, DateTime now)
        {
            // Online requests use OnlineExpiry instead of the age passed in.
            return db.ExecuteNonQuery(@"
                UPDATE rt_guest_requests SET State = @state, HandledAt = @now
                 WHERE State = 0 AND ((Kind <> @online AND CreatedAt < @cutoff) OR (Kind = @online AND CreatedAt < @onlineCutoff))",
                new DbParam("state", (int)GuestRequestState.Expired), new DbParam("now", now),
                new DbParam("cutoff", now - age), new DbParam("online", (int)GuestRequestKind.Online),
                new DbParam("onlineCutoff", now - GuestRequestRules.OnlineExpiry));
        }

        public int Prune(int days, DateTime now)
        {
            // Only closed rows are deleted; an open row is never pruned however old.
            return db.ExecuteNonQuery("DELETE FROM rt_guest_requests WHERE State <> 0 AND CreatedAt < @cutoff",
                new DbParam("cutoff", now.AddDays(-days)));
        }

        /// <summary>
        /// Static, so one throttle is shared by every store in the process; the check and set below
        /// are not synchronised.
        /// </summary>
        private static DateTime lastSweep = DateTime.MinValue;

        /// <summary>Runs the upkeep at most once a minute.</summary>
        public void Sweep(DateTime now)
        {
            // Expiry runs before pruning, so a row that expires in this sweep is kept until a
            // later one and is not removed straight away.
            if (now - lastSweep < TimeSpan.FromMinutes(1)) return;
            lastSweep = now;
            ExpirePending(GuestRequestRules.Expiry, now);
            Prune(GuestRequestRules.RetentionDays, now);
        }

        private List<GuestRequestRow> Read(string where, params DbParam[] parameters)
        {
            List<GuestRequestRow> rows = new List<GuestRequestRow>();
            using (IDataReader reader = db.ExecuteReader("SELECT " + Columns + From + where, parameters))
            {
                while (reader.Read())
                {
                    rows.Add(new GuestRequestRow
                    {
                        Id = GuestDb.Long(reader, "ID"),
                        LocationId = GuestDb.Long(reader, "ObjectID"),
                        Kind = (GuestRequestKind)(int)GuestDb.Long(reader, "Kind"),
                        State = (GuestRequestState)(int)GuestDb.Long(reader, "State"),
                        ClientRef = GuestDb.Text(reader, "ClientRef"),
                        Payload = GuestDb.Value(reader, "Payload") as string,
                        Note = GuestDb.Text(reader, "Note"),
                        CreatedAt = GuestDb.Date(reader, "CreatedAt"),
                        HandledAt = GuestDb.Value(reader, "HandledAt") != null ? GuestDb.Date(reader, "HandledAt") : (DateTime?)null,
                        HandledBy = GuestDb.Long(reader, "HandledBy"),
                        HandledByName = GuestDb.Text(reader, "HandledByName"),
                        HandledNote = GuestDb.Text(reader, "HandledNote")
                    });
                }
            }
            return rows;
        }

        private static string Trim(string value, int max)
        {
            string text = value ?? string.Empty;
            // A plain cut at max characters; it can split a surrogate pair.
            return text.Length <= max ? text : text.Substring(0, max);
        }
    }
}
