/*
 * Maps a JSON event envelope whose "properties" member holds a card profile.
 */
using Newtonsoft.Json;

sealed class PropertiesEnvelope : EventEnvelope
{
	private CardProfile properties;

	public PropertiesEnvelope() : base()
	{
	}

	[JsonProperty("properties")]
	public CardProfile Properties
	{
		get
		{
			return properties;
		}
		set
		{
			properties = value;
		}
	}
}
