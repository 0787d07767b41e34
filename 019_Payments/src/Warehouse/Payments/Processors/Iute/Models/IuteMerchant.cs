/*
 * Carries the posIdentifier, salesmanIdentifier and the user confirmation and cancel URLs, each
 * read and written by Newtonsoft.Json under its attribute's JSON name.
 */
using Newtonsoft.Json;

namespace Warehouse.Payments.Processors.Iute.Models
{
	public class IuteMerchant
	{
		[JsonProperty("posIdentifier")]
		public string PosIdentifier { get; set; }

		[JsonProperty("salesmanIdentifier")]
		public string SalesmanIdentifier { get; set; }

        [JsonProperty("userConfirmationUrl")]
		public string UserConfirmationUrl { get; set; }

		[JsonProperty("userCancelUrl")]
		public string UserCancelUrl { get; set; } 
	}
}
