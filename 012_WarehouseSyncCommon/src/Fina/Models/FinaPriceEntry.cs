/*
 * An id and value price pair; Value is a double, unlike the decimal amounts in documents.
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaPriceEntry
	{
		public FinaPriceEntry()
		{
		}

		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("value")]
		public double Value { get; set; }
	}
}
