using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
    /// <summary>
    /// Holds one tax rate's code, percentage, taxable total and tax amount, as serialized JSON.
    /// </summary>
    public class VatRateTotal
    {
        [JsonProperty("rate")]
        public decimal Rate { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get; set; }

        [JsonProperty("taxAmount")]
        public decimal TaxAmount { get; set; }
    }
}
