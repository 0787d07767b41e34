/*
 * Stores files attached to an employee record in hr_documents, with the bytes in a Data column
 * beside metadata such as kind, size, SHA-256 hash, version and status. Save checks the bytes,
 * hashes them, derives a version from earlier rows with the same file name, inserts the row and
 * then reads back an ID. The list read and the single-row read leave out the Data column, and
 * GetContent fetches the bytes for one row by Id. Voiding only changes the status code, so the row
 * and its bytes stay in the table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Warehouse.Data;

namespace Warehouse.Business.Hr
{
    // Document atașat la fișa angajatului. Fișierul în sine (BLOB) + metadata (tipul documentului, versiunea,
    // hash, dată, status, utilizatorul și data încărcării).
    public class EmployeeDocument
    {
        /// <summary>
        /// 10485760 = 10 × 1024 × 1024 bytes, the "10 MB" named in the error Save raises. A file of
        /// exactly this size is accepted.
        /// </summary>
        public const int MaxBytes = 10485760;

        public long Id { get; set; }
        public long EmployeeId { get; set; }
        public EmployeeDocumentKind Kind { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
        /// <summary>
        /// Save overwrites this default with the computed version.
        /// </summary>
        public int Version { get; set; } = 1;
        public DateTime? DocumentDate { get; set; }
        // 1 = Active, 2 = Voided — anularea e doar un flag, fișierul nu se șterge.
        public int Status { get; set; } = 1;
        public string Note { get; set; }
        public long UploadedByUserId { get; set; }
        public DateTime UploadedAt { get; set; }

        // Lista fără conținut (BLOB-uri mari), doar metadata — conținutul se încarcă la cerere, separat.
        public static List<EmployeeDocument> GetForEmployee(long employeeId)
        {
            List<EmployeeDocument> documents = new List<EmployeeDocument>();
            // Data is left out of the column list, so each object holds metadata only. Newest
            // uploads come first, and ID DESC orders uploads that share a timestamp. Voided rows
            // (Status 2) are included.
            using (System.Data.IDataReader reader = BusinessDomain.DataAccessProvider.ExecuteReader(@"
                SELECT ID, EmployeeID, Kind, FileName, ContentType, Size, Hash, Version,
                       DocumentDate, Status, Note, UploadedByUserID, UploadedAt
                FROM hr_documents WHERE EmployeeID = @employeeId
                ORDER BY UploadedAt DESC, ID DESC",
                new DbParam("employeeId", employeeId)))
            {
                while (reader.Read())
                {
                    documents.Add(new EmployeeDocument
                    {
                        Id = Convert.ToInt64(reader.GetValue(0)),
                        EmployeeId = Convert.ToInt64(reader.GetValue(1)),
                        Kind = (EmployeeDocumentKind)Convert.ToInt32(reader.GetValue(2)),
                        FileName = Convert.ToString(reader.GetValue(3)),
                        ContentType = Convert.ToString(reader.GetValue(4)),
                        Size = Convert.ToInt64(reader.GetValue(5)),
                        Hash = Convert.ToString(reader.GetValue(6)),
                        Version = Convert.ToInt32(reader.GetValue(7)),
                        DocumentDate = reader.IsDBNull(8) ? (DateTime?)null : Convert.ToDateTime(reader.GetValue(8)),
                        Status = Convert.ToInt32(reader.GetValue(9)),
                        Note = reader.IsDBNull(10) ? null : Convert.ToString(reader.GetValue(10)),
                        UploadedByUserId = Convert.ToInt64(reader.GetValue(11)),
                        UploadedAt = Convert.ToDateTime(reader.GetValue(12)),
                    });
                }
            }
            return documents;
        }

        /// <summary>
        /// GetForEmployeeInternal filters hr_documents by document ID. GetById returns its first
        /// row, or null when no row matches.
        /// </summary>
        public static EmployeeDocument GetById(long id) => GetForEmployeeInternal(id).FirstOrDefault();

        /// <summary>
        /// Uses the same column list and mapping as GetForEmployee, also without Data, but selects
        /// by ID and applies no ordering.
        /// </summary>
        private static List<EmployeeDocument> GetForEmployeeInternal(long id)
        {
            List<EmployeeDocument> documents = new List<EmployeeDocument>();
            using (System.Data.IDataReader reader = BusinessDomain.DataAccessProvider.ExecuteReader(@"
                SELECT ID, EmployeeID, Kind, FileName, ContentType, Size, Hash, Version,
                       DocumentDate, Status, Note, UploadedByUserID, UploadedAt
                FROM hr_documents WHERE ID = @id",
                new DbParam("id", id)))
            {
                while (reader.Read())
                {
                    documents.Add(new EmployeeDocument
                    {
                        Id = Convert.ToInt64(reader.GetValue(0)),
                        EmployeeId = Convert.ToInt64(reader.GetValue(1)),
                        Kind = (EmployeeDocumentKind)Convert.ToInt32(reader.GetValue(2)),
                        FileName = Convert.ToString(reader.GetValue(3)),
                        ContentType = Convert.ToString(reader.GetValue(4)),
                        Size = Convert.ToInt64(reader.GetValue(5)),
                        Hash = Convert.ToString(reader.GetValue(6)),
                        Version = Convert.ToInt32(reader.GetValue(7)),
                        DocumentDate = reader.IsDBNull(8) ? (DateTime?)null : Convert.ToDateTime(reader.GetValue(8)),
                        Status = Convert.ToInt32(reader.GetValue(9)),
                        Note = reader.IsDBNull(10) ? null : Convert.ToString(reader.GetValue(10)),
                        UploadedByUserId = Convert.ToInt64(reader.GetValue(11)),
                        UploadedAt = Convert.ToDateTime(reader.GetValue(12)),
                    });
                }
            }
            return documents;
        }

        // Salvează (creează) un document din octeții citiți dintr-un fișier. Versiunea se calculează automat: câte
        // documente cu același nume există deja pentru acest angajat, plus 1 (un fișier similar adăugat a doua oară = v2).
        public static EmployeeDocument Save(long employeeId, EmployeeDocumentKind kind, string fileName,
                                             string contentType, byte[] content, DateTime? documentDate, string note, long userId)
        {
            // Null and zero-length arrays are rejected before anything is hashed or written.
            if (content == null || content.Length == 0)
                throw new InvalidOperationException(Translator.GetString("The document is empty."));
            // Compared against MaxBytes, so 10485760 bytes pass and 10485761 throw.
            if (content.Length > MaxBytes)
                throw new InvalidOperationException(Translator.GetString("The document exceeds the maximum size (10 MB)."));

            string hash;
            // SHA-256 is taken over the whole content and turned into text by
            // CryptoCompat.HexUpper. The result is stored in the row next to Size.
            using (SHA256 sha = SHA256.Create())
                hash = CryptoCompat.HexUpper(sha.ComputeHash(content));

            // Counts every earlier row for this employee with the same file name and adds one.
            // Voided rows are included, since Status is not filtered. With two existing
            // "contract.pdf" rows, the new one becomes version 3. Matching is by name only, and
            // the hash plays no part in it.
            long version = BusinessDomain.DataAccessProvider.ExecuteScalar<long>(@"
                SELECT COUNT(*) + 1 FROM hr_documents
                WHERE EmployeeID = @employeeId AND FileName = @fileName",
                new DbParam("employeeId", employeeId),
                new DbParam("fileName", fileName));

            // The returned object mirrors the inserted row with two differences. ContentType keeps
            // the caller's value, which may be null while the row stores
            // "application/octet-stream". Id is filled in only after the insert.
            EmployeeDocument document = new EmployeeDocument
            {
                EmployeeId = employeeId,
                Kind = kind,
                FileName = fileName,
                ContentType = contentType,
                Size = content.Length,
                Hash = hash,
                Version = (int)version,
                DocumentDate = documentDate,
                Note = note,
                UploadedByUserId = userId,
                UploadedAt = DateTime.Now,
            };

            // Status is written as the literal 1 (Active). UploadedAt reuses the value already set
            // on the object, so the object and the row agree. A null document date or note becomes
            // database NULL.
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(@"
                INSERT INTO hr_documents
                    (EmployeeID, Kind, FileName, ContentType, Size, Data, Hash, Version,
                     DocumentDate, Status, Note, UploadedByUserID, UploadedAt)
                VALUES (@employeeId, @kind, @fileName, @contentType, @size, @data, @hash, @version,
                        @documentDate, 1, @note, @uploadedBy, @uploadedAt)",
                new DbParam("employeeId", employeeId),
                new DbParam("kind", (int)kind),
                new DbParam("fileName", fileName),
                new DbParam("contentType", contentType ?? "application/octet-stream"),
                new DbParam("size", content.Length),
                new DbParam("data", content),
                new DbParam("hash", hash),
                new DbParam("version", version),
                new DbParam("documentDate", documentDate ?? (object)DBNull.Value),
                new DbParam("note", note ?? (object)DBNull.Value),
                new DbParam("uploadedBy", userId),
                new DbParam("uploadedAt", document.UploadedAt));

            // ID-ul tocmai inserat: cel mai mare ID al documentelor acestui angajat.
            document.Id = BusinessDomain.DataAccessProvider.ExecuteScalar<long>(
                "SELECT MAX(ID) FROM hr_documents WHERE EmployeeID = @employeeId",
                new DbParam("employeeId", employeeId));

            // The caller gets the object with Id taken from the MAX(ID) query above and Status
            // left at its default of 1.
            return document;
        }

        // Conținutul în sine (BLOB-ul) — încărcat separat de GetForEmployee, doar la cerere.
        public byte[] GetContent()
        {
            // Reads only the Data column for this object's Id, so Id must already be set, for
            // example by GetForEmployee, GetById or Save.
            object content = BusinessDomain.DataAccessProvider.ExecuteScalar(
                "SELECT Data FROM hr_documents WHERE ID = @id", new DbParam("id", Id));
            // The as cast turns any result that is not a byte array, such as DBNull, into null
            // instead of throwing.
            return content as byte[];
        }

        // Anulare (fără ștergere fizică) — Status → Voided.
        public void MarkVoided() =>
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(
                "UPDATE hr_documents SET Status = 2 WHERE ID = @id", new DbParam("id", Id));
    }
}
