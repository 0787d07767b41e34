/*
 * An event envelope whose JSON "properties" member deserializes into a ReceiptPrintResult.
 */
using Newtonsoft.Json;

sealed class PropertiesContainer : EventEnvelope
{
  [JsonProperty("properties")]
  public ReceiptPrintResult Properties { get; set; }
}
