/*
 * Carries classification strings, mapped to the JSON key "Classifications".
 */
using Newtonsoft.Json;

internal sealed class GuestCustomer
{
	[JsonProperty("Classifications")]
	public string[] Classifications { get; set; }
}
