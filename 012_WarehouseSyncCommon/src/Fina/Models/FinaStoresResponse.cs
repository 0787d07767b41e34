/*
 * JSON payload with an array of stores plus an optional "ex" error string.
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaStoresResponse
	{
		[JsonProperty("stores")]
		public FinaStore[] Stores { get; set; }
		[JsonProperty("ex")]
		public string Error { get; set; }
	}
}
