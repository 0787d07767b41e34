using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
	/// <summary>
	/// Response model after receiving an invoice/receipt.
	/// </summary>
	public class GenerateInvoiceResponse
	{
		/// <summary>
		/// All response fields are plain strings copied straight into the JSON output under
		/// snake_case names.
		/// </summary>
		private string invoiceNumber;
		private string signature;
		private string fileName;
		private string verifyUrl;
		private string description;

		/// <summary>
		/// Gets or sets the invoice/receipt number.
		/// </summary>
		[JsonProperty("invoice_number")]
		public string InvoiceNumber
		{
			get => invoiceNumber;
			set => invoiceNumber = value;
		}

		/// <summary>
		/// Gets or sets the digital signature for invoice confirmation.
		/// </summary>
		[JsonProperty("signature")]
		public string Signature
		{
			get => signature;
			set => signature = value;
		}

		/// <summary>
		/// Gets or sets the invoice file name.
		/// </summary>
		[JsonProperty("file_name")]
		public string FileName
		{
			get => fileName;
			set => fileName = value;
		}

		/// <summary>
		/// Gets or sets the verification URL.
		/// </summary>
		[JsonProperty("verify_url")]
		public string VerifyUrl
		{
			// The verification link is passed through as text and is not checked to be a
			// well-formed URL.
			get => verifyUrl;
			set => verifyUrl = value;
		}

		/// <summary>
		/// Gets or sets the execution description.
		/// </summary>
		[JsonProperty("description")]
		public string Description
		{
			get => description;
			set => description = value;
		}
	}
}
