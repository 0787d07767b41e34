using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
    /// <summary>
    /// Data transfer objects for the NewPostReceiptResponse component
    /// </summary>
    public class NewPostReceiptResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewPostReceiptResponse" /> class.
        /// </summary>
        public NewPostReceiptResponse() { }

        /// <summary>
        /// Status is numeric; a non-numeric value fails deserialization instead of being kept as
        /// text.
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Data is null when the response has no "data" field, so check it before reading it.
        /// </summary>
        [JsonProperty("data")]
        public NewPostReceiptData Data { get; set; }
    }
}
