/*
 * JSON model carrying a single key value under "keyValue".
 */
using Newtonsoft.Json;

sealed class KeyValueEntry
{
	[JsonProperty("keyValue")]
	public string KeyValue { get; set; }
}
