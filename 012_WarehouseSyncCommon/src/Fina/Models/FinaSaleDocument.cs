/*
 * A sale document for JSON. Its header holds date, numbering, purpose, amount, currency and rate;
 * store, user, staff and customer ids; VAT and entry flags; and byte codes for payment, waybill,
 * transport type and transport payer. The product lines follow the header. It shares most keys
 * with FinaPaymentRequest but has no project, payment type id or reference.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaSaleDocument
	{
		public FinaSaleDocument()
		{
			// Products starts as an empty list so lines can be added directly; a document with no
			// lines serializes "products" as an empty array.
			Products = new List<FinaSaleDocumentLine>();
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
		
		[JsonProperty("customer")]
		public int CustomerId { get; set; }
		
		[JsonProperty("is_vat")]
		public bool IsVat { get; set; }
		
		[JsonProperty("make_entry")]
		public bool MakeEntry { get; set; }
		
		[JsonProperty("pay_type")]
		public byte PaymentType { get; set; }
		
		[JsonProperty("w_type")]
		public byte WaybillType { get; set; }
		
		[JsonProperty("t_type")]
		public byte TransportType { get; set; }
		
		[JsonProperty("t_payer")]
		public byte TransportCostPayer { get; set; }
		
		[JsonProperty("products")]
		public List<FinaSaleDocumentLine> Products { get; set; }
	}
}
