/*
 * Wraps a CheckDataDriverBase so that it serializes to JSON under the requestData key.
 */
using Newtonsoft.Json;

sealed class DeviceRequestEnvelope
{
    CheckDataDriverBase data;

    [JsonProperty("requestData")]
    public CheckDataDriverBase Data
    {
        get { return data; }
        set { data = value; }
    }
}
