/*
 * Takes bank payments through the M-PESA push flow: ProcessPayment filters eligible payments,
 * StkPush starts the request, and GetPaymentStatusRequest is polled until a result code arrives, a
 * deadline passes or the user cancels. Progress is recorded on the payment itself, as
 * TransactionNumber prefixed with PENDING and then CONFIRMED plus the checkout id. PaymentDeleting
 * reverses only CONFIRMED payments. A ManualResetEvent set by the progress dialog is shared with
 * every request helper, which waits in 100 ms steps, pulses the dialog and drops the request on
 * cancel. Each request is signed by CreateSignature, and its JSON body is read by
 * ProcessPaymentResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Newtonsoft.Json;
using System.Net.Http;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Warehouse.Data;

/// <summary>
/// Settings come from connectParams. MerchantId is sent as the Terminal field, TerminalId opens
/// every signed string, KeyToken goes into the Authorization header, and BankPaymentTypeIds chooses
/// which payment types are handled.
/// </summary>
sealed class MpesaPaymentProcessor : LicensedProcessorBase
{
	public MpesaPaymentProcessor() { }

	#region Interface

	public override bool IsSelectable { get { return true; } }

	public override string TypeName { get { return "mpesa"; } }

	public override string DisplayTypeName { get { return "mpesa"; } }

	public override bool UsesPaymentType { get { return true; } }

    public override bool UsesMerchantId { get { return true; } }

    public override string MerchantIdLabel { get { return "Business short code"; } }

    public override bool UsesMerchantKey { get { return true; } }

    public override string MerchantKeyLabel { get { return "Lipa na Mpesa key"; } }

    public override bool UsesTerminalId { get { return true; } }

    public override string TerminalIdLabel { get { return "Safaricom API username"; } }

    public override PaymentProcessorResult ProcessPayment(Payment payment)
	{
		// Anything that is not a new, positive, non-zero bank payment of a configured type is
		// passed on with Continue. So is a payment whose TransactionNumber already carries PENDING
		// or CONFIRMED, which keeps a second call from pushing the same payment again.
		if (payment == null || payment.Id > 0 || payment.Mode != PaymentMode.Bank || payment.Sign <= 0 || Number.IsZero(payment.Quantity) ||
			!((long[])connectParams[PaymentProcessorParameters.BankPaymentTypeIds]).Contains(payment.TypeId) ||
			(payment.TransactionNumber != null && (payment.TransactionNumber.StartsWith("PENDING") || payment.TransactionNumber.StartsWith("CONFIRMED"))))
			return PaymentProcessorResult.Continue;

		if (CheckLicense())
			return PaymentProcessorResult.Continue;

		BusinessDomain.FeedbackProvider.TrackEvent(FeedbackProvider.EventCategory_Payment, "mpesa", FeedbackProvider.EventAction_New);

	    // Only the dialog's Response handler sets this event. The request helpers, the polling
	    // loop and the final cancelled-or-failed check all read it, and it is never reset.
	    ManualResetEvent cancelEvent = new ManualResetEvent(false);

        MessageProgress dlgProgress = new MessageProgress(Translator.GetString("M-PESA Payment processing...")); ;
        // Any value other than "0" counts as failure, so starting from a non-zero code makes every
        // path that never reads a ResultCode end as an error. errorCode stays "Unknown" unless a
        // reply carries its own code.
        string resultCode = "1032";
        string errorCode = "Unknown";
        string checkoutId = null;
        try
	    {
            dlgProgress.Message = Translator.GetString("Processing M-PESA payment. Please wait...");
	        dlgProgress.Response += delegate { cancelEvent.Set(); };
	        dlgProgress.Show();

            ErrorResponse response = StkPush(payment, cancelEvent, dlgProgress.PulseCallback);

            if (response != null && response.ErrorCode == "0" && response.Data != null && response.Data.TryGetValue("CheckoutRequestID", out checkoutId))
            {
                // This is written before polling starts, so the payment already records the
                // checkout id if the wait ends in an error or a cancel.
                payment.TransactionNumber = "PENDING" + checkoutId;

                dlgProgress.Message = Translator.GetString("Waiting for confirmation from client...");
                // Each round pulses the dialog for about 2 s, waking every 100 ms and leaving
                // early on cancel, then asks for the status. Rounds repeat while the reply is
                // well-formed, its ResultCode is neither "0" nor "1032", the 120 s deadline has
                // not passed and no cancel has come. A first query that answers ResultCode "0"
                // ends the loop after one round and marks the payment CONFIRMED.
                DateTime endTimeout = DateTime.Now.AddSeconds(120);

                do
                {
                    DateTime endTimeout2 = DateTime.Now.AddSeconds(2);
                    do
                    {
                        dlgProgress.PulseCallback();
                    } while (endTimeout2 > DateTime.Now && !cancelEvent.WaitOne(100));
                    response = GetPaymentStatusRequest(checkoutId, cancelEvent, dlgProgress.PulseCallback);
                } while (response != null && response.ErrorCode == "0" && response.Data != null && response.Data.TryGetValue("ResultCode", out resultCode) && resultCode != "0" && resultCode != "1032" && endTimeout > DateTime.Now && !cancelEvent.WaitOne(100));

                // Only the last status reply sets errorCode, and a reply with ErrorCode "0" leaves
                // it as "Unknown".
                if (response == null)
                    errorCode = "Unknown";
                else if (response.ErrorCode != "0")
                    errorCode = response.ErrorCode;

                // If the payment was succesful
                if (resultCode == "0")
                    payment.TransactionNumber = "CONFIRMED" + checkoutId;
            }
            else if (response == null)
                errorCode = "Unknown";
            else if (response.ErrorCode != "0")
                errorCode = response.ErrorCode;
        }
        finally { dlgProgress.Dispose(); }
        
            // If the payment was not succesful
        if (resultCode != "0")
        {
            // A set event here means the user cancelled. The follow-up status query gets null for
            // the event and the callback because the dialog is already disposed, so the call
            // blocks until the request finishes or fails.
            if (cancelEvent.WaitOne(1))
            {
                BusinessDomain.FeedbackProvider.TrackEvent(FeedbackProvider.EventCategory_Payment, "mpesa", FeedbackProvider.EventAction_Cancelled);

                // Perform a Transaction Status Query.
                StatusQueryRequest(checkoutId, null, null);
            }
            else
            {
                // Failures that are not cancels, including a polling run that reaches its
                // deadline, are reported with the last error code.
                BusinessDomain.FeedbackProvider.TrackEvent(FeedbackProvider.EventCategory_Payment, "mpesa", "Error " + errorCode);

                PaymentUIController.Controller.ShowWarningMessage(() => string.Format(Translator.GetString("M-PESA Payment failed. Reason: {0}"), errorCode), ErrorSeverity.Warning);
            }
            return PaymentProcessorResult.Error;
        }

        PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("M-PESA payment completed successfully."), ErrorSeverity.Information);
        return PaymentProcessorResult.Success;
	}

	/// <summary>
	/// Sends the push request and returns the parsed reply. It returns null on cancel or on any
	/// exception, which ProcessPayment reports as "Unknown".
	/// </summary>
	ErrorResponse StkPush(Payment payment, ManualResetEvent cancelEvent, Action onTimerCallback)
	{
		try
		{
			using (HttpClient httpClient = new HttpClient())
            {
                HttpRequestMessage requestMessage = new HttpRequestMessage(
				 HttpMethod.Post,
					new Uri("https://api.safaricom.co.ke/mpesa/stkpush/v1/processrequest")
				);

                // Amount is the quantity scaled by 100 (12.5 becomes 1250), written in invariant
                // culture. CreateSignature signs these values in the order they appear here.
                KeyValuePair<string, string>[] pairs = new[]
				{
					new KeyValuePair<string, string>("Timestamp", DateTime.Now.ToString("yyyyMMddHHmmss")),
					new KeyValuePair<string, string>("Amount", (payment.Quantity * 100).ToString(CultureInfo.InvariantCulture)),
					new KeyValuePair<string, string>("Terminal", (string)connectParams[PaymentProcessorParameters.MerchantId])
				};

				requestMessage.Content = new FormUrlEncodedContent(pairs);
				CreateSignature(requestMessage, pairs);

				Task<HttpResponseMessage> task = httpClient.SendAsync(requestMessage);
				// The wait runs in 100 ms slices, so a cancel is noticed within about that time.
				// On cancel the pending request is dropped and null is returned; otherwise the
				// progress callback is pulsed. The body read below is waited on the same way.
				while (!task.Wait(100))
				{
					if (cancelEvent != null && cancelEvent.WaitOne(1))
					{
						httpClient.CancelPendingRequests();
						return null;
					}

					if (onTimerCallback != null)
						onTimerCallback();
				}

				Task<string> taskResult = task.Result.Content.ReadAsStringAsync();
				while (!taskResult.Wait(100))
				{
					if (cancelEvent != null && cancelEvent.WaitOne(1))
					{
						httpClient.CancelPendingRequests();
						return null;
					}

					if (onTimerCallback != null)
						onTimerCallback();
				}

				return ProcessPaymentResponse(pairs, taskResult.Result);
			}
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
			return null;
		}
    }

    /// <summary>
    /// Sends a GET with the checkout id in the path and no body. Its single pair has a null key, so
    /// only the id is signed, giving the string TerminalId|id.
    /// </summary>
    ErrorResponse GetPaymentStatusRequest(string transactionId, ManualResetEvent cancelEvent, Action onTimerCallback)
    {
        try
        {
            using (HttpClient httpClient = new HttpClient())
            {
                HttpRequestMessage requestMessage = new HttpRequestMessage(
                 HttpMethod.Get,
                    new Uri("https://api.safaricom.co.ke/mpesa/stkpushquery/v1/query/" + transactionId)
                );

                KeyValuePair<string, string>[] pairs = new[]
                {
					new KeyValuePair<string, string>(null, transactionId)
				};

                CreateSignature(requestMessage, pairs);

                Task<HttpResponseMessage> task = httpClient.SendAsync(requestMessage);
                while (!task.Wait(100))
                {
                    if (cancelEvent != null && cancelEvent.WaitOne(1))
                    {
                        httpClient.CancelPendingRequests();
                        return null;
                    }

                    if (onTimerCallback != null)
                        onTimerCallback();
                }

                Task<string> taskResult = task.Result.Content.ReadAsStringAsync();
                while (!taskResult.Wait(100))
                {
                    if (cancelEvent != null && cancelEvent.WaitOne(1))
                    {
                        httpClient.CancelPendingRequests();
                        return null;
                    }

                    if (onTimerCallback != null)
                        onTimerCallback();
                }

                return ProcessPaymentResponse(pairs, taskResult.Result);
            }
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
            return null;
        }
    }

    /// <summary>
    /// Posts the checkout id as a form field to the transaction status endpoint, with the same
    /// wait, cancel and error handling as StkPush. Null arguments simply skip the cancel check and
    /// the pulse.
    /// </summary>
    ErrorResponse StatusQueryRequest(string transactionId, ManualResetEvent cancelEvent, Action onTimerCallback)
    {
        try
        {
            using (HttpClient httpClient = new HttpClient())
            {
                HttpRequestMessage requestMessage = new HttpRequestMessage(
                 HttpMethod.Post,
                    new Uri("https://api.safaricom.co.ke/mpesa/transactionstatus/v1/query")
                );

                KeyValuePair<string, string>[] pairs = new[]
				{
					new KeyValuePair<string, string>("CheckoutRequestID", transactionId)
				};

                requestMessage.Content = new FormUrlEncodedContent(pairs);
                CreateSignature(requestMessage, pairs);

                Task<HttpResponseMessage> task = httpClient.SendAsync(requestMessage);
                while (!task.Wait(100))
                {
                    if (cancelEvent != null && cancelEvent.WaitOne(1))
                    {
                        httpClient.CancelPendingRequests();
                        return null;
                    }

                    if (onTimerCallback != null)
                        onTimerCallback();
                }

                Task<string> taskResult = task.Result.Content.ReadAsStringAsync();
                while (!taskResult.Wait(100))
                {
                    if (cancelEvent != null && cancelEvent.WaitOne(1))
                    {
                        httpClient.CancelPendingRequests();
                        return null;
                    }

                    if (onTimerCallback != null)
                        onTimerCallback();
                }

                return ProcessPaymentResponse(pairs, taskResult.Result);
            }
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
            return null;
        }
    }

    /// <summary>
    /// Acts only on bank payments whose TransactionNumber starts with CONFIRMED, and sends the id
    /// after that prefix for reversal.
    /// </summary>
    public override PaymentProcessorResult PaymentDeleting(Payment payment)
	{
		if (payment == null || payment.Mode != PaymentMode.Bank || payment.TransactionNumber == null || !payment.TransactionNumber.StartsWith("CONFIRMED"))
			return PaymentProcessorResult.Continue;

		if (CheckLicense())
			return PaymentProcessorResult.Continue;

		BusinessDomain.FeedbackProvider.TrackEvent(FeedbackProvider.EventCategory_Payment, "mpesa", FeedbackProvider.EventAction_Deleted);

		string transactionId = payment.TransactionNumber.Substring("CONFIRMED".Length);
        ManualResetEvent cancelEvent = new ManualResetEvent(false);
        // This starts non-zero, so any reply without ResultCode "0" is a failure. Unlike
        // ProcessPayment there is no separate cancel branch, so a cancel returns null and is
        // reported as "Unknown".
        string reversalResult = "1032";
        string reversalErrorCode = "Unknown";

        using (MessageProgress dlgProgress = new MessageProgress(Translator.GetString("Reverting M-PESA payment...")))
		{
            dlgProgress.Message = Translator.GetString("Processing M-PESA payment. Please wait...");
			dlgProgress.Response += delegate { cancelEvent.Set(); };
			dlgProgress.Show();

            ErrorResponse response = ReversalRequest(transactionId, cancelEvent, dlgProgress.PulseCallback);

            // Success needs ErrorCode "0", a CheckoutRequestID and ResultCode "0". TryGetValue
            // overwrites transactionId with the returned id, which is then stored with the PENDING
            // prefix. A reply with ErrorCode "0" but ResultCode "1" fails with reason "Unknown".
            if (response != null && response.ErrorCode == "0" && response.Data != null && response.Data.TryGetValue("CheckoutRequestID", out transactionId) &&
                response.Data.TryGetValue("ResultCode", out reversalResult) && reversalResult == "0")
            {
                payment.TransactionNumber = "PENDING" + transactionId;
            }
            else if (response == null)
                reversalErrorCode = "Unknown";
            else if (response.ErrorCode != "0")
                reversalErrorCode = response.ErrorCode;
        }

        if (reversalResult != "0")
        {
            BusinessDomain.FeedbackProvider.TrackEvent(FeedbackProvider.EventCategory_Payment, "mpesa", "Error " + reversalErrorCode);

            PaymentUIController.Controller.ShowWarningMessage(() => string.Format(Translator.GetString("M-PESA payment reversal failed. Reason: {0}"), reversalErrorCode), ErrorSeverity.Warning);

            return PaymentProcessorResult.Error;
        }

		return PaymentProcessorResult.Success;
	}

    /// <summary>
    /// Uses the same request pattern as StatusQueryRequest, posted to the reversal endpoint.
    /// </summary>
    ErrorResponse ReversalRequest(string transactionId, ManualResetEvent cancelEvent, Action onTimerCallback)
    {
        try
        {
            using (HttpClient httpClient = new HttpClient())
            {
                HttpRequestMessage requestMessage = new HttpRequestMessage(
                    HttpMethod.Post,
                    new Uri("https://api.safaricom.co.ke/mpesa/reversal/v1/request")
                );

                KeyValuePair<string, string>[] pairs = new[]
                {
                    new KeyValuePair<string, string>("CheckoutRequestID", transactionId)
                };

                requestMessage.Content = new FormUrlEncodedContent(pairs);
                CreateSignature(requestMessage, pairs);

                Task<HttpResponseMessage> task = httpClient.SendAsync(requestMessage);
                while (!task.Wait(100))
                {
                    if (cancelEvent != null && cancelEvent.WaitOne(1))
                    {
                        httpClient.CancelPendingRequests();
                        return null;
                    }

                    if (onTimerCallback != null)
                        onTimerCallback();
                }

                Task<string> taskResult = task.Result.Content.ReadAsStringAsync();
                while (!taskResult.Wait(100))
                {
                    if (cancelEvent != null && cancelEvent.WaitOne(1))
                    {
                        httpClient.CancelPendingRequests();
                        return null;
                    }

                    if (onTimerCallback != null)
                        onTimerCallback();
                }

                return ProcessPaymentResponse(pairs, taskResult.Result);
            }
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
            return null;
        }
    }

    /// <summary>
    /// The signed string is TerminalId followed by each pair value, each after a |, with keys left
    /// out. For example, TerminalId "u" with values T, A and M gives "u|T|A|M". Its MD5 hash, as
    /// text from Str.ToString and lower-cased, is joined to KeyToken with | and sent Base64-encoded
    /// under the Shared scheme.
    /// </summary>
    void CreateSignature(HttpRequestMessage requestMessage, KeyValuePair<string, string>[] pairs)
    {
        StringBuilder sb = new StringBuilder((string)connectParams[PaymentProcessorParameters.TerminalId]);
        foreach (KeyValuePair<string, string> pair in pairs)
        {
            sb.Append("|");
            sb.Append(pair.Value);
        }

        using (System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
            string value = Str.ToString(hash, "X", false).ToLower();
            byte[] credentialBytes = Encoding.UTF8.GetBytes((string)connectParams[PaymentProcessorParameters.KeyToken] + "|" + value);
            requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Shared", Convert.ToBase64String(credentialBytes));
        }
    }

    /// <summary>
    /// Deserializes the body as ErrorResponse and always returns it unchanged. On ErrorCode "401"
    /// it rebuilds the same signed string and hash as CreateSignature and logs them as a warning. A
    /// body that deserializes to null throws on the ErrorCode check, and the calling helper's catch
    /// turns that into null.
    /// </summary>
    ErrorResponse ProcessPaymentResponse(KeyValuePair<string, string>[] pairs, string responseText)
    {
        ErrorResponse response = JsonConvert.DeserializeObject<ErrorResponse>(responseText);
        if (response.ErrorCode == "401")
        {
            StringBuilder sb = new StringBuilder((string)connectParams[PaymentProcessorParameters.TerminalId]);
            foreach (KeyValuePair<string, string> pair in pairs)
            {
                sb.Append("|");
                sb.Append(pair.Value);
            }

            using (System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
                string value = Str.ToString(hash, "X", false).ToLower();
                byte[] credentialBytes = Encoding.UTF8.GetBytes((string)connectParams[PaymentProcessorParameters.KeyToken] + "|" + value);
                ErrorHandling.LogError("StkPush ValidateMissingReturn, Payload=" + sb.ToString() + ", Hash = " + value + ", Parameters = " + credentialBytes, ErrorSeverity.Warning);
            }
        }

        return response;
    }

    #endregion
}

/// <summary>
/// Describes the JSON shape of push and status replies, mapping each API field name to a property.
/// errorCode and errorMessage use camel-case names, unlike the other fields.
/// </summary>
sealed class MpesaStkResponse
{
    [JsonProperty("ResponseCode")]
    public string ResponseCode { get; set; }

    [JsonProperty("ResponseDescription")]
    public string ResponseDescription { get; set; }

    [JsonProperty("MerchantRequestID")]
    public string MerchantRequestId { get; set; }

    [JsonProperty("CheckoutRequestID")]
    public string CheckoutRequestId { get; set; }

    [JsonProperty("ResultCode")]
    public string ResultCode { get; set; }

    [JsonProperty("ResultDesc")]
    public string ResultDescription { get; set; }

    [JsonProperty("MpesaReceiptNumber")]
    public string MpesaReceiptNumber { get; set; }

    [JsonProperty("errorCode")]
    public string ErrorCode { get; set; }

    [JsonProperty("errorMessage")]
    public string ErrorMessage { get; set; }
}

/// <summary>
/// Holds a token with its timestamp and payment id under the JSON names Token, Timestamp and
/// PaymentId.
/// </summary>
sealed class PaymentTokenRecord
{
    [JsonProperty("Token")]
    public string Token { get; set; }

    [JsonProperty("Timestamp")]
    public DateTime Timestamp { get; set; }

    [JsonProperty("PaymentId")]
    public long PaymentId { get; set; }
}
