/*
 * Event envelope adding one string property serialized under JSON key "properties".
 */
using Newtonsoft.Json;

internal sealed class PaymentPropertiesDto : EventEnvelope
{
	[JsonProperty("properties")]
	public string Properties { get; set; }
}
