/*
 * A product record for JSON with group id, a VAT byte, a unit id and a list of FinaPriceEntry
 * prices.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaProductRequest
	{
		public FinaProductRequest()
		{
			// Prices starts empty so entries can be added without a null check.
			Prices = new List<FinaPriceEntry>();
		}

		[JsonProperty("id")]
		public int Id { get; set; }
		
		[JsonProperty("code")]
		public string Code { get; set; }
		
		[JsonProperty("name")]
		public string Name { get; set; }
		
		[JsonProperty("group_id")]
		public int GroupId { get; set; }
		
		[JsonProperty("vat")]
		public byte Vat { get; set; }
		
		[JsonProperty("unit")]
		public int Unit { get; set; }
		
		[JsonProperty("prices")]
		public List<FinaPriceEntry> Prices { get; set; }
	}
}
