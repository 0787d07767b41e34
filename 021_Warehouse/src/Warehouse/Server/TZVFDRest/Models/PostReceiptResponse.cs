using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
    /// <summary>
    /// Data transfer objects for the PostReceiptResponse component
    /// </summary>
    public class PostReceiptResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PostReceiptResponse" /> class.
        /// </summary>
        public PostReceiptResponse() { }

        /// <summary>
        /// Numeric, unlike ErrorResponse.Status, which is a string.
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Null when the response has no "data" field.
        /// </summary>
        [JsonProperty("data")]
        public PostReceiptData Data { get; set; }
    }
}
