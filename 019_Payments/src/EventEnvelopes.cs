/*
 * JSON payload shapes mapped with Newtonsoft.Json: an access-token object and three EventEnvelope
 * subtypes that each read the same "properties" key into a different entry type.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

internal sealed class AccessTokenPayload
{
    [JsonProperty("accessToken")]
    public string AccessToken { get; set; }
}

internal sealed class PropertiesEnvelope2 : EventEnvelope
{
    [JsonProperty("properties")]
    public KeyValueEntry Properties { get; set; }
}

internal sealed class ConfigurationEnvelope : EventEnvelope
{
    [JsonProperty("properties")]
    public KeyboardKeyEntry Properties { get; set; }
}

internal sealed class ConnectionEnvelope : EventEnvelope
{
    [JsonProperty("properties")]
    public DisplayItem Properties { get; set; }
}
