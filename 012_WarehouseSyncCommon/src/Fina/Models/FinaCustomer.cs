/*
 * A minimal customer record of numeric id, code and name, mapped to lowercase JSON keys.
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaCustomer
	{
		public FinaCustomer()
		{
		}
		
		[JsonProperty("id")]
		public int Id { get; set; }
		
		[JsonProperty("code")]
		public string Code { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}
}
