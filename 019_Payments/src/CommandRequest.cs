/*
 * JSON body with a single "command" string, mapped by Newtonsoft.Json.
 */
using Newtonsoft.Json;

internal sealed class CommandRequest
{
    [JsonProperty("command")]
    public string Command { get; set; }
}
