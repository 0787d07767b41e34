/*
 * Holds one payment entry for JSON. Each property maps to a key of the same name: token,
 * timestamp, type id, quantity, sign, payment mode and currency id.
 */
using System;
using Newtonsoft.Json;
using Warehouse.Business.Entities;

internal sealed class PaymentRecord
{
    [JsonProperty("Token")]
    public string Token { get; set; }

    [JsonProperty("Timestamp")]
    public DateTime Timestamp { get; set; }

    [JsonProperty("TypeId")]
    public long TypeId { get; set; }

    [JsonProperty("Quantity")]
    public double Quantity { get; set; }

    [JsonProperty("Sign")]
    public int Sign { get; set; }

    [JsonProperty("Mode")]
    public PaymentMode Mode { get; set; }

    [JsonProperty("CurrencyId")]
    public long CurrencyId { get; set; }
}
