/// <summary>
/// JSON container whose "Currencies" property deserializes into an array of currency entries.
/// </summary>
sealed class CurrencyListData
{
	[Newtonsoft.Json.JsonProperty("Currencies")]
	public CurrencyEntry[] Currencies { get; set; }
}
