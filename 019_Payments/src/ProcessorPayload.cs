/*
 * Extends EventEnvelope with a JSON "properties" field holding an InputRequest.
 */
using Newtonsoft.Json;

internal sealed class ProcessorPayload : EventEnvelope
{
    InputRequest properties;

    [JsonProperty("properties")]
    public InputRequest Properties
    {
        get { return properties; }
        set { properties = value; }
    }
}
