/*
 * Carries two strings, partnerId and posId, to and from JSON through Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Warehouse.Payments.Processors.Iute.Models
{
	public class IuteAuthResponse
	{
		[JsonProperty("partnerId")]
		public string PartnerId { get; set; }

		[JsonProperty("posId")]
		public string PosId { get; set; }
	}
}
