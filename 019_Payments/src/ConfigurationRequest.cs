/*
 * Extends the event envelope with a single JSON "properties" member holding a ReasonPrompt, stored
 * as given.
 */
using Newtonsoft.Json;

internal sealed class ConfigurationRequest : EventEnvelope
{
    private ReasonPrompt _properties;

    [JsonProperty("properties")]
    public ReasonPrompt Properties
    {
        get
        {
            return _properties;
        }
        set
        {
            _properties = value;
        }
    }

}
