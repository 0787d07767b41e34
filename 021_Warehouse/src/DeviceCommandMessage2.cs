/*
 * Wraps a DeviceCommandMessage so JSON serialization writes it under the key "cmd".
 */
using Newtonsoft.Json;

internal sealed class DeviceCommandMessage2
{
	[JsonProperty("cmd")]
	public DeviceCommandMessage Command { get; set; }
}
