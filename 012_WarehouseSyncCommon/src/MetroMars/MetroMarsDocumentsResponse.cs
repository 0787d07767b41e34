using System.Collections.Generic;
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.MetroMars
{
    /// <summary>
    /// Odpověď z Metro Mars Documents API
    /// </summary>
    public class MetroMarsDocumentsResponse
    {
        /// <summary>
        /// Počet vrácených dokumentů
        /// </summary>
        [JsonProperty("count")]
        public int Count { get; set; }

        /// <summary>
        /// Seznam dokumentů
        /// </summary>
        [JsonProperty("documents")]
        public List<MetroMarsDocument> Documents { get; set; }
    }

    /// <summary>
    /// Dokument z Metro Mars Documents API
    /// </summary>
    public class MetroMarsDocument
    {
        /// <summary>
        /// Jedinečný identifikátor dokumentu (UUID)
        /// </summary>
        [JsonProperty("documentId")]
        public string DocumentId { get; set; }

        /// <summary>
        /// Číslo dokumentu
        /// </summary>
        [JsonProperty("documentNumber")]
        public string DocumentNumber { get; set; }

        /// <summary>
        /// Datum dokumentu (ISO 8601)
        /// </summary>
        [JsonProperty("documentDate")]
        public string DocumentDate { get; set; }

        /// <summary>
        /// Číslo iPosu nebo jiného dokumentu
        /// </summary>
        [JsonProperty("relatedDocumentNumber")]
        public string RelatedDocumentNumber { get; set; }

        /// <summary>
        /// Popis originátora dokumentu
        /// </summary>
        [JsonProperty("issuer")]
        public string Issuer { get; set; }

        /// <summary>
        /// Popis příjemce dokumentu
        /// </summary>
        [JsonProperty("recipient")]
        public string Recipient { get; set; }

        /// <summary>
        /// Popis identifikace místa
        /// </summary>
        [JsonProperty("location")]
        public string Location { get; set; }

        /// <summary>
        /// Kód účetního dokladu
        /// </summary>
        [JsonProperty("invoiceTypeCode")]
        public string InvoiceTypeCode { get; set; }

        /// <summary>
        /// Popis účetního dokladu nebo ekvivalentního skladového dokladu
        /// </summary>
        [JsonProperty("simplifiedClassificationDesc")]
        public string SimplifiedClassificationDesc { get; set; }
    }
}
