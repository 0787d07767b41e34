using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Warehouse.Business.Payments;

/// <summary>
/// The mobile-money gateway's client of MobilePaymentProcessor: an STK push to the customer's
/// phone (POST {url}/stkpush), then the push's state (POST {url}/stkpushquery). The url is the
/// processor's CommunicationKey setting, the API key (MerchantKey) goes as a bearer token, the
/// operator (MerchantId) as the short code and the terminal as the account reference.
/// </summary>
sealed class PaymentGatewayClient : IDisposable
{
	readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds (30) };
	readonly PaymentProcessorParametersCollection parameters;

	public PaymentGatewayClient (PaymentProcessorParametersCollection parameters)
	{
		this.parameters = parameters;
		client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue ("Bearer", (string) parameters [PaymentProcessorParameters.MerchantKey]);
	}

	/// <summary>Asks the customer's phone to pay <paramref name="amount"/>; the answer holds the push's CheckoutRequestID.</summary>
	public MpesaStkResponse ProcessSale (string phoneNumber, decimal amount, ManualResetEvent cancel, Action pulse)
	{
		return Post ("stkpush", new StkPushRequest {
			BusinessShortCode = (string) parameters [PaymentProcessorParameters.MerchantId],
			Password = (string) parameters [PaymentProcessorParameters.CommunicationSecret],
			Timestamp = DateTime.Now.ToString ("yyyyMMddHHmmss"),
			Amount = (int) Math.Ceiling (amount),
			PartyA = phoneNumber,
			PartyB = (string) parameters [PaymentProcessorParameters.LocationId],
			PhoneNumber = phoneNumber,
			AccountReference = (string) parameters [PaymentProcessorParameters.TerminalId]
		}, cancel, pulse);
	}

	/// <summary>The state of the push <paramref name="checkoutRequestId"/>.</summary>
	public MpesaStkResponse ProcessReversal (string checkoutRequestId, ManualResetEvent cancel, Action pulse)
	{
		return Post ("stkpushquery", new StkPushQuery {
			BusinessShortCode = (string) parameters [PaymentProcessorParameters.MerchantId],
			Password = (string) parameters [PaymentProcessorParameters.CommunicationSecret],
			Timestamp = DateTime.Now.ToString ("yyyyMMddHHmmss"),
			CheckoutRequestId = checkoutRequestId
		}, cancel, pulse);
	}

	/// <summary>Posts the request as JSON and reads the answer; null when cancelled or when the gateway cannot be reached.</summary>
	MpesaStkResponse Post (string method, object request, ManualResetEvent cancel, Action pulse)
	{
		string url = ((string) parameters [PaymentProcessorParameters.CommunicationKey]).TrimEnd ('/') + "/" + method;
		Task<string> task = Task.Run (async () => {
			HttpResponseMessage response = await client.PostAsync (url, new StringContent (JsonConvert.SerializeObject (request), Encoding.UTF8, "application/json"));
			return await response.Content.ReadAsStringAsync ();
		});
		while (!task.IsCompleted) {
			if (cancel.WaitOne (100))
				return null;
			pulse?.Invoke ();
		}
		return task.Status == TaskStatus.RanToCompletion ? JsonConvert.DeserializeObject<MpesaStkResponse> (task.Result) : null;
	}

	public void Dispose ()
	{
		client.Dispose ();
	}
}
