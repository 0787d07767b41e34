/*
 * Describes one order line for JSON exchange: display name, id, sku, unit price, quantity, and
 * image and item URLs, each under its JsonProperty name.
 */
using Newtonsoft.Json;

namespace Warehouse.Payments.Processors.Iute.Models
{
	public class IuteOrderItem
	{
		[JsonProperty("displayName")]
		public string DisplayName { get; set; }

		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("sku")]
		public string Sku { get; set; }

		[JsonProperty("unitPrice")]
		public decimal UnitPrice { get; set; }

		[JsonProperty("qty")]
		public decimal Qty { get; set; }

		[JsonProperty("itemImageUrl")]
		public string ItemImageUrl { get; set; }

		[JsonProperty("itemUrl")]
		public string ItemUrl { get; set; }
	}
}
