/*
 * JSON result of a receipt print: the receipt text, a "data" string and the document number.
 */
using Newtonsoft.Json;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;

#pragma warning disable 1591

internal sealed class ReceiptPrintResult
{
	private string receiptText;
	private string documentNumber;
	public ReceiptPrintResult()
	{
	}
	[JsonProperty("receiptText")]
	public string ReceiptText
	{
		get
		{
			return receiptText;
		}
		set
		{
			receiptText = value;
		}
	}
	/// <summary>
	/// Auto-property, unlike its neighbours, but serialised the same way under "data".
	/// </summary>
	[JsonProperty("data")]
	public string Data { get; set; }
	[JsonProperty("documentNr")]
	public string DocumentNumber
	{
		get
		{
			return documentNumber;
		}
		set
		{
			documentNumber = value;
		}
	}
}
