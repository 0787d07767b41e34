/*
 * Two Newtonsoft.Json shapes. PaymentRecord holds a payment's token, time, type, amount, sign,
 * mode and currency under fixed names. PropertyContainer adds an OptionPrompt under "properties"
 * to EventEnvelope.
 */
using Newtonsoft.Json;

internal sealed class PaymentRecord
{
    [JsonProperty("Token")]
    public string Token { get; set; }

    [JsonProperty("Timestamp")]
    public System.DateTime Timestamp { get; set; }

    [JsonProperty("TypeId")]
    public long TypeId { get; set; }

    [JsonProperty("Quantity")]
    public double Quantity { get; set; }

    [JsonProperty("Sign")]
    public int Sign { get; set; }

    [JsonProperty("Mode")]
    public Warehouse.Business.Entities.PaymentMode Mode { get; set; }

    [JsonProperty("CurrencyId")]
    public long CurrencyId { get; set; }
}

internal sealed class PropertyContainer : EventEnvelope
{
    [JsonProperty("properties")]
    public OptionPrompt Properties { get; set; }
}
