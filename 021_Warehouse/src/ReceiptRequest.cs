/*
 * Carries receipt data serialized with Newtonsoft.Json: cashier, a fixed currency, the items, the
 * total, a sum for each kind of payment, and VAT summaries. The constructor stores 1 in CheckData
 * under the same StringDecoder key to which ReportRequest assigns 15, so the two requests differ
 * there.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

sealed class ReceiptRequest : CheckDataDriverBase
{
	private string cashier;
	private readonly List<ReceiptItem2> items = new List<ReceiptItem2>();
	private double sum;
	private double cashSum;
	private double cashlessSum;
	private double prepaymentSum;
	private double creditSum;
	private double bonusSum;
	private double incomingSum;
	private List<VatSummary> vatAmounts = new List<VatSummary>();

	public ReceiptRequest()
	{
		// Assigning a new dictionary replaces whatever the base class held in CheckData.
		CheckData = new Dictionary<string, object>()
		{
			{ StringDecoder.GetString(442634758), 1 }
		};
	}

	[JsonProperty("cashier")]
	public string Cashier { get => cashier; set => cashier = value; }
	/// <summary>
	/// Get-only, and it always returns the same StringDecoder string, so it is serialized out but a
	/// JSON value for it is never stored.
	/// </summary>
	[JsonProperty("currency")]
	public string Currency => StringDecoder.GetString(442635146);
	[JsonProperty("items")]
	public List<ReceiptItem2> Items => items;
	[JsonProperty("sum")]
	public double Sum { get => sum; set => sum = value; }
	[JsonProperty("cashSum")]
	public double CashSum { get => cashSum; set => cashSum = value; }
	[JsonProperty("cashlessSum")]
	public double CashlessSum { get => cashlessSum; set => cashlessSum = value; }
	[JsonProperty("prepaymentSum")]
	public double PrepaymentSum { get => prepaymentSum; set => prepaymentSum = value; }
	[JsonProperty("creditSum")]
	public double CreditSum { get => creditSum; set => creditSum = value; }
	[JsonProperty("bonusSum")]
	public double BonusSum { get => bonusSum; set => bonusSum = value; }
	[JsonProperty("incomingSum")]
	public double IncomingSum { get => incomingSum; set => incomingSum = value; }
	[JsonProperty("vatAmounts")]
	public List<VatSummary> VatAmounts { get => vatAmounts; set => vatAmounts = value; }
}
