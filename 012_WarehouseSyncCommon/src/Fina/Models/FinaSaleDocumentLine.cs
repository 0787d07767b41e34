/*
 * One sale line: a product id, a sub-code id, and a decimal quantity and price.
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaSaleDocumentLine
	{
		public FinaSaleDocumentLine()
		{
		}

		/// <summary>
		/// Serialized under the key "id" even though the property is named ProductId.
		/// </summary>
		[JsonProperty("id")]
		public int ProductId { get; set; }

		[JsonProperty("sub_id")]
		public int SubCodeId { get; set; }

		[JsonProperty("quantity")]
		public decimal Quantity { get; set; }
		
		[JsonProperty("price")]
		public decimal Price { get; set; }
	}
}
