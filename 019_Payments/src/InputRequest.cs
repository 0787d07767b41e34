/*
 * Maps a JSON object whose "inputValue" member holds an input value.
 */
using Newtonsoft.Json;

sealed class InputRequest
{
	private string inputValue;

	public InputRequest()
	{
	}

	[JsonProperty("inputValue")]
	public string InputValue
	{
		get
		{
			return inputValue;
		}
		set
		{
			inputValue = value;
		}
	}
}
