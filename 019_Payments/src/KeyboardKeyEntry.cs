/*
 * JSON model pairing a keyboard key with a terminal identifier.
 */
using Newtonsoft.Json;

sealed class KeyboardKeyEntry
{
	[JsonProperty("kbdKey")]
	public string KeyboardKey { get; set; }

	[JsonProperty("terminalId")]
	public string TerminalId { get; set; }
}
