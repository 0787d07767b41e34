/*
 * Holds a payment callback's token, timestamp and payment id, mapped to same-named JSON
 * properties.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

internal sealed class PaymentCallback
{
	[JsonProperty(@"Token")]
	public string Token { get; set; }
	[JsonProperty(@"Timestamp")]
	public DateTime Timestamp { get; set; }
	[JsonProperty(@"PaymentId")]
	public long PaymentId { get; set; }
}
