/*
 * Holds one fiscal receipt in the form used for JSON, with each property bound by Newtonsoft.Json
 * to a short key such as "rseq" or "crn".
 */
using Newtonsoft.Json;


sealed class FiscalReceiptRecord {

	public FiscalReceiptRecord() { }


	#region Properties

	[JsonProperty("rseq")]
	public long ReceiptId { get; set; }

	[JsonProperty("crn")]
	public string DeviceId { get; set; }

	[JsonProperty("tin")]
	public string CompanyNumber { get; set; }

	[JsonProperty("taxpayer")]
	public string CompanyName { get; set; }

	[JsonProperty("address")]
	public string CompanyAddress { get; set; }

	[JsonProperty("time")]
	public long DateTime { get; set; }

	[JsonProperty("fiscal")]
	public string FiscalNumber { get; set; }

	[JsonProperty("lottery")]
	public string LotteryNumber { get; set; }

	[JsonProperty("prize")]
	public int WonPrize { get; set; }

	[JsonProperty("total")]
	public double Total { get; set; }

	[JsonProperty("change")]
	public double Change { get; set; }

	#endregion
}
