/*
 * A generic reply with an id and an error text stored under the "ex" key.
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaApiResponse
	{
		public FinaApiResponse()
		{
		}

		[JsonProperty("id")]
		public int Id { get; set; }
		
		[JsonProperty("ex")]
		public string Error { get; set; }
	}
}
