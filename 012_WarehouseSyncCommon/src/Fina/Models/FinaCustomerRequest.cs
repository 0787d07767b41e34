/*
 * A full customer record for JSON that adds contact details, group, VAT type, resident and company
 * flags, and a consignment period to the id, code and name. Every property maps to a snake_case
 * key.
 */
using System;
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaCustomerRequest
	{
		public FinaCustomerRequest()
		{
		}
		
		[JsonProperty("id")]
		public int Id { get; set; }
		
		[JsonProperty("code")]
		public string Code { get; set; }
		
		[JsonProperty("name")]
		public string Name { get; set; }
		
		[JsonProperty("group_id")]
		public int GroupId { get; set; }

		[JsonProperty("address")]
		public string Address { get; set; }

		[JsonProperty("phone")]
		public string Phone { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("vat_type")]
		public byte VatType { get; set; }

		[JsonProperty("is_resident")]
		public bool IsResident { get; set; }

		[JsonProperty("is_company")]
		public bool IsCompany { get; set; }

		[JsonProperty("cons_period")]
		public int ConsignmentPeriod { get; set; }

		/// <summary>
		/// This is a non-nullable DateTime, so an unset birth date is still written, as
		/// DateTime.MinValue.
		/// </summary>
		[JsonProperty("birth_date")]
		public DateTime BirthDate { get; set; }
	}
}
