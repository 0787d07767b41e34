/*
 * Loads, numbers and updates inventory investigation records in the acc_investigations table, one
 * row per instance. Every query selects the same 34 columns in a fixed order, and ReadList maps
 * each row to an object by column position. Insert gives each record the next number within its
 * year and a default due date, and runs the number lookup, the insert and the id fetch inside one
 * DbTransaction. The other write methods update chosen columns by Id. Only SetApprovalState and
 * SetDetectionEntry also copy the new value onto the in-memory object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Warehouse.Data;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// One investigation record: source document, location, amount and status, plus the formal file
    /// data in the lower group of properties. Instances come from the static readers or are filled
    /// by the caller before Insert.
    /// </summary>
    public class InventoryInvestigation
    {
        /// <summary>
        /// Number of days Insert adds to Date when no DueDate was given.
        /// </summary>
        public const int TermDays = 90;

        /// <summary>
        /// Column order here must match the ordinals ReadList reads (0 to 33). The COALESCE
        /// wrappers turn NULL into 0, 1 or '' so ReadList can convert those columns without an
        /// IsDBNull check. The same list is written out again in GetById and GetOpenForSource, so a
        /// column change must be made in all three places.
        /// </summary>
        private const string SelectColumns = @"
            SELECT ID, Kind, SourceOperType, SourceAcct, LocationID, Date, Amount, Status,
                   DetectionEntryID, ResolutionKind, ResolutionPartnerID, ResolutionNote,
                   ResolutionEntryID, ResolvedAt, CreatedByUserID, CreatedAt,
                   COALESCE(Number, 0), COALESCE(Year, 0), COALESCE(Subject, 1), COALESCE(AreaName, ''), COALESCE(Description, ''),
                   COALESCE(Circumstance, ''), COALESCE(Units, 0), COALESCE(ComplaintNumber, ''), ComplaintDate, COALESCE(Findings, ''),
                   COALESCE(Observations, ''), COALESCE(Measures, ''), COALESCE(BoardMinute, ''), BoardDate, DueDate,
                   COALESCE(ApprovalState, 0), COALESCE(RegisteredAccount, ''), COALESCE(OriginAccount, '')
            FROM acc_investigations";

        /// <summary>
        /// Database identity. Insert sets it from GetLastAutoId, and every update method uses it in
        /// its WHERE clause.
        /// </summary>
        public long Id { get; set; }
        public InvestigationKind Kind { get; set; }
        public int SourceOperType { get; set; }
        public long SourceAcct { get; set; }
        public long LocationId { get; set; }
        public DateTime Date { get; set; }
        public double Amount { get; set; }
        /// <summary>
        /// A new instance starts as Open. GetAll and GetOpenForSource filter open rows with the
        /// stored code Status = 1.
        /// </summary>
        public InvestigationStatus Status { get; set; } = InvestigationStatus.Open;
        public long? DetectionEntryId { get; set; }
        public InvestigationResolution? ResolutionKind { get; set; }
        public long? ResolutionPartnerId { get; set; }
        /// <summary>
        /// ReadList turns a NULL ResolutionNote into an empty string, and MarkResolved stores an
        /// empty string when given a null note.
        /// </summary>
        public string ResolutionNote { get; set; }
        public long? ResolutionEntryId { get; set; }
        public DateTime? ResolvedAt { get; set; }
        public long CreatedByUserId { get; set; }
        public DateTime CreatedAt { get; set; }

        /* --- Expediente formal (diligencias) --- */
        public InvestigationSubject Subject { get; set; } = InvestigationSubject.Inventory;
        /// <summary>
        /// Zero means the file has no number yet. ReadList gets 0 from COALESCE for NULL rows, and
        /// NumberLabel then falls back to the Id.
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// Insert overwrites this with Date.Year before it numbers the file, so any value set
        /// beforehand is replaced.
        /// </summary>
        public int Year { get; set; }
        public string AreaName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Circumstance { get; set; } = string.Empty;
        public double Units { get; set; }
        public string ComplaintNumber { get; set; } = string.Empty;
        public DateTime? ComplaintDate { get; set; }
        public string Findings { get; set; } = string.Empty;
        public string Observations { get; set; } = string.Empty;
        public string Measures { get; set; } = string.Empty;
        public string BoardMinute { get; set; } = string.Empty;
        public DateTime? BoardDate { get; set; }
        /// <summary>
        /// Insert fills this when it is null. UpdateFile never writes it, so it keeps the value
        /// stored at insert.
        /// </summary>
        public DateTime? DueDate { get; set; }
        public FileApprovalState ApprovalState { get; set; }
        public string RegisteredAccount { get; set; } = string.Empty;
        public string OriginAccount { get; set; } = string.Empty;

        /// <summary>Etiqueta del expediente: "n/año", o "#id" si aún no se ha numerado.</summary>
        public string NumberLabel
        {
            // Number 7 gives "7/" followed by Year. Number 0 with Id 15 gives "#15".
            get { return Number > 0 ? Number.ToString() + "/" + Year.ToString() : "#" + Id.ToString(); }
        }

        /// <summary>Días que le quedan al plazo de tramitación (null si no está abierta o no tiene plazo).</summary>
        public int? DaysLeft(DateTime today)
        {
            // Returns null for records that are not open and for open records with no due date.
            if (Status != InvestigationStatus.Open || !DueDate.HasValue)
                return null;
            // Both sides are cut to midnight, so the time of day does not matter and the
            // difference is a whole number of days. With a due date three days after today the
            // result is 3, and one day past due it is -1.
            return (int)Math.Floor((DueDate.Value.Date - today.Date).TotalDays);
        }

        /// <summary>
        /// With onlyOpen the list holds only rows with status code 1. Otherwise all rows come back,
        /// grouped by status code, newest Date first, and by descending ID when dates tie.
        /// </summary>
        public static List<InventoryInvestigation> GetAll(bool onlyOpen)
        {
            // Only constant fragments are joined onto SelectColumns, so the statement takes no
            // parameters.
            string sql = SelectColumns
                + (onlyOpen ? " WHERE Status = 1" : string.Empty)
                + " ORDER BY Status, Date DESC, ID DESC";
            return ReadList(sql);
        }

        /// <summary>La incidencia con ese identificador; null si no existe.</summary>
        public static InventoryInvestigation GetById(long id)
        {
            const string sql = @"
            SELECT ID, Kind, SourceOperType, SourceAcct, LocationID, Date, Amount, Status,
                   DetectionEntryID, ResolutionKind, ResolutionPartnerID, ResolutionNote,
                   ResolutionEntryID, ResolvedAt, CreatedByUserID, CreatedAt,
                   COALESCE(Number, 0), COALESCE(Year, 0), COALESCE(Subject, 1), COALESCE(AreaName, ''), COALESCE(Description, ''),
                   COALESCE(Circumstance, ''), COALESCE(Units, 0), COALESCE(ComplaintNumber, ''), ComplaintDate, COALESCE(Findings, ''),
                   COALESCE(Observations, ''), COALESCE(Measures, ''), COALESCE(BoardMinute, ''), BoardDate, DueDate,
                   COALESCE(ApprovalState, 0), COALESCE(RegisteredAccount, ''), COALESCE(OriginAccount, '')
            FROM acc_investigations WHERE ID = @id";
            // ID is the filter, so at most one row is expected. An unknown id gives an empty list.
            var list = ReadList(sql, new DbParam("id", id));
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>Incidencias aún abiertas de un documento de origen.</summary>
        public static List<InventoryInvestigation> GetOpenForSource(int sourceOperType, long sourceAcct)
        {
            const string sql = @"
            SELECT ID, Kind, SourceOperType, SourceAcct, LocationID, Date, Amount, Status,
                   DetectionEntryID, ResolutionKind, ResolutionPartnerID, ResolutionNote,
                   ResolutionEntryID, ResolvedAt, CreatedByUserID, CreatedAt,
                   COALESCE(Number, 0), COALESCE(Year, 0), COALESCE(Subject, 1), COALESCE(AreaName, ''), COALESCE(Description, ''),
                   COALESCE(Circumstance, ''), COALESCE(Units, 0), COALESCE(ComplaintNumber, ''), ComplaintDate, COALESCE(Findings, ''),
                   COALESCE(Observations, ''), COALESCE(Measures, ''), COALESCE(BoardMinute, ''), BoardDate, DueDate,
                   COALESCE(ApprovalState, 0), COALESCE(RegisteredAccount, ''), COALESCE(OriginAccount, '')
            FROM acc_investigations WHERE Status = 1 AND SourceOperType = @operType AND SourceAcct = @acct";
            // Returns an empty list when the source document has no open records.
            return ReadList(sql, new DbParam("operType", sourceOperType), new DbParam("acct", sourceAcct));
        }

        /// <summary>
        /// Inserta la incidencia y numera el expediente: queda el mayor
        /// número del año +1, con plazo de 90 días desde la iniciación si
        /// no se ha indicado otro.
        /// </summary>
        public void Insert()
        {
            // DateTime.MinValue means "not set" here, and the creation time then becomes the local
            // clock time.
            if (CreatedAt == DateTime.MinValue)
                CreatedAt = DateTime.Now;
            // The default is 90 days after the calendar day of Date, whatever its time of day. For
            // example, a Date at 15:30 gives a DueDate at midnight 90 days later.
            if (!DueDate.HasValue)
                DueDate = Date.Date.AddDays(TermDays);

            var provider = BusinessDomain.DataAccessProvider;
            // Groups the number lookup, the insert and the id fetch. Complete is called only after
            // all three succeed; if an exception escapes first, the using block disposes the
            // transaction without Complete being called.
            using (var trans = new DbTransaction(provider))
            {
                // Numbering is per year of the investigation Date, not of the current clock.
                Year = Date.Year;
                object last = provider.ExecuteScalar(
                    "SELECT MAX(Number) FROM acc_investigations WHERE Year = @year",
                    new DbParam("year", Year));
                // MAX over an empty year gives NULL, so the first file of a year gets 1. If the
                // highest existing number is 41, this record gets 42.
                Number = (last == null || last == System.DBNull.Value) ? 1 : Convert.ToInt32(last) + 1;

                // Nullable values go in as DBNull and null strings as empty strings. The
                // resolution columns are not in this insert and stay unset until MarkResolved
                // writes them.
                provider.ExecuteNonQuery(@"
                INSERT INTO acc_investigations
                    (Kind, SourceOperType, SourceAcct, LocationID, Date, Amount, Status,
                     DetectionEntryID, CreatedByUserID, CreatedAt,
                     Number, Year, Subject, AreaName, Description, Circumstance, Units, ComplaintNumber, ComplaintDate,
                     Findings, Observations, Measures, BoardMinute, BoardDate, DueDate, ApprovalState, RegisteredAccount, OriginAccount)
                VALUES (@kind, @operType, @acct, @locationId, @date, @amount, @status,
                        @detectionEntryId, @createdBy, @createdAt,
                        @number, @year, @subject, @area, @description, @circumstance, @units, @complaintNumber, @complaintDate,
                        @findings, @observations, @measures, @boardMinute, @boardDate, @dueDate, @approvalState, @registered, @origin)",
                    new DbParam("kind", (int)Kind),
                    new DbParam("operType", SourceOperType),
                    new DbParam("acct", SourceAcct),
                    new DbParam("locationId", LocationId),
                    new DbParam("date", Date),
                    new DbParam("amount", Amount),
                    new DbParam("status", (int)Status),
                    new DbParam("detectionEntryId", DetectionEntryId ?? (object)DBNull.Value),
                    new DbParam("createdBy", CreatedByUserId),
                    new DbParam("createdAt", CreatedAt),
                    new DbParam("number", Number),
                    new DbParam("year", Year),
                    new DbParam("subject", (int)Subject),
                    new DbParam("area", AreaName ?? string.Empty),
                    new DbParam("description", Description ?? string.Empty),
                    new DbParam("circumstance", Circumstance ?? string.Empty),
                    new DbParam("units", Units),
                    new DbParam("complaintNumber", ComplaintNumber ?? string.Empty),
                    new DbParam("complaintDate", ComplaintDate ?? (object)DBNull.Value),
                    new DbParam("findings", Findings ?? string.Empty),
                    new DbParam("observations", Observations ?? string.Empty),
                    new DbParam("measures", Measures ?? string.Empty),
                    new DbParam("boardMinute", BoardMinute ?? string.Empty),
                    new DbParam("boardDate", BoardDate ?? (object)DBNull.Value),
                    new DbParam("dueDate", DueDate ?? (object)DBNull.Value),
                    new DbParam("approvalState", (int)ApprovalState),
                    new DbParam("registered", RegisteredAccount ?? string.Empty),
                    new DbParam("origin", OriginAccount ?? string.Empty));
                // Read straight after the insert, on the same provider and inside the same
                // transaction, so the new row's id is fetched before Complete.
                Id = provider.GetLastAutoId();

                trans.Complete();
            }
        }

        /// <summary>Actualiza los datos del expediente (no su número ni su situación).</summary>
        public void UpdateFile()
        {
            // Writes only the descriptive file fields. Number, Year, Status, Subject, DueDate,
            // ApprovalState, Kind, the source fields and Amount stay as they are in the database.
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                UPDATE acc_investigations
                SET AreaName = @area, Description = @description, Circumstance = @circumstance, Units = @units,
                    ComplaintNumber = @complaintNumber, ComplaintDate = @complaintDate, Findings = @findings, Observations = @observations,
                    Measures = @measures, BoardMinute = @boardMinute, BoardDate = @boardDate, RegisteredAccount = @registered, OriginAccount = @origin
                WHERE ID = @id",
                new DbParam("area", AreaName ?? string.Empty),
                new DbParam("description", Description ?? string.Empty),
                new DbParam("circumstance", Circumstance ?? string.Empty),
                new DbParam("units", Units),
                new DbParam("complaintNumber", ComplaintNumber ?? string.Empty),
                new DbParam("complaintDate", ComplaintDate ?? (object)DBNull.Value),
                new DbParam("findings", Findings ?? string.Empty),
                new DbParam("observations", Observations ?? string.Empty),
                new DbParam("measures", Measures ?? string.Empty),
                new DbParam("boardMinute", BoardMinute ?? string.Empty),
                new DbParam("boardDate", BoardDate ?? (object)DBNull.Value),
                new DbParam("registered", RegisteredAccount ?? string.Empty),
                new DbParam("origin", OriginAccount ?? string.Empty),
                new DbParam("id", Id));
        }

        /// <summary>
        /// Writes the state, then copies it to ApprovalState. If ExecuteNonQuery throws, the object
        /// keeps its old value.
        /// </summary>
        public void SetApprovalState(FileApprovalState state)
        {
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(
                "UPDATE acc_investigations SET ApprovalState = @state WHERE ID = @id",
                new DbParam("state", (int)state),
                new DbParam("id", Id));
            ApprovalState = state;
        }

        /// <summary>
        /// Same pattern as SetApprovalState: the column is written first, then DetectionEntryId is
        /// set on the object.
        /// </summary>
        public void SetDetectionEntry(long entryId)
        {
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(
                "UPDATE acc_investigations SET DetectionEntryID = @entryId WHERE ID = @id",
                new DbParam("entryId", entryId),
                new DbParam("id", Id));
            DetectionEntryId = entryId;
        }

        /// <summary>
        /// Writes status code 2, the resolution fields and ResolvedAt from the local clock. A null
        /// partner is stored as NULL and a null note as an empty string. The in-memory Status and
        /// resolution properties are not changed, so reload with GetById to see them.
        /// </summary>
        public void MarkResolved(InvestigationResolution resolution, long? partnerId, string note, long entryId)
        {
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                UPDATE acc_investigations
                SET Status = 2, ResolutionKind = @kind, ResolutionPartnerID = @partnerId,
                    ResolutionNote = @note, ResolutionEntryID = @entryId, ResolvedAt = @resolvedAt
                WHERE ID = @id",
                new DbParam("kind", (int)resolution),
                new DbParam("partnerId", partnerId ?? (object)DBNull.Value),
                new DbParam("note", note ?? string.Empty),
                new DbParam("entryId", entryId),
                new DbParam("resolvedAt", DateTime.Now),
                new DbParam("id", Id));
        }

        /// <summary>
        /// Writes status code 3 and clears DetectionEntryID in the row only. This instance keeps
        /// its previous Status and DetectionEntryId.
        /// </summary>
        public void MarkVoided()
        {
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(
                "UPDATE acc_investigations SET Status = 3, DetectionEntryID = NULL WHERE ID = @id",
                new DbParam("id", Id));
        }

        /// <summary>
        /// Maps each row by ordinal, so the statement must return the SelectColumns list in that
        /// order. Ordinals 8 to 13, 24, 29 and 30 are checked with IsDBNull. The others are
        /// converted directly and need a non-null value, either from COALESCE or from the column
        /// itself.
        /// </summary>
        private static List<InventoryInvestigation> ReadList(string sql, params DbParam[] parameters)
        {
            var list = new List<InventoryInvestigation>();
            // The reader is disposed when the loop ends or when a conversion throws.
            using (IDataReader dr = BusinessDomain.DataAccessProvider.ExecuteReader(sql, parameters))
            {
                while (dr.Read())
                {
                    list.Add(new InventoryInvestigation
                    {
                        Id = Convert.ToInt64(dr.GetValue(0)),
                        Kind = (InvestigationKind)Convert.ToInt32(dr.GetValue(1)),
                        SourceOperType = Convert.ToInt32(dr.GetValue(2)),
                        SourceAcct = Convert.ToInt64(dr.GetValue(3)),
                        LocationId = Convert.ToInt64(dr.GetValue(4)),
                        Date = Convert.ToDateTime(dr.GetValue(5)),
                        Amount = Convert.ToDouble(dr.GetValue(6)),
                        Status = (InvestigationStatus)Convert.ToInt32(dr.GetValue(7)),
                        DetectionEntryId = dr.IsDBNull(8) ? (long?)null : Convert.ToInt64(dr.GetValue(8)),
                        ResolutionKind = dr.IsDBNull(9) ? (InvestigationResolution?)null : (InvestigationResolution)Convert.ToInt32(dr.GetValue(9)),
                        ResolutionPartnerId = dr.IsDBNull(10) ? (long?)null : Convert.ToInt64(dr.GetValue(10)),
                        ResolutionNote = dr.IsDBNull(11) ? string.Empty : Convert.ToString(dr.GetValue(11)),
                        ResolutionEntryId = dr.IsDBNull(12) ? (long?)null : Convert.ToInt64(dr.GetValue(12)),
                        ResolvedAt = dr.IsDBNull(13) ? (DateTime?)null : Convert.ToDateTime(dr.GetValue(13)),
                        CreatedByUserId = Convert.ToInt64(dr.GetValue(14)),
                        CreatedAt = Convert.ToDateTime(dr.GetValue(15)),
                        Number = Convert.ToInt32(dr.GetValue(16)),
                        Year = Convert.ToInt32(dr.GetValue(17)),
                        Subject = (InvestigationSubject)Convert.ToInt32(dr.GetValue(18)),
                        AreaName = Convert.ToString(dr.GetValue(19)),
                        Description = Convert.ToString(dr.GetValue(20)),
                        Circumstance = Convert.ToString(dr.GetValue(21)),
                        Units = Convert.ToDouble(dr.GetValue(22)),
                        ComplaintNumber = Convert.ToString(dr.GetValue(23)),
                        ComplaintDate = dr.IsDBNull(24) ? (DateTime?)null : Convert.ToDateTime(dr.GetValue(24)),
                        Findings = Convert.ToString(dr.GetValue(25)),
                        Observations = Convert.ToString(dr.GetValue(26)),
                        Measures = Convert.ToString(dr.GetValue(27)),
                        BoardMinute = Convert.ToString(dr.GetValue(28)),
                        BoardDate = dr.IsDBNull(29) ? (DateTime?)null : Convert.ToDateTime(dr.GetValue(29)),
                        DueDate = dr.IsDBNull(30) ? (DateTime?)null : Convert.ToDateTime(dr.GetValue(30)),
                        ApprovalState = (FileApprovalState)Convert.ToInt32(dr.GetValue(31)),
                        RegisteredAccount = Convert.ToString(dr.GetValue(32)),
                        OriginAccount = Convert.ToString(dr.GetValue(33)),
                    });
                }
            }
            // Empty when the query returned no rows, never null.
            return list;
        }
    }
}
