/*
 * Maps a JSON object whose "displayText" member holds the text to display.
 */
using Newtonsoft.Json;

sealed class DisplayItem
{
	private string displayText;

	public DisplayItem()
	{
	}

	[JsonProperty("displayText")]
	public string DisplayText
	{
		get
		{
			return displayText;
		}
		set
		{
			displayText = value;
		}
	}
}
