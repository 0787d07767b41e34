/*
 * Event message that adds a selection payload, under the JSON properties key, to the base
 * envelope.
 */
using Newtonsoft.Json;

internal sealed class PropertiesEvent : EventEnvelope
{
    private SelectionPayload properties;

    public PropertiesEvent() {
    }

    [JsonProperty("properties")]
    public SelectionPayload Properties {
        get {
            return properties;
        }
        set {
            properties = value;
        }
    }
}
