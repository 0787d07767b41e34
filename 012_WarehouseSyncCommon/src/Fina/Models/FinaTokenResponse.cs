/*
 * JSON payload carrying a token string or an "ex" error string.
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaTokenResponse
	{
		[JsonProperty("token")]
		public string Token { get; set; }
		[JsonProperty("ex")]
		public string Error { get; set; }
	}
}
