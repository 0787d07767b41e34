using Newtonsoft.Json;

namespace Warehouse.Payments.Processors.Iute.Models
{
	/// <summary>An order's state (Pending, InProgress, Committed or Failed) and why it failed.</summary>
	public class IuteStatusResponse
	{
		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("message")]
		public string Message { get; set; }
	}
}
