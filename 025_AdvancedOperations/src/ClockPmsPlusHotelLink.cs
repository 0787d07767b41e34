/*
 * Connects payment processing to a hotel management web service. It checks the link's settings,
 * looks up reservations and folios, and posts sale payments as folio charges. Every remote call
 * goes through GetJson or PostJson, which build the address from the configured Server with a
 * placeholder replaced by the service name, and authenticate with the configured access key and
 * secret. ConfirmReceiptPrint rewrites Server to the part its pattern captures, and later calls
 * use that rewritten value. The revenue category comes from a per-workstation custom config read
 * by GetCustomConfig.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

[Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed partial class ClockPmsPlusHotelLink
    : HotelLinkPaymentProcessor
{
    public override string TypeName => StringResolver.ResolveString(-1290985787);

    public override string DisplayTypeName => StringResolver.ResolveString(-1290986248);

    public override HotelLinkType GetLinkType() => HotelLinkType.ClockPMSPlus;

    public override bool UsesEndpointUrl => true;

    public override string EndpointUrlLabel => Translator.GetString(StringResolver.ResolveString(-1290986295));

    public override bool IsPrepaymentSupported() => true;

    public override string GetPrepaymentLabel() => Translator.GetString(StringResolver.ResolveString(-1290986283));

    public override bool UsesCommunicationKey => true;

    public override string CommunicationKeyLabel => StringResolver.ResolveString(-1290986487);

    public override bool UsesCommunicationSecret => true;

    public override string CommunicationSecretLabel => StringResolver.ResolveString(-1290986471);

    protected override HotelReservationSearchType[] GetSearchTypes() =>
    [
        HotelReservationSearchType.Room,
        HotelReservationSearchType.Guest,
        HotelReservationSearchType.Key,
        HotelReservationSearchType.Company,
        HotelReservationSearchType.Event
    ];

    /// <summary>
    /// Maps each price list's id, written with invariant culture, to its text; an unreachable
    /// service yields an empty dictionary rather than null, while two lists sharing an id would
    /// make ToDictionary throw.
    /// </summary>
    public override Dictionary<string, string> GetErrorMappings()
    {
        TaxLine[] priceLists = GetPriceLists();
        return priceLists?.ToDictionary(o => o.Id.ToString(CultureInfo.InvariantCulture), o => o.Text) ?? new Dictionary<string, string>();
    }

    /// <summary>
    /// Returns the saved map when one exists; otherwise it hands back through config a new, unsaved
    /// record with the same category, empty profile, key and sub key that GetCustomConfig queries,
    /// bound to the current workstation, and returns an empty map.
    /// </summary>
    public override AccountingCategoryItemMap FindAccountingCategory(out CustomConfig config)
    {
        config = GetCustomConfig();
        if (config != null)
        {
            return config.GetJsonData<AccountingCategoryItemMap>();
        }

        config = new CustomConfig
        {
            Category = StringResolver.ResolveString(-1290986601), Profile = string.Empty, Key = StringResolver.ResolveString(-1290985787), SubKey = StringResolver.ResolveString(-1290986528),
            WorkstationId = BusinessDomain.CurrentWorkstation.Id,
            Format = StringResolver.ResolveString(-1290990931)
        };
        return new AccountingCategoryItemMap();
    }

    /// <summary>The stored map of this workstation, or null when none was saved.</summary>
    static CustomConfig GetCustomConfig() =>
        CustomConfig.Get(StringResolver.ResolveString(-1290986601), string.Empty, StringResolver.ResolveString(-1290985787), StringResolver.ResolveString(-1290986528), null, BusinessDomain.CurrentWorkstation.Id, true).FirstOrDefault();

    /// <summary>The hotel's price lists; null when the service cannot be reached.</summary>
    static TaxLine[] GetPriceLists() => GetJson<TaxLine[]>("pms_api", "/price_lists");

    /// <summary>
    /// Reservations that take charges by room, guest or key card, and the folios of companies and
    /// events; a record's code is the reservation or folio id the charge is posted to.
    /// </summary>
    protected override CustomerRecord[] SearchReservations(string search, HotelReservationSearchType searchType)
    {
        // A null term is searched as an empty string; URL encoding keeps spaces and symbols from
        // breaking the query string.
        string text = WebUtility.UrlEncode(search ?? string.Empty);
        switch (searchType)
        {
            // Companies and events are folio lookups, so the record code is the folio id and the
            // description is the folio's own text; a failed request becomes an empty array here
            // too.
            case HotelReservationSearchType.Company:
                return (GetJson<CompanyFolio[]>("pms_api", "/folios/companies?search=" + text) ?? []).Select(folio => Record(folio.FolioId, folio.ToString(), null, null)).ToArray();
            case HotelReservationSearchType.Event:
                return (GetJson<EventCheckInRecord[]>("pms_api", "/folios/events?search=" + text) ?? []).Select(folio => Record(folio.FolioId, folio.ToString(), null, null)).ToArray();
            // Room, guest and key searches pass the lowercased enum name as the query parameter,
            // e.g. Room with "12 A" gives /reservations?room=12+A; a failed request becomes an
            // empty array, and reservations that do not accept charges are dropped.
            default:
                return (GetJson<HotelReservation[]>("pms_api", "/reservations?" + searchType.ToString().ToLowerInvariant() + "=" + text) ?? [])
                    .Where(reservation => reservation.AcceptCharges)
                    .Select(reservation => Record(reservation.Id.ToString(CultureInfo.InvariantCulture), reservation.RoomNumber, reservation.GuestFirstName, reservation.GuestLastName)).ToArray();
        }
    }

    /// <summary>
    /// Wraps a lookup hit as an active customer record whose code is the id to charge; the names
    /// stay null for folio hits.
    /// </summary>
    static CustomerRecord Record(string code, string description, string firstName, string lastName)
    {
        CustomerRecord record = new();
        record.SetCode(code);
        record.SetDescription(description);
        record.SetFirstName(firstName);
        record.SetLastName(lastName);
        record.SetIsActive(true);
        return record;
    }

    /// <summary>Posts the payment's amount to the reservation or folio under the default accounting category.</summary>
    protected override bool ConfirmTransaction(Payment payment, string reservationId, string number)
    {
        // Only payments belonging to a sale are posted; anything else fails without contacting the
        // service.
        if (payment.ParentOperation is not Sale sale)
            return false;

        // The charge text is the sale id and the amount is the payment's quantity in the default
        // currency; the revenue category is read fresh from the stored map on every posting.
        return PostJson("pms_api", "/folios/" + WebUtility.UrlEncode(reservationId) + "/charges", new Dictionary<string, object>
        {
            { "text", sale.Id.ToString(CultureInfo.InvariantCulture) },
            { "amount", payment.Quantity },
            { "currency", Currency.Default.Name },
            { "revenue_category", FindAccountingCategory().DefaultAccountingCategory }
        });
    }

    /// <summary>
    /// Never returns null: a missing config, or a null result from GetJsonData, falls back to a new
    /// empty map.
    /// </summary>
    static AccountingCategoryItemMap FindAccountingCategory()
    {
        return GetCustomConfig()?.GetJsonData<AccountingCategoryItemMap>() ?? new AccountingCategoryItemMap();
    }

    public override bool ConfirmReceiptPrint(bool saveMappings)
    {
        // The checks run in a fixed order and stop at the first failure, each showing a warning
        // and returning false; a blank server skips the pattern match.
        Match match = string.IsNullOrWhiteSpace(HotelLinkConfiguration.Addin.Server)
            ? null
            : Regex.Match(HotelLinkConfiguration.Addin.Server, StringResolver.ResolveString(-1290986560));
        if (match?.Success != true)
        {
            PaymentProcessorProvider.GetCurrent().ShowError(() => Translator.GetString(StringResolver.ResolveString(-1290985899)), ErrorSeverity.Warning);
            return false;
        }

        // Server is replaced by the named group the pattern captured, before GetPriceLists runs,
        // so the connectivity test already uses the rewritten address.
        HotelLinkConfiguration.Addin.Server = match.Groups[StringResolver.ResolveString(-1290986740)].Value;

        if (string.IsNullOrWhiteSpace(HotelLinkConfiguration.Addin.AccessKey))
        {
            PaymentProcessorProvider.GetCurrent().ShowError(() => Translator.GetString(StringResolver.ResolveString(-1290985571)), ErrorSeverity.Warning);
            return false;
        }

        if (string.IsNullOrWhiteSpace(HotelLinkConfiguration.Addin.AccessSecret))
        {
            PaymentProcessorProvider.GetCurrent().ShowError(() => Translator.GetString(StringResolver.ResolveString(-1290985478)), ErrorSeverity.Warning);
            return false;
        }

        // A default revenue category is required only when mappings are being saved.
        if (saveMappings && string.IsNullOrWhiteSpace(FindAccountingCategory().DefaultAccountingCategory))
        {
            PaymentProcessorProvider.GetCurrent().ShowError(() => Translator.GetString(StringResolver.ResolveString(-1290985517)), ErrorSeverity.Warning);
            return false;
        }

        // A live request for the price lists serves as the connection and credentials test, since
        // GetJson returns null on any failure.
        if (GetPriceLists() == null)
        {
            PaymentProcessorProvider.GetCurrent().ShowError(() => Translator.GetString(StringResolver.ResolveString(-1290985619)), ErrorSeverity.Warning);
            return false;
        }

        // Postings send the default currency name, so it must be set; the warning message is
        // formatted with the product name.
        if (string.IsNullOrWhiteSpace(Currency.Default.Name))
        {
            PaymentProcessorProvider.GetCurrent().ShowError(
                () => string.Format(Translator.GetString(StringResolver.ResolveString(-1290985643)), DataHelper.ProductName),
                ErrorSeverity.Warning);
            return false;
        }

        return true;
    }

    static T GetJson<T>(string service, string path)
    {
        // OR-ing adds TLS 1.2 to the process-wide protocol set without removing protocols already
        // enabled.
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        try
        {
            HotelLinkConfiguration config = HotelLinkConfiguration.Addin;

            HttpWebRequest request =
                (HttpWebRequest)WebRequest.Create(config.Server.Replace(StringResolver.ResolveString(-1290986034), service) + path);
            request.Credentials = new NetworkCredential(config.AccessKey, config.AccessSecret);

            using WebResponse response = request.GetResponse();
            using Stream stream = response.GetResponseStream();
            using StreamReader reader = new(stream);
            return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
        }
        catch (Exception exception)
        {
            // Any failure, network or parse, is logged and returns default, which is null for the
            // array types requested here.
            ErrorHandling.LogException(exception, severity: ErrorSeverity.Error);
            return default;
        }
    }

    static bool PostJson(string service, string path, Dictionary<string, object> data)
    {
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        try
        {
            HotelLinkConfiguration config = HotelLinkConfiguration.Addin;

            // The address is built the same way as in GetJson.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(config.Server.Replace(StringResolver.ResolveString(-1290986034), service) + path);
            request.Credentials = new NetworkCredential(config.AccessKey, config.AccessSecret);
            request.Accept = StringResolver.ResolveString(-1290986746);
            request.ContentType = StringResolver.ResolveString(-1290986746);
            request.Method = StringResolver.ResolveString(-1290986643);

            // The dictionary becomes a UTF-8 JSON object, e.g. with keys text, amount, currency
            // and revenue_category for charge postings.
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));

            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
                stream.Close();
            }

            // The response body is read and discarded; reaching the end without an exception
            // counts as success.
            using (WebResponse response = request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            {
                if (responseStream != null)
                {
                    using StreamReader reader = new(responseStream);
                    reader.ReadToEnd();
                }
            }

            return true;
        }
        catch (WebException webException)
        {
            // HTTP error statuses arrive here; the service's error body, when present, is parsed
            // so its message can be shown to the user.
            ErrorHandling.LogException(webException, severity: ErrorSeverity.Error);

            Warehouse.AdvancedOperations.Presentation.Operations.ErrorResponse error = null;

            using (Stream errorStream = webException.Response?.GetResponseStream())
            {
                if (errorStream != null)
                {
                    using StreamReader reader = new(errorStream);
                    error = JsonConvert.DeserializeObject<Warehouse.AdvancedOperations.Presentation.Operations.ErrorResponse>(reader.ReadToEnd());
                }
            }

            // Without a parsed error message nothing is shown, but the failure is still logged and
            // false returned.
            if (error?.Error != null)
            {
                PaymentProcessorProvider.GetCurrent().ShowError(
                    () => Translator.GetString(StringResolver.ResolveString(-1290986339)) + StringResolver.ResolveString(-1290930387) + error.Error,
                    ErrorSeverity.Warning);
            }

            return false;
        }
        catch (Exception exception)
        {
            // Other failures are only logged.
            ErrorHandling.LogException(exception, severity: ErrorSeverity.Error);
            return false;
        }
    }
}
