/*
 * JSON payload with an array of users plus an optional "ex" error string.
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaUsersResponse
	{
		[JsonProperty("users")]
		public FinaUser[] Users { get; set; }
		[JsonProperty("ex")]
		public string Error { get; set; }
	}
}
