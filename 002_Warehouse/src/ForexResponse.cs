/*
 * Carries a forex service reply for Newtonsoft.Json, with each property bound to the JSON field of
 * the same name.
 */
using System;
using Newtonsoft.Json;

internal sealed class ForexResponse
{
    [JsonProperty("Token")]
    public string Token { get; set; }

    [JsonProperty("Timestamp")]
    public DateTime Timestamp { get; set; }

    [JsonProperty("Result")]
    public ResponseStatus Result { get; set; }

    [JsonProperty("TransactionNumber")]
    public string TransactionNumber { get; set; }

    [JsonProperty("Quantity")]
    public double Quantity { get; set; }

    [JsonProperty("ErrorMessage")]
    public string ErrorMessage { get; set; }
}
