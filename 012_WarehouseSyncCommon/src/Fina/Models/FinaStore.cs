/*
 * A store record of id, name and address mapped to lowercase JSON keys.
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaStore
	{
		public FinaStore()
		{
		}
		
		[JsonProperty("id")]
		public int Id { get; set; }
		
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("address")]
		public string Address { get; set; }
	}
}
