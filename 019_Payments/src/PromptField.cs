/*
 * JSON model of a prompt, with its text and an input mask.
 */
using Newtonsoft.Json;

sealed class PromptField
{
	[JsonProperty("text")]
	public string Text { get; set; }

	[JsonProperty("inputMask")]
	public string InputMask { get; set; }
}
