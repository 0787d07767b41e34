/*
 * Request body for a payment push call, serialized with Newtonsoft.Json under fixed key names, so
 * renaming a property leaves the JSON keys unchanged; TransactionType is CustomerPayBillOnline
 * unless set otherwise.
 */
using Newtonsoft.Json;

sealed class StkPushRequest
{
	[JsonProperty("BusinessShortCode")]
	public string BusinessShortCode { get; set; }
	[JsonProperty("Password")]
	public string Password { get; set; }
	[JsonProperty("Timestamp")]
	public string Timestamp { get; set; }
	[JsonProperty("TransactionType")]
	public string TransactionType { get; set; } = "CustomerPayBillOnline";
	[JsonProperty("Amount")]
	public int Amount { get; set; }
	[JsonProperty("PartyA")]
	public string PartyA { get; set; }
	[JsonProperty("PartyB")]
	public string PartyB { get; set; }
	[JsonProperty("PhoneNumber")]
	public string PhoneNumber { get; set; }
	/// <summary>
	/// The JSON key keeps the capitalized URL spelling, whatever the property is called.
	/// </summary>
	[JsonProperty("CallBackURL")]
	public string CallBackUrl { get; set; }
	[JsonProperty("AccountReference")]
	public string AccountReference { get; set; }
	[JsonProperty("TransactionDesc")]
	public string TransactionDesc { get; set; }
}
