/*
 * Defines the JSON shapes exchanged with the payment terminals, the fixed-layout device messages,
 * and the Cashmatic processor descriptor. StatusMessage and TransactionMessage read ASCII-digit
 * fields from raw device bytes at fixed offsets and write them back out the same way in
 * GetPayloadBytes. CashmaticProcessorDescriptor tells the payment setup UI which settings to show.
 * Its PostRequest helper normalizes the configured endpoint URL, posts a JSON body, and
 * deserializes the reply into the requested type, returning null on any failure. The remaining
 * classes are plain Newtonsoft.Json models whose property names come from their JsonProperty
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Globalization;
using System.Net.Security;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Payments.Processors.Cashmatic.Models;
using Warehouse.Presentation;

/// <summary>
/// Error body with the keys Errorcode, Message and Data. With Newtonsoft defaults, a key missing
/// from the JSON leaves the matching property null.
/// </summary>
internal sealed class ErrorResponse
{
    [JsonProperty("Errorcode")]
    public string ErrorCode { get; set; }
    [JsonProperty("Message")]
    public string Message { get; set; }

    [JsonProperty("Data")]
    public Dictionary<string, string> Data { get; set; }
}

/// <summary>
/// A status code carried as two ASCII decimal digits after a fixed leading byte.
/// </summary>
internal sealed class StatusMessage : DeviceCommand
{
    private int statusCode;

    /// <summary>
    /// Needs at least 4 bytes, with bytes 2 and 3 being ASCII digits; for the digits '4' and '2'
    /// this gives (52-48)*10 + (50-48) = 42.
    /// </summary>
    public StatusMessage(byte[] data)
    {
        SetStatusCode((data[2] - 48) * 10);
        SetStatusCode(GetStatusCode() + (data[3] - 48));
    }
    public StatusMessage(int code) => SetStatusCode(code);

    public int GetStatusCode() => statusCode;
    public void SetStatusCode(int value) => statusCode = value;

    /// <summary>
    /// Writes the code back as two ASCII digits, so only the last two digits survive: 42 becomes
    /// '4','2' and 123 becomes '2','3'.
    /// </summary>
    protected override byte[] GetPayloadBytes()
        => new[] { (byte)49, (byte)((byte)(GetStatusCode() / 10 % 10) + 48), (byte)((byte)(GetStatusCode() % 10) + 48) };

    public override string ToString() => string.Format("definitions [{0}]", GetStatusCode());
}
/// <summary>
/// Card transaction result model. Amounts are ints and the card data fields are kept as the strings
/// the terminal sends.
/// </summary>
internal sealed class TransactionResponse2
{
    [Newtonsoft.Json.JsonProperty("operationId")]
    public string OperationId { get; set; }
    [Newtonsoft.Json.JsonProperty("amountAuthorized")]
    public int AmountAuthorized { get; set; }
    [Newtonsoft.Json.JsonProperty("documentNr")]
    public string DocumentNumber { get; set; }
    [Newtonsoft.Json.JsonProperty("cryptogram")]
    public string Cryptogram { get; set; }
    [Newtonsoft.Json.JsonProperty("authCode")]
    public string AuthCode { get; set; }
    [Newtonsoft.Json.JsonProperty("RRN")]
    public string RetrievalReferenceNumber { get; set; }
    [Newtonsoft.Json.JsonProperty("STAN")]
    public string SystemTraceAuditNumber { get; set; }
    [Newtonsoft.Json.JsonProperty("cardType")]
    public string CardType { get; set; }
    [Newtonsoft.Json.JsonProperty("amountAdditional")]
    public List<PaymentAmount> AdditionalAmounts { get; set; }
    [Newtonsoft.Json.JsonProperty("text")]
    public string Text { get; set; }
    [Newtonsoft.Json.JsonProperty("state")]
    public string State { get; set; }
    [Newtonsoft.Json.JsonProperty("authorizationState")]
    public string AuthorizationState { get; set; }
    [Newtonsoft.Json.JsonProperty("cardName")]
    public string CardName { get; set; }
    [Newtonsoft.Json.JsonProperty("APN")]
    public string ApplicationPreferredName { get; set; }
    [Newtonsoft.Json.JsonProperty("AID")]
    public string ApplicationIdentifier { get; set; }
    [Newtonsoft.Json.JsonProperty("CVMApplied")]
    public List<string> CvmApplied { get; set; }
    [Newtonsoft.Json.JsonProperty("authCenterName")]
    public string AuthCenterName { get; set; }
    [Newtonsoft.Json.JsonProperty("tranSourceMedia")]
    public string TransactionSourceMedia { get; set; }
    [Newtonsoft.Json.JsonProperty("PAN")]
    public string PrimaryAccountNumber { get; set; }
    [Newtonsoft.Json.JsonProperty("DCCResult")]
    public string DccResult { get; set; }
    [Newtonsoft.Json.JsonProperty("transactionStatus")]
    public string TransactionStatus { get; set; }
    [Newtonsoft.Json.JsonProperty("authorisationId")]
    public string AuthorisationId { get; set; }
}
/// <summary>
/// A transaction message holding a two-digit sequence number, a raw status byte cast to
/// MessageKind2, and a numeric result code.
/// </summary>
internal sealed class TransactionMessage : DeviceCommand
{
    private int sequenceNumber;
    private MessageKind2 status;
    private int resultCode;

    public TransactionMessage() { }

    /// <summary>
    /// Needs at least 24 bytes: the sequence digits sit at offsets 2 and 3, the status at offset 4,
    /// and the result code in the four ASCII characters at offsets 20 to 23.
    /// </summary>
    public TransactionMessage(byte[] data)
    {
        SetSequenceNumber((data[2] - 48) * 10);
        SetSequenceNumber(GetSequenceNumber() + (data[3] - 48));
        SetStatus((MessageKind2)data[4]);

        // If those four characters do not parse as an int, TryParse sets resultCode to 0 and no
        // error is raised.
        int.TryParse(Encoding.ASCII.GetString(data, 20, 4), out resultCode);
    }

    public int GetSequenceNumber() => sequenceNumber;
    public void SetSequenceNumber(int value) => sequenceNumber = value;

    public MessageKind2 GetStatus() => status;
    public void SetStatus(MessageKind2 value) => status = value;

    public int GetResultCode() => resultCode;
    public void SetResultCode(int value) => resultCode = value;

    /// <summary>
    /// Outgoing layout: a fixed leading byte, two sequence digits (sequence 7 gives '0','7'), the
    /// status byte, then the result code as invariant-culture text passed through Str.PadOrTrimLeft
    /// with width 4 and fill '0'.
    /// </summary>
    protected override byte[] GetPayloadBytes()
    {
        var result = new List<byte> { (byte)73, (byte)(GetSequenceNumber() / 10 % 10 + 48), (byte)((byte)(GetSequenceNumber() % 10) + 48), (byte)GetStatus() };
        result.AddRange(Encoding.ASCII.GetBytes(Str.PadOrTrimLeft(resultCode.ToString(CultureInfo.InvariantCulture), 4, '0')));
        return result.ToArray();
    }
    public override string ToString() => string.Format("[{0} {1} {2}]", GetSequenceNumber(), GetStatus(), resultCode);
}
/// <summary>
/// Registered through the Mono.Addins extension path for payment processors. The Uses* flags and
/// labels choose which connection fields the setup UI shows; the merchant key field is labelled
/// "Terminal".
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed class CashmaticProcessorDescriptor : LicensedProcessorBase
{
    public override bool IsSelectable => true;

    public override string TypeName => "Cashmatic";
    public override string DisplayTypeName => "Cashmatic";

    public override bool UsesPaymentType => true;

    public override bool UsesMerchantId => true;
    public override string MerchantIdLabel => "Merchant";

    public override bool UsesMerchantKey => true;
    public override string MerchantKeyLabel => "Terminal";

    public override bool UsesEndpointUrl => true;
    public override string EndpointUrlLabel => "Endpoint URL";

    /// <summary>
    /// A null response or an empty message gives the translated generic text, with "?" as the code
    /// when the response itself is null. Otherwise the terminal's message and code are placed into
    /// the format string.
    /// </summary>
    private static string GetErrorMessage(ResponseBase response)
    {
        return string.IsNullOrEmpty(response?.Message)
            ? Translator.GetString("The Cashmatic card terminal was unable to complete the operation") + ", error code: " + (response?.Code.ToString() ?? "?")
            : string.Format("The Cashmatic card terminal was unable to complete the operation. {0}, error code: {1}", response.Message, response.Code);
    }
    /// <summary>
    /// Blocks the calling thread on .Result for both the POST and the body read. Any exception is
    /// logged at low severity and turns into a null result, so callers must check for null.
    /// </summary>
    private T PostRequest<T>(HttpClient httpClient, string method, object data) where T : class
    {
        try
        {
            var endpointUrl = (string)connectParams[PaymentProcessorParameters.EndpointURL];
            if (endpointUrl.EndsWith("/"))
            {
                endpointUrl = endpointUrl.TrimEnd('/');
            }
            // Contains matches "api/v2" anywhere in the URL, so a URL that already has it is left
            // as it is.
            if (!endpointUrl.Contains("api/v2"))
            {
                endpointUrl += "/api/v2";
            }
            if (!endpointUrl.StartsWith("http://") && !endpointUrl.StartsWith("https://"))
            {
                endpointUrl = "http://" + endpointUrl;
            }

            // A null data argument sends the POST with no body. Otherwise the object is serialized
            // to UTF-8 JSON.
            var response = httpClient.PostAsync(
                endpointUrl + "/" + method,
                data == null ? null : new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json")
            ).Result;
            // The HTTP status code is not inspected; whatever body comes back is deserialized into
            // T.
            return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, null, ErrorSeverity.Low);
            return null;
        }
    }
}

internal sealed class PropertiesEnvelope5 : EventEnvelope
{
    [Newtonsoft.Json.JsonProperty("properties")]
    public CardReadResult Properties { get; set; }
}

internal sealed class SelectionPayload
{
    [Newtonsoft.Json.JsonProperty("selectedValue")]
    public string SelectedValue { get; set; }
}
/// <summary>
/// Status query with the short code, password, timestamp and checkout request ID, serialized under
/// the exact key casing in its attributes.
/// </summary>
internal sealed class StkPushQuery
{
    [Newtonsoft.Json.JsonProperty("BusinessShortCode")]
    public string BusinessShortCode { get; set; }
    [Newtonsoft.Json.JsonProperty("Password")]
    public string Password { get; set; }
    [Newtonsoft.Json.JsonProperty("Timestamp")]
    public string Timestamp { get; set; }
    [Newtonsoft.Json.JsonProperty("CheckoutRequestID")]
    public string CheckoutRequestId { get; set; }
}
