/*
 * JSON payload of time spent, points, note and store type, mapped to camelCase names by Newtonsoft
 * attributes.
 */
using Newtonsoft.Json;

sealed class TimeRecordPayload
{
	[JsonProperty("timeSpent")]
	public string TimeSpent { get; set; }

	[JsonProperty("points")]
	public int Points { get; set; }

	[JsonProperty("note")]
	public string Note { get; set; }

	[JsonProperty("storeType")]
	public string StoreType { get; set; }
}
