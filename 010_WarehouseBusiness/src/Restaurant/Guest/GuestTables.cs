using System;
using System.Collections.Generic;
using System.Data;
using Warehouse.Data;

namespace Warehouse.Business.Restaurant.Guest
{
    /// <summary>
    /// A table guests can order from, resolved from the opaque token in its QR code.
    ///
    /// Everything here keys off Id, never Code, name or grid position, so a customer's QR code keeps
    /// working after the owner rearranges the tables.
    /// </summary>
    public sealed class GuestTable
    {
        public long Id { get; set; }
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public long GroupId { get; set; }

        /// <summary>The table's live token; empty when it has none or it was revoked.</summary>
        public string Token { get; set; } = string.Empty;

        /// <summary>When the current token was minted.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>The pairing code of this table; empty on a table without one.</summary>
        public string PairCode { get; set; } = string.Empty;
    }

    public static class GuestTables
    {
        static DataProvider Db
        {
            get { return BusinessDomain.DataAccessProvider; }
        }

        /// <summary>Resolves a scanned token; null for anything unknown, revoked, or of the wrong shape.</summary>
        public static GuestTable Resolve(string token)
        {
            // The shape is checked before any query, so malformed input never reaches the
            // database.
            if (!GuestToken.LooksValid(token))
                return null;

            // Only a live token (RevokedAt IS NULL) on a non-deleted object matches. ABS on
            // GroupID means the group compares by magnitude, whatever its sign.
            const string sql = @"
                SELECT o.ID, COALESCE(o.Code, '') AS Code, COALESCE(o.Name, '') AS Name, ABS(o.GroupID) AS GroupId,
                       COALESCE(t.PairCode, '') AS PairCode
                  FROM rt_guest_tokens t
                  INNER JOIN objects o ON o.ID = t.ObjectID
                 WHERE t.Token = @token AND t.RevokedAt IS NULL AND o.ID > 0 AND o.Deleted = 0";

            using (IDataReader reader = Db.ExecuteReader(sql, new DbParam("token", token)))
            {
                // The token is unique per row in practice, so only the first row is read.
                if (!reader.Read())
                    return null;

                return new GuestTable
                {
                    Id = GuestDb.Long(reader, "ID"),
                    Code = GuestDb.Text(reader, "Code"),
                    Name = GuestDb.Text(reader, "Name"),
                    GroupId = GuestDb.Long(reader, "GroupId"),
                    Token = token,
                    PairCode = GuestDb.Text(reader, "PairCode"),
                };
            }
        }

        /// <summary>
        /// Tables of one salon for the admin page, with whatever tokens already exist.
        /// Revoked tokens are reported as blank rather than resent, so the page cannot leak a live link.
        /// </summary>
        public static List<GuestTable> ForSalon(long groupId)
        {
            List<GuestTable> tables = new List<GuestTable>();
            // The LEFT JOIN keeps tables that have no token row; those come back with blank Token
            // and PairCode.
            const string sql = @"
                SELECT o.ID, COALESCE(o.Code, '') AS Code, COALESCE(o.Name, '') AS Name, ABS(o.GroupID) AS GroupId,
                       CASE WHEN t.RevokedAt IS NULL THEN COALESCE(t.Token, '') ELSE '' END AS Token, t.CreatedAt,
                       COALESCE(t.PairCode, '') AS PairCode
                  FROM objects o
                  LEFT JOIN rt_guest_tokens t ON t.ObjectID = o.ID
                 WHERE o.ID > 0 AND o.Deleted = 0 AND ABS(o.GroupID) = @group
                 ORDER BY o.Code, o.Name";

            using (IDataReader reader = Db.ExecuteReader(sql, new DbParam("group", groupId)))
            {
                while (reader.Read())
                {
                    tables.Add(new GuestTable
                    {
                        Id = GuestDb.Long(reader, "ID"),
                        Code = GuestDb.Text(reader, "Code"),
                        Name = GuestDb.Text(reader, "Name"),
                        GroupId = GuestDb.Long(reader, "GroupId"),
                        Token = GuestDb.Text(reader, "Token"),
                        CreatedAt = GuestDb.Text(reader, "Token").Length > 0 && GuestDb.Value(reader, "CreatedAt") != null
                            ? GuestDb.Date(reader, "CreatedAt")
                            : (DateTime?)null,
                        PairCode = GuestDb.Text(reader, "PairCode"),
                    });
                }
            }

            return tables;
        }

