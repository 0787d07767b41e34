/*
 * Keeps the board members and evidence files of a shrinkage investigation in two database tables,
 * with each row tied to an investigation id. Members are read chair first and written back as a
 * whole: Replace deletes the board and inserts the named members inside one transaction. Documents
 * are checked for size, hashed with SHA-256 and inserted with a version counted from earlier
 * uploads of the same file name. Listings leave the bytes out, and GetContent fetches them on
 * demand. Voiding changes only the status, so the row and its bytes stay.
 */
using Warehouse.Data;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;

namespace Warehouse.Business.Accounting
{
    /// <summary>A staff member formally signing a shrinkage investigation.</summary>
    public class InvestigationMember
    {
        public long Id { get; set; }
        public long InvestigationId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Position { get; set; } = string.Empty;
        /// <summary>
        /// Stored as 1 or 0. Any non-zero value reads back as chair.
        /// </summary>
        public bool IsChair { get; set; }

        /// <summary>
        /// Chair rows come first, then members in id order. Null names and positions become empty
        /// strings.
        /// </summary>
        public static List<InvestigationMember> GetFor(long investigationId)
        {
            var result = new List<InvestigationMember>();
            using (var reader = BusinessDomain.DataAccessProvider.ExecuteReader(
                "SELECT ID, InvestigationID, Name, Position, IsChair FROM acc_investigation_members "
                + "WHERE InvestigationID = @id ORDER BY IsChair DESC, ID",
                new DbParam("id", investigationId)))
            {
                while (reader.Read())
                    result.Add(new InvestigationMember
                    {
                        Id = Convert.ToInt64(reader[0]),
                        InvestigationId = Convert.ToInt64(reader[1]),
                        Name = reader[2] as string ?? string.Empty,
                        Position = reader[3] as string ?? string.Empty,
                        IsChair = Convert.ToInt32(reader[4]) != 0
                    });
            }
            return result;
        }

        /// <summary>Replaces the whole board.</summary>
        public static void Replace(long investigationId, IEnumerable<InvestigationMember> members)
        {
            // The board is deleted before the inserts, so the stored set equals the given one.
            // Complete is reached only after every insert has run.
            DataProvider provider = BusinessDomain.DataAccessProvider;
            using (var tx = new DbTransaction(provider))
            {
                provider.ExecuteNonQuery(
                    "DELETE FROM acc_investigation_members WHERE InvestigationID = @id",
                    new DbParam("id", investigationId));
                // Members with an empty or whitespace name are dropped. Names and positions are
                // trimmed, and a null position is written as an empty string.
                foreach (var member in members.Where(m => !string.IsNullOrWhiteSpace(m.Name)))
                {
                    provider.ExecuteNonQuery(
                        "INSERT INTO acc_investigation_members (InvestigationID, Name, Position, IsChair) "
                        + "VALUES (@id, @name, @position, @chair)",
                        new DbParam("id", investigationId),
                        new DbParam("name", member.Name.Trim()),
                        new DbParam("position", (member.Position ?? string.Empty).Trim()),
                        new DbParam("chair", member.IsChair ? 1 : 0));
                }
                tx.Complete();
            }
        }
    }

    /// <summary>
    /// Stored evidence of a shrinkage investigation — the files that back the printed minute, kept in
    /// the database: count sheets, adjustment or cash-count printouts, the origin voucher and the
    /// proposed cancellation voucher, the measures certification, a board minute, the police complaint,
    /// a material liability record or a third party certification. Documents are voided, never deleted.
    /// </summary>
    public class InvestigationDocument
    {
        /// <summary>10 MB per file.</summary>
        public const int MaxBytes = 10 * 1024 * 1024;

