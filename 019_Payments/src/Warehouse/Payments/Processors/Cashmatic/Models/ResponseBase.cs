/*
 * The common envelope for JSON replies: a numeric code and a message, which derived responses
 * extend with their own "data" payload. A reply without "code" deserializes with Code as 0.
 */
using Newtonsoft.Json;

namespace Warehouse.Payments.Processors.Cashmatic.Models
{
    public class ResponseBase
    {
        private int _code;
        private string _message;

        public ResponseBase()
        {
        }

        [JsonProperty("code")]
        public int Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }

        [JsonProperty("message")]
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }
    }
}
