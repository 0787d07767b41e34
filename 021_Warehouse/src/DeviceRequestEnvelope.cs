using Newtonsoft.Json;

/// <summary>
/// Wraps a request under the JSON key "requestData".
/// </summary>
sealed class DeviceRequestEnvelope
{
    ConfigurableBase data;

    [JsonProperty("requestData")]
    public ConfigurableBase Data
    {
        get { return data; }
        set { data = value; }
    }
}
