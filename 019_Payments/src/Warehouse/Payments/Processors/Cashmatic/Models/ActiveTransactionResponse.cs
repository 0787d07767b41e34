/*
 * Adds the active-transaction payload under "data" to the code and message inherited from
 * ResponseBase. Data stays null when that key is absent.
 */
using Newtonsoft.Json;

namespace Warehouse.Payments.Processors.Cashmatic.Models
{
    public class ActiveTransactionResponse : ResponseBase
    {
        private ActiveTransactionData _data;

        public ActiveTransactionResponse()
        {
        }

        [JsonProperty("data")]
        public ActiveTransactionData Data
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
