/*
 * The product list sits under "products", with any error text under "ex".
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaProductsResponse
	{
		public FinaProductsResponse()
		{
		}
		
		[JsonProperty("products")]
		public FinaProduct[] Products { get; set; }
		
		[JsonProperty("ex")]
		public string Error { get; set; }
	}
}
