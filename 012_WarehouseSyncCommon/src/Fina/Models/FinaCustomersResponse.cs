/*
 * The customer list sits under the "contragents" key, with any error text under "ex" as in the
 * other responses.
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaCustomersResponse
	{
		public FinaCustomersResponse()
		{
		}
		
		[JsonProperty("contragents")]
		public FinaCustomer[] Customers { get; set; }
		
		[JsonProperty("ex")]
		public string Error { get; set; }
	}
}
