using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using Warehouse.Data;

namespace Warehouse.Business.Contracts
{
    /// <summary>
    /// A document attached to a contract. Each document carries the kind of document
    /// and the version, so the same file saved again is kept as its next version.
    ///
    /// The content is kept in the database, in <c>ct_documents</c>.
    /// </summary>
    public class ContractDocument
    {
        /// <summary>10 MB — a signed contract, not a scan archive.</summary>
        public const int MaxBytes = 10 * 1024 * 1024;

        public long Id { get; set; }
        public long ContractId { get; set; }
        public ContractDocumentKind Kind { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
        /// <summary>Which version of this file the document is — it goes up on every save
        /// under the same file name.</summary>
        public int Version { get; set; } = 1;
        public DateTime? DocumentDate { get; set; }
        public int Status { get; set; } = 1;
        public string Note { get; set; }
        public long UploadedByUserId { get; set; }
        public DateTime UploadedAt { get; set; }

        private const string Columns =
            @"ID, ContractID, Kind, FileName, ContentType, Size, Hash, Version,
                       DocumentDate, Status, Note, UploadedByUserID, UploadedAt";

        public static List<ContractDocument> GetForContract(long contractId)
        {
            return Read($@"SELECT {Columns} FROM ct_documents WHERE ContractID = @contractId
                         ORDER BY UploadedAt DESC, ID DESC",
                new DbParam("contractId", contractId));
        }

        public static ContractDocument GetById(long id)
        {
            return Read($"SELECT {Columns} FROM ct_documents WHERE ID = @id",
                new DbParam("id", id)).FirstOrDefault();
        }

        private static List<ContractDocument> Read(string sql, params DbParam[] parameters)
        {
            List<ContractDocument> result = new List<ContractDocument>();
            using (IDataReader dr = BusinessDomain.DataAccessProvider.ExecuteReader(sql, parameters))
            {
                while (dr.Read())
                {
                    result.Add(new ContractDocument
                    {
                        Id = Convert.ToInt64(dr.GetValue(0)),
                        ContractId = Convert.ToInt64(dr.GetValue(1)),
                        Kind = (ContractDocumentKind)Convert.ToInt32(dr.GetValue(2)),
                        FileName = Convert.ToString(dr.GetValue(3)),
                        ContentType = Convert.ToString(dr.GetValue(4)),
                        Size = Convert.ToInt64(dr.GetValue(5)),
                        Hash = Convert.ToString(dr.GetValue(6)),
                        Version = Convert.ToInt32(dr.GetValue(7)),
                        DocumentDate = dr.IsDBNull(8) ? (DateTime?)null : Convert.ToDateTime(dr.GetValue(8)),
                        Status = Convert.ToInt32(dr.GetValue(9)),
                        Note = dr.IsDBNull(10) ? null : Convert.ToString(dr.GetValue(10)),
                        UploadedByUserId = Convert.ToInt64(dr.GetValue(11)),
                        UploadedAt = Convert.ToDateTime(dr.GetValue(12))
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Attaches a document. The version is derived from the documents with the same
        /// file name that are already there.
        /// </summary>
        public static ContractDocument Save(long contractId, ContractDocumentKind kind,
            string fileName, string contentType, byte[] content,
            DateTime? documentDate, string note, long userId)
        {
            // A null or empty file is refused before anything is hashed or counted.
            if (content == null || content.Length == 0)
            {
                throw new InvalidOperationException(Translator.GetString("The document is empty."));
            }

            if (content.Length > MaxBytes)
            {
                throw new InvalidOperationException(Translator.GetString("The document exceeds the maximum size (10 MB)."));
            }

            string hash;
            using (SHA256 sha = SHA256.Create())
            {
                // The SHA-256 of the content is kept as upper-case hex, so two copies of the same
                // bytes get the same hash.
                hash = CryptoCompat.HexUpper(sha.ComputeHash(content));
            }

            // The version goes by the name: the same name again is the next version and
            // not a second copy of the same one.
            long version = BusinessDomain.DataAccessProvider.ExecuteScalar<long>(@"
                SELECT COUNT(*) + 1 FROM ct_documents
                WHERE ContractID = @contractId AND FileName = @fileName",
                new DbParam("contractId", contractId), new DbParam("fileName", fileName));

            // This object mirrors the inserted row so the caller can use it without reading the
            // row back. The status is 1, as in the insert.
            ContractDocument document = new ContractDocument
            {
                ContractId = contractId,
                Kind = kind,
                FileName = fileName,
                ContentType = contentType ?? "application/octet-stream",
                Size = content.Length,
                Hash = hash,
                Version = (int)version,
                DocumentDate = documentDate,
                Note = note,
                UploadedByUserId = userId,
                UploadedAt = DateTime.Now
            };

            BusinessDomain.DataAccessProvider.ExecuteNonQuery(
                @"
                INSERT INTO ct_documents
                    (ContractID, Kind, FileName, ContentType, Size, Data, Hash, Version,
                     DocumentDate, Status, Note, UploadedByUserID, UploadedAt)
                VALUES (@contractId, @kind, @fileName, @contentType, @size, @data, @hash, @version,
                        @documentDate, 1, @note, @uploadedBy, @uploadedAt)",
                new DbParam("contractId", contractId),
                new DbParam("kind", (int)kind),
                new DbParam("fileName", fileName),
                new DbParam("contentType", document.ContentType),
                new DbParam("size", content.Length),
                new DbParam("data", content),
                new DbParam("hash", hash),
                new DbParam("version", version),
                new DbParam("documentDate", documentDate ?? (object)DBNull.Value),
                new DbParam("note", note ?? (object)DBNull.Value),
                new DbParam("uploadedBy", userId),
                new DbParam("uploadedAt", document.UploadedAt));

            // The new ID is the one this connection's insert was given, whatever others insert
            // meanwhile.
            document.Id = BusinessDomain.DataAccessProvider.GetLastAutoId();
            return document;
        }

        /// <summary>
        /// Opens the content when it is requested — the list above does not read it.
        /// </summary>
        public byte[] GetContent()
        {
            // The content is read only here, because the listing queries leave the Data column
            // out. This gives null when no row or no bytes come back.
            return BusinessDomain.DataAccessProvider.ExecuteScalar(
                "SELECT Data FROM ct_documents WHERE ID = @id", new DbParam("id", Id)) as byte[];
        }

        /// <summary>
        /// The document is not deleted — it stays, marked as voided in its
        /// <see cref="Status"/>.
        /// </summary>
        public void MarkVoided()
        {
            // Status 2 marks a voided document. The row and its content stay, and it still counts
            // toward later version numbers.
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(
                "UPDATE ct_documents SET Status = 2 WHERE ID = @id", new DbParam("id", Id));
            Status = 2;
        }
    }
}
