/*
 * Holds a currency with default and enabled flags, each under a same-named JSON key.
 */
using Newtonsoft.Json;

sealed class CurrencyEntry
{
	[JsonProperty("Currency")]
	public string Currency { get; set; }

	[JsonProperty("IsDefault")]
	public bool IsDefault { get; set; }

	[JsonProperty("IsEnabled")]
	public bool IsEnabled { get; set; }
}
