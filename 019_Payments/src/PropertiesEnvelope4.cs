/*
 * Event envelope whose "properties" JSON member deserializes into a TransactionResponse2.
 */
using Newtonsoft.Json;

sealed class PropertiesEnvelope4 : EventEnvelope
{
	[JsonProperty("properties")]
	public TransactionResponse2 Properties { get; set; }
}
