/*
 * Holds a result code, message and time, all as strings, mapped to camel-case JSON keys for
 * Newtonsoft.Json.
 */
using Warehouse.Data;
using Newtonsoft.Json;

internal sealed class ResultInfo
{
    [JsonProperty("resultCode")]
    public string ResultCode { get; set; }
    [JsonProperty("resultMessage")]
    public string ResultMessage { get; set; }
    [JsonProperty("resultTime")]
    public string ResultTime { get; set; }
}
