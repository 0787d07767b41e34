/*
 * The login reply: the shared code and message from ResponseBase, plus a LoginData payload read
 * from "data".
 */
using Newtonsoft.Json;

namespace Warehouse.Payments.Processors.Cashmatic.Models
{
    public class LoginResponse : ResponseBase
    {
        private LoginData _data;

        public LoginResponse()
        {
        }

        [JsonProperty("data")]
        public LoginData Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }
    }
}
