/*
 * Links the point of sale to a hotel system over a web API. It searches rooms and guests, events
 * or companies and turns each hit into a CustomerRecord, then posts a sale's bill to the item the
 * user picked. Search results carry codes prefixed "R:" for a folio, "P:" for an event and "T:"
 * for a company, and ConfirmTransaction reads that prefix back to choose what the bill is charged
 * to. Both API helpers build the address from the add-in's access key and secret and expect a JSON
 * wrapper holding an Error code and a Result. They log failures and return null or false.
 * Mono.Addins registers the class as a payment processor extension.
 */
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.AdvancedOperations.Business.Operations;
using Mono.Addins;
using System.Net;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using Warehouse.AdvancedOperations.HotelLink;
using System;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

[Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed partial class CreatoSolutionsHotelLinkProvider : HotelLinkPaymentProcessor
{
    public override string TypeName => "HOTEL_LINK";

    public override string DisplayTypeName => "CREATO";

    public override HotelLinkType GetLinkType() => HotelLinkType.CreatoSolutions;

    public override bool UsesCommunicationKey => true;

    public override string CommunicationKeyLabel => "Access key";

    public override bool UsesCommunicationSecret => true;

    public override string CommunicationSecretLabel => "Secret key";

    /// <summary>
    /// The four search kinds offered; Room and Guest share one endpoint in SearchReservations.
    /// </summary>
    protected override HotelReservationSearchType[] GetSearchTypes() => new[]
    {
        HotelReservationSearchType.Room,
        HotelReservationSearchType.Guest,
        HotelReservationSearchType.Event,
        HotelReservationSearchType.Company
    };

    protected override CustomerRecord[] SearchReservations(string searchCriteria, HotelReservationSearchType reservationSearchType)
    {
        // Blank or whitespace-only text returns no results without calling the API.
        if (string.IsNullOrWhiteSpace(searchCriteria)) return Array.Empty<CustomerRecord>();

        // The text is trimmed and URL-encoded here because the Find methods append it to the query
        // string as is; for example "Ann Lee" becomes "Ann+Lee".
        string escapedSearchCriteria = WebUtility.UrlEncode(searchCriteria.Trim());

        switch (reservationSearchType)
        {
            case HotelReservationSearchType.Room:
            case HotelReservationSearchType.Guest:
                return FindByRoomOrGuest(escapedSearchCriteria);
            case HotelReservationSearchType.Event:
                return FindByEvent(escapedSearchCriteria);
            case HotelReservationSearchType.Company:
                return FindByCompany(escapedSearchCriteria);
            // Any other search kind yields no results.
            default:
                return Array.Empty<CustomerRecord>();
        }
    }

    private static CustomerRecord CreateResult(GuestInfo reservation)
    {
        // The guest text is split at the first space: "Ann Lee" gives first name "Ann" and last
        // name "Lee", and a single word leaves the last name empty.
        SplitReservationNumberAndCompanyCode(reservation.Guest, out string firstName, out string lastName);

        var suggestion = new CustomerRecord();
        // "R:" plus the folio is the code ConfirmTransaction later reads back; the room goes into
        // the description.
        suggestion.SetCode("R:" + reservation.Folio);
        suggestion.SetDescription(reservation.Room);
        suggestion.SetFirstName(firstName);
        suggestion.SetLastName(lastName);
        suggestion.SetIsActive(true);

        return suggestion;
    }

    private static CustomerRecord CreateResult(EventReportFilter reservation)
    {
        // Builds the event name followed, in parentheses, by the company and the from/to text
        // joined by an en dash. Example: name "Gala", company "Acme" and no dates give "Gala
        // (Acme)". The result is stored in the record's email field under a "P:" code.
        string roomNumber = reservation.EventName ?? string.Empty;
        var roomParts = new List<string>();
        if (!string.IsNullOrWhiteSpace(reservation.Company)) roomParts.Add(reservation.Company);
        if (!string.IsNullOrWhiteSpace(reservation.FromDate) || !string.IsNullOrWhiteSpace(reservation.ToDate)) roomParts.Add((reservation.FromDate ?? string.Empty) + " " + (reservation.ToDate ?? string.Empty));
        if (roomParts.Count > 0) roomNumber = roomNumber + " (" + string.Join(" – ", roomParts) + ")";

        var suggestion = new CustomerRecord();
        suggestion.SetCode("P:" + reservation.IdEvent);
        suggestion.SetEmail(roomNumber);
        suggestion.SetIsActive(true);

        return suggestion;
    }

    private static CustomerRecord CreateResult(CompanyInfo reservation)
    {
        // Builds the company name followed, in parentheses, by the registration and VAT numbers
        // joined by " - ". Example: "Acme" with "111" and "222" gives "Acme (111 - 222)", and with
        // neither number it stays "Acme". The result is stored in the phone field under a "T:"
        // code.
        string roomNumber = reservation.CompanyName ?? string.Empty;
        var roomParts = new List<string>();
        if (!string.IsNullOrWhiteSpace(reservation.CompanyRegistrationNumber)) roomParts.Add(reservation.CompanyRegistrationNumber);
        if (!string.IsNullOrWhiteSpace(reservation.VatNumber)) roomParts.Add(reservation.VatNumber);
        if (roomParts.Count > 0) roomNumber = roomNumber + " (" + string.Join(" - ", roomParts) + ")";

        var suggestion = new CustomerRecord();
        suggestion.SetCode("T:" + reservation.IdCompany);
        suggestion.SetPhone(roomNumber);
        suggestion.SetIsActive(true);

        return suggestion;
    }

    /// <summary>
    /// A null response from CallApi, or a null list in it, yields an empty array instead of
    /// failing.
    /// </summary>
    private static CustomerRecord[] FindByRoomOrGuest(string term) =>
        (CallApi<RoomList>("rooms&search=" + term)?.Rooms ?? new List<GuestInfo>()).Select(CreateResult).ToArray();

    private static CustomerRecord[] FindByEvent(string term) =>
        (CallApi<EventsDocument>("events&search=" + term)?.Events ?? new List<EventReportFilter>()).Select(CreateResult).ToArray();

    private static CustomerRecord[] FindByCompany(string term) =>
        (CallApi<CompaniesRequest>("companies&search=" + term)?.Companies ?? new List<CompanyInfo>()).Select(CreateResult).ToArray();

    /// <summary>
    /// The bill posted for the sale: what it is charged to (a folio, an event or a company), the
    /// internal id and the sale's lines; null for a sale with no lines.
    /// </summary>
    private static Dictionary<string, object> CreateBodyFor(Sale sale, string internalId, string paymentType, string paymentValue)
    {
        // A sale with no lines yields null, which makes ConfirmTransaction return false without
        // posting.
        if (sale.Details.Count == 0) return null;

        return new Dictionary<string, object>
        {
            { "Type", paymentType },
            { "Value", paymentValue },
            { "InternalId", internalId },
            { "Total", sale.TotalPlusVAT },
            { "Items", ProcessSaleDetails(sale, Location.Cache.GetById(sale.LocationId)?.Name ?? string.Empty) }
        };
    }

    private static void SplitReservationNumberAndCompanyCode(string reservationNumber, out string parsedReservationNumber, out string companyCode)
    {
        parsedReservationNumber = string.Empty;
        companyCode = string.Empty;

        // Null or blank input leaves both outputs empty.
        if (string.IsNullOrWhiteSpace(reservationNumber)) return;

        // At most two parts: the first word of the trimmed text, then the rest of it.
        string[] parts = reservationNumber.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);

        parsedReservationNumber = parts[0];
        if (parts.Length > 1)
        {
            companyCode = parts[1];
        }
    }

    protected override bool ConfirmTransaction(Payment payment, string hotelLinkPaymentId, string hotelLinkPaymentType)
    {
        // The sale comes from the payment's parent operation, or is loaded by id when the payment
        // belongs to a sales invoice or cash sale; in any other case without a parent sale the
        // method returns false.
        Sale sale = payment.ParentOperation as Sale;
        if (sale == null && payment.OperationId > 0)
        {
            if (payment.OperationType == OperationType.SalesInvoice || payment.OperationType == OperationType.CashSale)
            {
                sale = Sale.GetById(payment.OperationId);
            }
        }

        if (sale == null) return false;

        const string reservationPrefix = "R:";
        const string paymentPrefix = "P:";
        const string tipPrefix = "T:";

        // When code does not have a valid prefix it is expected to be a reservation number
        string requestedPaymentType;
        string paymentValue;
        // Examples: "R:15" charges reservation "15", "P:42" charges event value "42", "T:7"
        // charges company value "7", and "1015" with no known prefix charges reservation "1015".
        if (hotelLinkPaymentId.StartsWith(reservationPrefix))
        {
            requestedPaymentType = reservationPrefix;
            paymentValue = hotelLinkPaymentId.Substring(paymentPrefix.Length);
        }
        else if (hotelLinkPaymentId.StartsWith(paymentPrefix))
        {
            requestedPaymentType = paymentPrefix;
            paymentValue = hotelLinkPaymentId.Substring(paymentPrefix.Length);
        }
        else if (hotelLinkPaymentId.StartsWith(tipPrefix))
        {
            requestedPaymentType = tipPrefix;
            paymentValue = hotelLinkPaymentId.Substring(tipPrefix.Length);
        }
        else
        {
            requestedPaymentType = reservationPrefix;
            paymentValue = hotelLinkPaymentId;
        }

        string locationName = Location.Cache.GetById(sale.LocationId)?.Name ?? string.Empty;

        // The internal id sent with the bill names the sale id and its location, using a pattern
        // that Translator may localize.
        var internalId = string.Format(Translator.GetString("Created by Warehouse on {0} - {1}"), sale.Id, locationName);

        Dictionary<string, object> body = CreateBodyFor(sale, internalId, requestedPaymentType, paymentValue);
        if (body == null) return false;

        // A failed post leaves the payment untouched and returns false.
        if (!CallApi("billing", body)) return false;

        // Only after the hotel system accepts the bill is the transaction number set, to a
        // resolved prefix plus the full picked code, and the payment committed.
        payment.TransactionNumber = StringResolver.ResolveString(-1290986567) + hotelLinkPaymentId;
        payment.CommitChanges(true);
        payment.ParentOperation = sale;

        return true;
    }

    private static List<object> ProcessSaleDetails(Sale sale, string saleLocationName)
    {
        var mappedSaleDetails = new List<object>();
        foreach (SaleDetail saleDetail in sale.Details)
        {
            // An item missing from the cache gives group id -1, and a group missing from the cache
            // gives an empty group name.
            ItemsGroup group = ItemsGroup.Cache.GetById(Item.Cache.GetById(saleDetail.ItemId)?.GroupId ?? -1);
            mappedSaleDetails.Add(new Dictionary<string, object>
            {
                { "GroupName", group?.Name ?? string.Empty },
                { "FriendlyName", saleDetail.ItemName },
                { "Qty", saleDetail.Quantity },
                { "Unit", saleDetail.PriceOutPlusVAT },
                { "Amount", saleDetail.TotalPlusVAT },
                { "Vat", saleDetail.VatPercent },
                { "Barcode", saleLocationName },
                { "BarcodeType", "CODE128-B" },
            });
        }

        return mappedSaleDetails;
    }

    private static T CallApi<T>(string relativeApiAddress) where T : ContentBlock
    {
        // ORs TLS 1.2 into the process-wide ServicePointManager setting and keeps any protocols
        // already enabled.
        System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

        try
        {
            var addin = HotelLinkConfiguration.Addin;

            var request = (HttpWebRequest)WebRequest.Create(CreateUrl(addin.AccessSecret, addin.AccessKey, relativeApiAddress));
            request.Method = "GET";
            request.Accept = "application/json";
            request.UserAgent = "Warehouse";

            using (var response = request.GetResponse())
            using (var responseDataStream = response.GetResponseStream())
            using (var responseReader = new StreamReader(responseDataStream ?? Stream.Null, System.Text.Encoding.UTF8))
            {
                // In the JSON wrapper, Error 0 means success and Result holds the payload; on any
                // other Error value, Result's Text is logged when present.
                var responseError = JsonConvert.DeserializeObject<JsonResponse<T>>(responseReader.ReadToEnd());
                if (responseError == null) return default(T);
                if (responseError.Error == 0) return responseError.Result;

                if (!string.IsNullOrWhiteSpace(responseError.Result?.Text))
                    ErrorHandling.LogError("HOTEL LINK ERROR: " + responseError.Result.Text);

                return default(T);
            }
        }
        catch (Exception ex)
        {
            // Network errors, HTTP error statuses and JSON failures all end here: they are logged
            // and default is returned, which the Find methods turn into an empty list.
            ErrorHandling.LogException(ex);
            return default(T);
        }
    }

    private static bool CallApi(string relativeApiAddress, Dictionary<string, object> body)
    {
        System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

        try
        {
            var addin = HotelLinkConfiguration.Addin;

            var request = (HttpWebRequest)WebRequest.Create(CreateUrl(addin.AccessSecret, addin.AccessKey, relativeApiAddress));
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Accept = "application/json";
            request.UserAgent = "Warehouse";

            // The body goes out as a single form field "data", whose value is the URL-encoded JSON
            // of the dictionary.
            var data = $"data={WebUtility.UrlEncode(JsonConvert.SerializeObject(body))}";
            var byteArray = System.Text.Encoding.UTF8.GetBytes(data);

            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(byteArray, 0, byteArray.Length);
            }

            using (var response = request.GetResponse())
            using (var responseDataStream = response.GetResponseStream())
            using (var responseReader = new StreamReader(responseDataStream ?? Stream.Null, System.Text.Encoding.UTF8))
            {
                var resultObject = JsonConvert.DeserializeObject<JsonResponse<ContentBlock>>(responseReader.ReadToEnd());
                // Success only when a wrapper was parsed and its Error is 0.
                if (resultObject != null && resultObject.Error == 0)
                    return true;

                string errorMessage = resultObject?.Result?.Text;
                // An error text from the hotel system is shown to the user as a warning through
                // the current payment processor provider; without text, nothing is shown.
                if (!string.IsNullOrWhiteSpace(errorMessage))
                    PaymentProcessorProvider.GetCurrent().ShowError(
                        () => Translator.GetString(StringResolver.ResolveString(-1290986339)) + StringResolver.ResolveString(-1290933214) + errorMessage,
                        ErrorSeverity.Warning);

                return false;
            }
        }
        catch (Exception ex)
        {
            // Exceptions are only logged, not shown, and give false.
            ErrorHandling.LogException(ex);
            return false;
        }
    }

    /// <summary>
    /// The secret and key are URL-encoded into the query, while the relative address is appended as
    /// is, so search terms must arrive already encoded.
    /// </summary>
    private static string CreateUrl(string encHash, string userKey, string relativeApiAddress)
        => StringResolver.ResolveString(-1290984141) + WebUtility.UrlEncode(encHash) + "&key=" + WebUtility.UrlEncode(userKey) + StringResolver.ResolveString(-1290984078) + relativeApiAddress;
}
