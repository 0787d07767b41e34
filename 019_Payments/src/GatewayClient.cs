/*
 * Wraps HTTP calls to a payment gateway and defines the JSON shapes sent to and received from it.
 * Every request goes through CreateRequest, which sets the content type and a header built from
 * the access token. PostString then writes a UTF-8 body, while GetJson sends none. Both rely on
 * ReadResponse, which turns a status of 400 or higher into a logged null. PostJson and GetJson add
 * JSON conversion and turn exceptions into null results, while PostString lets them reach its
 * caller. The nested classes map snake_case JSON keys to properties through JsonProperty
 * attributes.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Data;

internal sealed partial class GatewayClient
{
    /// <summary>
    /// Appended after a resource prefix in a header on every request that CreateRequest builds.
    /// </summary>
    readonly string accessToken;
    /// <summary>
    /// Inserted into the cancel URL; the device id given to each call sits beside it.
    /// </summary>
    readonly string terminalId;

    public GatewayClient(string accessToken, string terminalId)
    {
        this.accessToken = accessToken;
        this.terminalId = terminalId;
    }

    /// <summary>
    /// True only means PostString did not throw, because the response content is never inspected.
    /// Any exception is logged and becomes false, so callers never see it.
    /// </summary>
    public bool CancelTransaction(string deviceId)
    {
        try
        {
            // The URL is built from resource pieces around this client's terminalId and the given
            // deviceId; the body and operation label also come from resources.
            PostString(ResourceStrings.GetLocalizedString(1533592136) + terminalId + ResourceStrings.GetLocalizedString(1533592124) + deviceId + ResourceStrings.GetLocalizedString(1533592472),
                ResourceStrings.GetLocalizedString(1533592425), ResourceStrings.GetLocalizedString(1533592418));
            return true;
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
            return false;
        }
    }

    /// <summary>
    /// Serializes body with Newtonsoft defaults, posts it and deserializes the reply into T. Any
    /// failure in serialization, transport or parsing is logged and yields null, so callers must
    /// treat null as failure.
    /// </summary>
    T PostJson<T>(string url, object body, string operation) where T : class
    {
        try
        {
            string json = JsonConvert.SerializeObject(body);
            return JsonConvert.DeserializeObject<T>(PostString(url, json, operation));
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
            return default(T);
        }
    }

    /// <summary>
    /// Has no try/catch, so network errors propagate, and an HTTP error status reaches the caller
    /// only as a null return from ReadResponse.
    /// </summary>
    string PostString(string url, string body, string operation)
    {
        HttpWebRequest request = CreateRequest(url, ResourceStrings.GetLocalizedString(1533592353));
        // ContentLength counts UTF-8 bytes, not characters: a body of "é" is one char but two
        // bytes. HttpWebRequest needs it set before GetRequestStream for a body that is not
        // chunked.
        byte[] data = Encoding.UTF8.GetBytes(body);
        request.ContentLength = data.Length;
        // Disposing the stream completes the request body before the response is requested.
        using (Stream stream = request.GetRequestStream())
        {
            stream.Write(data, 0, data.Length);
        }

        return ReadResponse(request, operation);
    }

    /// <summary>
    /// Same error contract as PostJson: any exception, including one from parsing, is logged and
    /// yields null.
    /// </summary>
    T GetJson<T>(string url, string operation) where T : class
    {
        try
        {
            HttpWebRequest request = CreateRequest(url, ResourceStrings.GetLocalizedString(1533592372));
            return JsonConvert.DeserializeObject<T>(ReadResponse(request, operation));
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
            return default(T);
        }
    }

    /// <summary>
    /// The whole body is read before the status check so it can be included in the error log.
    /// </summary>
    string ReadResponse(HttpWebRequest request, string operation)
    {
        using (var response = (HttpWebResponse)request.GetResponse())
        using (var reader = new StreamReader(response.GetResponseStream()))
        {
            string content = reader.ReadToEnd();
            // Codes of 400 and above are logged with the operation label, the status and the body,
            // and return null instead of content.
            if ((int)response.StatusCode >= 400)
            {
                ErrorHandling.LogError(string.Format(ResourceStrings.GetLocalizedString(1533592334), operation, response.StatusCode, content), ErrorSeverity.Error);
                return null;
            }

            return content;
        }
    }

    /// <summary>
    /// The content type and header are set for every method, including requests that send no body.
    /// </summary>
    HttpWebRequest CreateRequest(string url, string method)
    {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = method;
        request.ContentType = ResourceStrings.GetLocalizedString(1533571288);
        // The header name and prefix come from resources and the token is appended as is; the
        // processor rejects an empty token before it builds a client.
        request.Headers[ResourceStrings.GetLocalizedString(1533548350)] = ResourceStrings.GetLocalizedString(1533592808) + accessToken;
        return request;
    }

    /// <summary>
    /// Pairs a Money amount with a caller-chosen id, serialized as total_amount and
    /// client_transaction_id.
    /// </summary>
    public sealed class ChargeRequest
    {
        Money totalAmount;
        string clientTransactionId;

        [JsonProperty("total_amount")]
        public Money TotalAmount
        {
            get { return totalAmount; }
            set { totalAmount = value; }
        }

        [JsonProperty("client_transaction_id")]
        public string ClientTransactionId
        {
            get { return clientTransactionId; }
            set { clientTransactionId = value; }
        }
    }

    /// <summary>
    /// Wraps a JSON "items" array of TransactionStatus records; the array stays null if the key is
    /// absent.
    /// </summary>
    public sealed class ItemList
    {
        TransactionStatus[] items;

        [JsonProperty("items")]
        public TransactionStatus[] Items
        {
            get { return items; }
            set { items = value; }
        }
    }

    public sealed class TransactionData
    {
        string clientTransactionId;
        Money totalAmount;

        [JsonProperty("client_transaction_id")]
        public string ClientTransactionId
        {
            get { return clientTransactionId; }
            set { clientTransactionId = value; }
        }

        [JsonProperty("total_amount")]
        public Money TotalAmount
        {
            get { return totalAmount; }
            set { totalAmount = value; }
        }
    }

    /// <summary>
    /// Outer object whose "data" key holds a TransactionData.
    /// </summary>
    public sealed class TransactionEnvelope
    {
        TransactionData data;

        [JsonProperty("data")]
        public TransactionData Data
        {
            get { return data; }
            set { data = value; }
        }
    }

    /// <summary>
    /// Value is a whole number, and MinorUnit travels beside it in the minor_unit field.
    /// </summary>
    public sealed class Money
    {
        long value;
        string currency;
        int minorUnit;

        [JsonProperty("value")]
        public long Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        [JsonProperty("currency")]
        public string Currency
        {
            get { return currency; }
            set { currency = value; }
        }

        [JsonProperty("minor_unit")]
        public int MinorUnit
        {
            get { return minorUnit; }
            set { minorUnit = value; }
        }
    }

    /// <summary>
    /// Unlike Money, Amount here is a decimal, and Timestamp is nullable, so a missing or null
    /// timestamp deserializes to null.
    /// </summary>
    public sealed class TransactionStatus
    {
        string transactionId;
        string clientTransactionId;
        string status;
        string transactionCode;
        decimal amount;
        string currency;
        DateTime? timestamp;
        string cardType;
        string last4Digits;
        string entryMode;

        [JsonProperty("transaction_id")]
        public string TransactionId
        {
            get { return transactionId; }
            set { transactionId = value; }
        }

        [JsonProperty("client_transaction_id")]
        public string ClientTransactionId
        {
            get { return clientTransactionId; }
            set { clientTransactionId = value; }
        }

        [JsonProperty("status")]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        [JsonProperty("transaction_code")]
        public string TransactionCode
        {
            get { return transactionCode; }
            set { transactionCode = value; }
        }

        [JsonProperty("amount")]
        public decimal Amount
        {
            get { return amount; }
            set { amount = value; }
        }

        [JsonProperty("currency")]
        public string Currency
        {
            get { return currency; }
            set { currency = value; }
        }

        [JsonProperty("timestamp")]
        public DateTime? Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        [JsonProperty("card_type")]
        public string CardType
        {
            get { return cardType; }
            set { cardType = value; }
        }

        [JsonProperty("last_4_digits")]
        public string Last4Digits
        {
            get { return last4Digits; }
            set { last4Digits = value; }
        }

        [JsonProperty("entry_mode")]
        public string EntryMode
        {
            get { return entryMode; }
            set { entryMode = value; }
        }

        /// <summary>
        /// Exact, case-sensitive comparison with one resource status. A null Status makes both this
        /// and IsFailed false, which the processor treats as still pending.
        /// </summary>
        public bool IsSuccessful
        {
            get { return Status == ResourceStrings.GetLocalizedString(1533592170); }
        }

        public bool IsFailed
        {
            // Either of two resource statuses counts as failed. Any status matching neither flag
            // keeps the caller polling.
            get { return Status == ResourceStrings.GetLocalizedString(1533592187) || Status == ResourceStrings.GetLocalizedString(1533598375); }
        }
    }

    public sealed class PairingRequest
    {
        string pairingCode;

        [JsonProperty("pairing_code")]
        public string PairingCode
        {
            get { return pairingCode; }
            set { pairingCode = value; }
        }
    }

    /// <summary>
    /// Holds only an id; the processor treats a null reply or a null Id as a failed pairing.
    /// </summary>
    public sealed class IdResponse
    {
        string id;

        [JsonProperty("id")]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
    }
}
