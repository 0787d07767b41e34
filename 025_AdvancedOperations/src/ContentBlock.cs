/*
 * Holds one JSON content block, with Kind read from the "type" field.
 */
using Newtonsoft.Json;

internal class ContentBlock
{
	[JsonProperty("type")]
	public string Kind { get; set; }

	[JsonProperty("text")]
	public string Text { get; set; }

	[JsonProperty("title")]
	public string Title { get; set; }
}
