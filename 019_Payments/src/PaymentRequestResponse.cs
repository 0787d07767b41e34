/*
 * JSON response body mapped with Newtonsoft.Json. Property names match the keys exactly, so the
 * success fields (request IDs, response code and messages) and the lowercase error fields both
 * deserialize into one object.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

internal sealed class PaymentRequestResponse
{
	[JsonProperty("MerchantRequestID")]
	public string MerchantRequestID { get; set; }
	[JsonProperty("CheckoutRequestID")]
	public string CheckoutRequestID { get; set; }
	[JsonProperty("ResponseCode")]
	public string ResponseCode { get; set; }
	[JsonProperty("ResponseDescription")]
	public string ResponseDescription { get; set; }
	[JsonProperty("CustomerMessage")]
	public string CustomerMessage { get; set; }
	[JsonProperty("errorCode")]
	public string ErrorCode { get; set; }
	[JsonProperty("errorMessage")]
	public string ErrorMessage { get; set; }
}
