/*
 * A payment record for JSON: date, prefix and number, purpose, amount with currency and rate, and
 * ids linking it to the store, user, staff, project, customer, payment type and a referenced item.
 * The ids are plain ints, so any left unset serialize as 0.
 */
using System;
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaPaymentRequest
	{
		public FinaPaymentRequest()
		{
			// Starts as an empty array, so "add_fields" is never null unless a caller replaces it.
			AdditionalFields = new object[0];
		}
		
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("date")]
		public DateTime Date { get; set; }

		[JsonProperty("num_pfx")]
		public string NumberPrefix { get; set; }
		
		[JsonProperty("num")]
		public long Number { get; set; }

		[JsonProperty("purpose")]
		public string Purpose { get; set; }
		
		[JsonProperty("amount")]
		public decimal Amount { get; set; }
		
		[JsonProperty("currency")]
		public string Currency { get; set; }
		
		[JsonProperty("rate")]
		public decimal Rate { get; set; }
		
		[JsonProperty("store")]
		public int StoreId { get; set; }
		
		[JsonProperty("user")]
		public int UserId { get; set; }
		
		[JsonProperty("staff")]
		public int StaffId { get; set; }
		
		[JsonProperty("project")]
		public int ProjectId { get; set; }

		[JsonProperty("customer")]
		public int CustomerId { get; set; }
		
		[JsonProperty("pay_type")]
		public byte PaymentType { get; set; }

		[JsonProperty("pay_type_id")]
		public int PaymentTypeId { get; set; }

		[JsonProperty("ref_id")]
		public int ReferenceId { get; set; }
		
		[JsonProperty("make_entry")]
		public bool MakeEntry { get; set; }
		
		[JsonProperty("add_fields")]
		public object[] AdditionalFields { get; set; }
	}
}
