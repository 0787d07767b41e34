using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
    /// <summary>
    /// Data transfer objects for the ErrorResponse component
    /// </summary>
    public class ErrorResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorResponse" /> class.
        /// </summary>
        public ErrorResponse() { }

        /// <summary>
        /// Status is a string here, while the receipt responses declare it as an int.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
