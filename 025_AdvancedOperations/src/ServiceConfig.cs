/*
 * Holds the service lookup list read from JSON under "Services".
 */
using Newtonsoft.Json;

internal sealed class ServiceConfig
{
	[JsonProperty("Services")]
	public LookupItem[] Services { get; set; }
}
