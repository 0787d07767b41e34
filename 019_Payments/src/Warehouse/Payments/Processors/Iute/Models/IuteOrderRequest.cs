using System.Collections.Generic;
using Newtonsoft.Json;

namespace Warehouse.Payments.Processors.Iute.Models
{
	/// <summary>An order the customer pays by instalments: its amount, the customer's phone, the shop and the goods.</summary>
	public class IuteOrderRequest
	{
		[JsonProperty("orderId")]
		public string OrderId { get; set; }

		[JsonProperty("myiutePhone")]
		public string MyIutePhone { get; set; }

		[JsonProperty("totalAmount")]
		public decimal TotalAmount { get; set; }

		[JsonProperty("currency")]
		public string Currency { get; set; }

		[JsonProperty("merchant")]
		public IuteMerchant Merchant { get; set; }

		[JsonProperty("items")]
		public List<IuteOrderItem> Items { get; set; }
	}
}
