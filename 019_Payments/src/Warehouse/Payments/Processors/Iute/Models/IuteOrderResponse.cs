using Newtonsoft.Json;

namespace Warehouse.Payments.Processors.Iute.Models
{
	/// <summary>The answer to a new order: whether the phone is a customer's, and the order's state.</summary>
	public class IuteOrderResponse
	{
		[JsonProperty("myiuteCustomer")]
		public bool MyIuteCustomer { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("message")]
		public string Message { get; set; }
	}
}
