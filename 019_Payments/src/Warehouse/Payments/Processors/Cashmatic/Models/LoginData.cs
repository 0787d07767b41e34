/*
 * Holds the token from a login reply. Json.NET fills it from "token" and leaves it null when that
 * key is absent.
 */
using Newtonsoft.Json;

namespace Warehouse.Payments.Processors.Cashmatic.Models
{
    public class LoginData
    {
        private string _token;

        public LoginData()
        {
        }

        [JsonProperty("token")]
        public string Token
        {
            get
            {
                return _token;
            }
            set
            {
                _token = value;
            }
        }
    }
}
