/*
 * JSON payload pairing a convertor name and key with a command response message.
 */
using Newtonsoft.Json;

sealed class ConvertorPayload
{
	[JsonProperty("convertor")]
	public string Convertor { get; set; }

	[JsonProperty("key")]
	public string Key { get; set; }

	[JsonProperty("response")]
	public CommandMessage Response { get; set; }
}