        public long Id { get; set; }
        public long InvestigationId { get; set; }
        public InvestigationDocumentKind Kind { get; set; }
        public string FileName { get; set; } = string.Empty;
        public string ContentType { get; set; } = string.Empty;
        public long Size { get; set; }
        /// <summary>
        /// Uppercase hexadecimal SHA-256 of the content with the dashes removed, which gives 64
        /// characters for the 32-byte digest.
        /// </summary>
        public string Hash { get; set; } = string.Empty;
        /// <summary>
        /// Save sets this to the number of earlier rows with the same investigation and file name,
        /// voided ones included, plus one. A third upload under the same name gets 3.
        /// </summary>
        public int Version { get; set; } = 1;
        public DateTime? DocumentDate { get; set; }
        /// <summary>
        /// Save inserts 1, and MarkVoided writes 2.
        /// </summary>
        public int Status { get; set; } = 1;
        public string Note { get; set; }
        public long UploadedByUserId { get; set; }
        public DateTime UploadedAt { get; set; }

        /// <summary>
        /// The column order must match the positional indexes in Read. The Data column is left out,
        /// so lists do not load file bytes.
        /// </summary>
        private const string Columns =
            "ID, InvestigationID, Kind, FileName, ContentType, Size, Hash, Version, "
            + "DocumentDate, Status, Note, UploadedByUserID, UploadedAt";

        /// <summary>
        /// Ordered by kind, then upload time, then id, so re-uploads within a kind appear in upload
        /// order.
        /// </summary>
        public static List<InvestigationDocument> GetFor(long investigationId)
        {
            return Read("SELECT " + Columns + " FROM acc_investigation_documents "
                + "WHERE InvestigationID = @id ORDER BY Kind, UploadedAt, ID",
                new DbParam("id", investigationId));
        }

        /// <summary>
        /// Returns null when no row has the id.
        /// </summary>
        public static InvestigationDocument GetById(long id)
        {
            return Read("SELECT " + Columns + " FROM acc_investigation_documents WHERE ID = @id",
                new DbParam("id", id)).FirstOrDefault();
        }

        /// <summary>
        /// Maps columns by position. DocumentDate and Note may be database null, and the other text
        /// columns turn null into empty strings.
        /// </summary>
        private static List<InvestigationDocument> Read(string sql, params DbParam[] parameters)
        {
            var result = new List<InvestigationDocument>();
            using (var reader = BusinessDomain.DataAccessProvider.ExecuteReader(sql, parameters))
            {
                while (reader.Read())
                    result.Add(new InvestigationDocument
                    {
                        Id = Convert.ToInt64(reader[0]),
                        InvestigationId = Convert.ToInt64(reader[1]),
                        Kind = (InvestigationDocumentKind)Convert.ToInt32(reader[2]),
                        FileName = reader[3] as string ?? string.Empty,
                        ContentType = reader[4] as string ?? string.Empty,
                        Size = Convert.ToInt64(reader[5]),
                        Hash = reader[6] as string ?? string.Empty,
                        Version = Convert.ToInt32(reader[7]),
                        DocumentDate = reader.IsDBNull(8) ? (DateTime?)null : Convert.ToDateTime(reader[8]),
                        Status = Convert.ToInt32(reader[9]),
                        Note = reader.IsDBNull(10) ? null : reader[10] as string,
                        UploadedByUserId = Convert.ToInt64(reader[11]),
                        UploadedAt = Convert.ToDateTime(reader[12])
                    });
            }
            return result;
        }