        /// <summary>
        /// Creates — or replaces — a table's token. Running it twice makes the first sticker dead, so the
        /// owner can mint a fresh one when a photo of the old one leaked.
        /// </summary>
        public static string Generate(long tableId, long userId, DateTime now)
        {
            // The token is minted outside the transaction; the database round-trips are what the
            // transaction groups.
            string token = GuestToken.Mint();

            using (DbTransaction tx = new DbTransaction(Db))
            {
                // Count-then-update/insert runs inside one transaction so a table gets one row,
                // with no duplicate insert.
                object existing = Db.ExecuteScalar(
                    "SELECT COUNT(*) FROM rt_guest_tokens WHERE ObjectID = @table", new DbParam("table", tableId));

                if (existing != null && existing != DBNull.Value && Convert.ToInt32(existing) > 0)
                {
                    // Replacing the token also clears RevokedAt, so minting revives a revoked
                    // table. The existing PairCode is kept.
                    Db.ExecuteNonQuery(@"UPDATE rt_guest_tokens SET Token = @token, CreatedAt = @now, CreatedBy = @user, RevokedAt = NULL
                                          WHERE ObjectID = @table",
                        new DbParam("token", token), new DbParam("now", now), new DbParam("user", userId), new DbParam("table", tableId));
                }
                else
                {
                    // A new row gets a pairing code at once, so a fresh sticker can be paired
                    // without a separate step.
                    Db.ExecuteNonQuery(@"INSERT INTO rt_guest_tokens (ObjectID, Token, CreatedAt, CreatedBy, PairCode)
                                          VALUES (@table, @token, @now, @user, @code)",
                        new DbParam("table", tableId), new DbParam("token", token), new DbParam("now", now), new DbParam("user", userId),
                        new DbParam("code", GuestPairing.NewCode()));
                }

                // Without Complete the update or insert does not take effect.
                tx.Complete();
            }

            return token;
        }

        public static void Revoke(long tableId, DateTime now)
        {
            // The row is kept, with its PairCode, so Generate later takes the update path instead
            // of inserting.
            Db.ExecuteNonQuery("UPDATE rt_guest_tokens SET Token = NULL, RevokedAt = @now WHERE ObjectID = @table",
                new DbParam("now", now), new DbParam("table", tableId));
        }

        /// <summary>
        /// The table's code, minting one the first time it is asked for. Returns blank when the table has no
        /// token at all — there is no sticker to label, so there is nothing to pair with.
        /// </summary>
        public static string EnsurePairCode(long tableId, DateTime now)
        {
            object existing = Db.ExecuteScalar(
                "SELECT COALESCE(PairCode, '') FROM rt_guest_tokens WHERE ObjectID = @table", new DbParam("table", tableId));

            // No row means no token was ever minted, so the result is blank, not a new code.
            if (existing == null || existing == DBNull.Value)
                return string.Empty;

            string code = Convert.ToString(existing);
            // A stored code that fails the format check is replaced rather than returned.
            return GuestPairing.LooksLikeCode(code) ? code : RotatePairCode(tableId, now);
        }

        /// <summary>The codes of many tables at once. Mints for any missing, so the caller can trust every value.</summary>
        public static Dictionary<long, string> PairCodes(IEnumerable<long> groupIds, DateTime now)
        {
            var codes = new Dictionary<long, string>();
            // Non-positive and repeated group ids are dropped. The ids are longs, so joining them
            // into the IN list yields only digits and commas.
            var ids = new List<long>(System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Where(groupIds ?? System.Linq.Enumerable.Empty<long>(), id => id > 0)));
            if (ids.Count == 0)
                return codes;

            var missing = new List<long>();
            string sql = @"
                SELECT t.ObjectID, COALESCE(t.PairCode, '') AS PairCode
                  FROM rt_guest_tokens t
                  INNER JOIN objects o ON o.ID = t.ObjectID
                 WHERE o.Deleted = 0 AND ABS(o.GroupID) IN (" + string.Join(",", ids) + ")";
            using (IDataReader reader = Db.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    long tableId = GuestDb.Long(reader, "ObjectID");
                    string code = GuestDb.Text(reader, "PairCode");
                    // Codes are collected first and rotated after the reader closes, so no write
                    // runs while the reader is open.
                    if (GuestPairing.LooksLikeCode(code))
                        codes[tableId] = code;
                    else
                        missing.Add(tableId);
                }
            }
            // Each rotation writes its own row, so a salon of N tables without codes costs N
            // updates.
            foreach (long tableId in missing)
                codes[tableId] = RotatePairCode(tableId, now);

            return codes;
        }

        /// <summary>
        /// New code and clock in one statement, so PairCodeAt can never describe the previous value.
        /// Returns blank when no row was updated — the table has no token, so there is no sticker to label.
        /// </summary>
        public static string RotatePairCode(long tableId, DateTime now)
        {
            string code = GuestPairing.NewCode();
            // Code and PairCodeAt change in one UPDATE, so they always match.
            int changed = Db.ExecuteNonQuery(
                "UPDATE rt_guest_tokens SET PairCode = @code, PairCodeAt = @now WHERE ObjectID = @table",
                new DbParam("code", code), new DbParam("now", now), new DbParam("table", tableId));
            // Zero rows changed means the table has no token row.
            return changed > 0 ? code : string.Empty;
        }
    }
}
