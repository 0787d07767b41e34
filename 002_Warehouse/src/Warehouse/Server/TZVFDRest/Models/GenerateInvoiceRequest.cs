using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
	/// <summary>
	/// Request model for generating an invoice/receipt.
	/// </summary>
	public class GenerateInvoiceRequest
	{
		/// <summary>
		/// Every field, amounts included, is kept as a raw string; nothing here checks that dates
		/// or numbers can be parsed.
		/// </summary>
		private string invoiceDate;
		private string invoiceNumber;
		private string invoiceTin;
		private string customerName;
		private string customerTin;
		private string customerPhone;
		private string customerVrn;
		private string passportId;
		private string drivingLic;
		private string customerNid;
		/// <summary>
		/// The three amount fields below are optional text, so any consumer must parse them and
		/// cope with empty or missing values.
		/// </summary>
		private string vatAmount;
		private string grossAmount;
		private string grandTotal;

		/// <summary>
		/// Gets or sets the transaction date.
		/// </summary>
		[JsonProperty("invoice_date")]
		public string InvoiceDate
		{
			// The date is stored exactly as sent, with no format enforced at this level.
			get => invoiceDate;
			set => invoiceDate = value;
		}

		/// <summary>
		/// Gets or sets the receipt number of the invoice being issued.
		/// </summary>
		[JsonProperty("invoice_number")]
		public string InvoiceNumber
		{
			get => invoiceNumber;
			set => invoiceNumber = value;
		}

		/// <summary>
		/// Gets or sets the TIN of the issuer's business.
		/// </summary>
		[JsonProperty("invoice_tin")]
		public string InvoiceTin
		{
			// This is the issuer's own TIN, distinct from the optional buyer TIN that follows.
			get => invoiceTin;
			set => invoiceTin = value;
		}

		/// <summary>
		/// Gets or sets the buyer's name or receiver company name (optional).
		/// </summary>
		[JsonProperty("customer_name")]
		public string CustomerName
		{
			get => customerName;
			set => customerName = value;
		}

		/// <summary>
		/// Gets or sets the TIN of the buyer (optional).
		/// </summary>
		[JsonProperty("customer_tin")]
		public string CustomerTin
		{
			// Buyer identifiers such as TIN, phone, VRN, passport, licence and NID are all
			// optional and independent; none of them is required when another is missing.
			get => customerTin;
			set => customerTin = value;
		}

		/// <summary>
		/// Gets or sets the mobile phone number of the buyer (optional).
		/// </summary>
		[JsonProperty("customer_phone")]
		public string CustomerPhone
		{
			get => customerPhone;
			set => customerPhone = value;
		}

		/// <summary>
		/// Gets or sets the VAT registration number of the buyer (optional).
		/// </summary>
		[JsonProperty("customer_vrn")]
		public string CustomerVrn
		{
			get => customerVrn;
			set => customerVrn = value;
		}

		/// <summary>
		/// Gets or sets the passport number of the buyer (optional).
		/// </summary>
		[JsonProperty("passport_id")]
		public string PassportId
		{
			get => passportId;
			set => passportId = value;
		}

		/// <summary>
		/// Gets or sets the driving license number of the buyer (optional).
		/// </summary>
		[JsonProperty("driving_lic")]
		public string DrivingLic
		{
			get => drivingLic;
			set => drivingLic = value;
		}

		/// <summary>
		/// Gets or sets the NID number of the buyer (optional).
		/// </summary>
		[JsonProperty("customer_nid")]
		public string CustomerNid
		{
			get => customerNid;
			set => customerNid = value;
		}

		/// <summary>
		/// Gets or sets the VAT amount for the invoice (optional).
		/// </summary>
		[JsonProperty("vat_amount")]
		public string VatAmount
		{
			get => vatAmount;
			set => vatAmount = value;
		}

		/// <summary>
		/// Gets or sets the gross amount for the invoice (optional).
		/// </summary>
		[JsonProperty("gross_amount")]
		public string GrossAmount
		{
			get => grossAmount;
			set => grossAmount = value;
		}

		/// <summary>
		/// Gets or sets the grand total amount for the invoice (optional).
		/// </summary>
		[JsonProperty("grand_total")]
		public string GrandTotal
		{
			get => grandTotal;
			set => grandTotal = value;
		}
	}
}