        /// <summary>Stores one document; returns it with its assigned version and id.</summary>
        public static InvestigationDocument Save(long investigationId, InvestigationDocumentKind kind,
            string fileName, string contentType, byte[] content, DateTime? documentDate, string note, long userId)
        {
            // Null or empty content is rejected before any hashing or database work. The limit is
            // 10 × 1024 × 1024 = 10,485,760 bytes, and content of exactly that size is accepted.
            if (content == null || content.Length == 0)
                throw new InvalidOperationException(Translator.GetString("The document is empty."));
            if (content.Length > MaxBytes)
                throw new InvalidOperationException(Translator.GetString("The document exceeds the maximum size (10 MB)."));

            string hash;
            // BitConverter produces dash-separated byte pairs such as "A1-0F". Removing the dashes
            // leaves one continuous hex string.
            using (SHA256 sha = SHA256.Create())
                hash = BitConverter.ToString(sha.ComputeHash(content)).Replace("-", string.Empty);

            DataProvider provider = BusinessDomain.DataAccessProvider;
            // A null content type falls back to application/octet-stream. UploadedAt is local
            // time, and the same value is both inserted and returned.
            var document = new InvestigationDocument
            {
                InvestigationId = investigationId,
                Kind = kind,
                FileName = fileName,
                ContentType = contentType ?? "application/octet-stream",
                Size = content.Length,
                Hash = hash,
                DocumentDate = documentDate,
                Note = note,
                UploadedByUserId = userId,
                UploadedAt = DateTime.Now
            };
            // Counting the existing versions, inserting the row and reading the new id all happen
            // in one transaction. The id is read right after the insert, before Complete.
            using (var tx = new DbTransaction(provider))
            {
                document.Version = (int)provider.ExecuteScalar<long>(
                    "SELECT COUNT(*) + 1 FROM acc_investigation_documents "
                    + "WHERE InvestigationID = @id AND FileName = @fileName",
                    new DbParam("id", investigationId), new DbParam("fileName", fileName));
                // Null dates and notes are sent as DBNull, and Status is always inserted as 1.
                provider.ExecuteNonQuery(
                    "INSERT INTO acc_investigation_documents (InvestigationID, Kind, FileName, ContentType, "
                    + "Size, Data, Hash, Version, DocumentDate, Status, Note, UploadedByUserID, UploadedAt) "
                    + "VALUES (@id, @kind, @fileName, @contentType, @size, @data, @hash, @version, "
                    + "@documentDate, 1, @note, @uploadedBy, @uploadedAt)",
                    new DbParam("id", investigationId), new DbParam("kind", (int)kind),
                    new DbParam("fileName", fileName), new DbParam("contentType", document.ContentType),
                    new DbParam("size", content.Length), new DbParam("data", content),
                    new DbParam("hash", hash), new DbParam("version", document.Version),
                    new DbParam("documentDate", documentDate == null ? (object)DBNull.Value : documentDate.Value),
                    new DbParam("note", note == null ? (object)DBNull.Value : note),
                    new DbParam("uploadedBy", userId), new DbParam("uploadedAt", document.UploadedAt));
                document.Id = provider.GetLastAutoId();
                tx.Complete();
            }
            return document;
        }

        /// <summary>The stored bytes.</summary>
        public byte[] GetContent()
        {
            // Reads the bytes on demand. The as cast yields null when the query returns no byte
            // array, for instance when no row has this Id.
            return BusinessDomain.DataAccessProvider.ExecuteScalar(
                "SELECT Data FROM acc_investigation_documents WHERE ID = @id",
                new DbParam("id", Id)) as byte[];
        }

        /// <summary>Marks the document cancelled, without deleting it.</summary>
        public void MarkVoided()
        {
            // Only the status changes, so the file and its hash stay retrievable. The in-memory
            // Status is updated after the database write.
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(
                "UPDATE acc_investigation_documents SET Status = 2 WHERE ID = @id",
                new DbParam("id", Id));
            Status = 2;
        }

        /// <summary>
        /// Gives the translated label for a document kind. Any kind not listed falls back to "Other
        /// document".
        /// </summary>
        public static string KindName(InvestigationDocumentKind kind)
        {
            switch (kind)
            {
                case InvestigationDocumentKind.CountEvidence: return Translator.GetString("Count sheet, adjustment or cash count");
                case InvestigationDocumentKind.OriginVoucher: return Translator.GetString("Origin voucher and proposed cancellation voucher");
                case InvestigationDocumentKind.MeasuresCertification: return Translator.GetString("Certification of measures taken");
                case InvestigationDocumentKind.BoardMinute: return Translator.GetString("Board of directors minute");
                case InvestigationDocumentKind.Complaint: return Translator.GetString("Police complaint accepted");
                case InvestigationDocumentKind.LiabilityRecord: return Translator.GetString("Material liability record");
                case InvestigationDocumentKind.ThirdPartyCertification: return Translator.GetString("Supplier or state body certification");
                case InvestigationDocumentKind.InvestigationReport: return Translator.GetString("Investigation report");
                default: return Translator.GetString("Other document");
            }
        }
    }
}
