/*
 * JSON shape of a device command, serialized with the short keys id, c and d.
 */
using Newtonsoft.Json;

internal sealed class DeviceCommandMessage
{
    [JsonProperty("id")]
    public int LogicalAddress { get; set; }

    [JsonProperty("c")]
    public string Command { get; set; }

    [JsonProperty("d")]
    public string Data { get; set; }
}
