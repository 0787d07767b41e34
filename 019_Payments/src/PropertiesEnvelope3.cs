/*
 * Extends EventEnvelope with a "properties" JSON payload holding a PaymentOperationRequest.
 */
using Warehouse.Data;
using Newtonsoft.Json;

internal sealed class PropertiesEnvelope3 : EventEnvelope
{
    [JsonProperty("properties")]
    public PaymentOperationRequest Properties { get; set; }
}
