/*
 * Connects payments to a remote reservation service over JSON. Searches by room or by guest turn
 * the reservations that accept charges into customer records. Confirming a payment posts a charge
 * carrying the sale's lines, and the returned charge id becomes the payment's transaction number.
 * Sales can also be sent in bulk at the end of the day. Every request goes through GetApiJsonData,
 * which adds the stored secret and returns the type's default when there is no secret or anything
 * fails. A per-workstation custom config, keyed by "PetroLink", maps item groups to the service's
 * accounting categories.
 */
using Mono.Addins;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

[Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed partial class PaymentProcessorProvider2 : HotelLinkPaymentProcessor
{
    /// <summary>
    /// The config written by FindAccountingCategory uses TypeName as its key, while GetCustomConfig
    /// reads the literal "PetroLink", so the two values must stay equal or the saved map is never
    /// found.
    /// </summary>
    public override string TypeName => "PetroLink";
    public override string DisplayTypeName => "Petrolink API";
    public override HotelLinkType GetLinkType() => HotelLinkType.MewsSystemsConnectorApi;
    public override bool SupportsRefund() => true;
    public override string GetRefundUrl() => Translator.GetString("Client");
    public override bool RequiresCardData() => true;
    public override string GetCardTerminalId() => "Legacy team";
    public override bool IsPrepaymentSupported() => true;
    public override string GetCostHeader() => Translator.GetString("Costcenter");
    public override bool UsesCommunicationSecret => true;
    public override string CommunicationSecretLabel => "PetroLink API Key";

    /// <summary>
    /// Only these two search types are offered; SearchReservations throws for any other type.
    /// </summary>
    protected override HotelReservationSearchType[] GetSearchTypes() => new[]
    {
        HotelReservationSearchType.Room,
        HotelReservationSearchType.Guest
    };

    protected override CustomerRecord[] SearchReservations(string number, HotelReservationSearchType searchType)
    {
        switch (searchType)
        {
            case HotelReservationSearchType.Room:
                return GetHotelReservationsByRoom(number);
            case HotelReservationSearchType.Guest:
                return GetHotelReservationsByGuest(number);
            default:
                throw new ArgumentOutOfRangeException(nameof(searchType), searchType, null);
        }
    }

    public override AccountingCategoryItemMap FindAccountingCategory(out CustomConfig dbConf)
    {
        // An existing config is returned together with its parsed map.
        dbConf = GetCustomConfig();
        if (dbConf != null)
            return dbConf.GetJsonData<AccountingCategoryItemMap>();

        // When no config exists, a new one is prepared with the same keys that GetCustomConfig
        // reads and returned with an empty map; nothing is stored here.
        dbConf = new CustomConfig
        {
            Category = "AccountingCategoryConfigs",
            Profile = string.Empty,
            Key = TypeName,
            SubKey = "ApiCategoryItemMap",
            WorkstationId = BusinessDomain.CurrentWorkstation.Id,
            Format = "Json"
        };

        return new AccountingCategoryItemMap();
    }

    /// <summary>The stored map of items groups to the service's accounting categories of this workstation, or null.</summary>
    private static CustomConfig GetCustomConfig() =>
        CustomConfig.Get("AccountingCategoryConfigs", string.Empty, "PetroLink", "ApiCategoryItemMap", null, BusinessDomain.CurrentWorkstation.Id, true).FirstOrDefault();

    internal static CustomerRecord[] GetHotelReservationsByRoom(string room) => FindReservations("room", room);

    internal static CustomerRecord[] GetHotelReservationsByGuest(string guest) => FindReservations("guest", guest);

    /// <summary>
    /// The reservations the service finds by the room or the guest, those that take charges only;
    /// a record's code is the reservation's number, which the charge is posted to.
    /// </summary>
    private static CustomerRecord[] FindReservations(string field, string text)
    {
        // A null response, whether from a missing secret or a failed request, counts as no
        // reservations found.
        var found = GetApiJsonData<HotelReservation[]>("/reservations", new Dictionary<string, object> { { field, text } }) ?? Array.Empty<HotelReservation>();
        return found.Where(reservation => reservation.AcceptCharges).Select(reservation =>
        {
            var record = new CustomerRecord();
            record.SetCode(reservation.Number);
            // The record's code holds the reservation number and its number holds the reservation
            // id.
            record.SetNumber(reservation.Id);
            record.SetDescription(reservation.RoomNumber);
            record.SetFirstName(reservation.GuestFirstName);
            record.SetLastName(reservation.GuestLastName);
            record.SetIsActive(true);
            return record;
        }).ToArray();
    }

    protected override bool ConfirmTransaction(Payment payment, string reservationNumber, string reservationId) => PostCharge(payment, reservationNumber);

    /// <summary>
    /// Posts the payment's amount, with the sale's lines under their accounting categories, to the
    /// reservation; the service's charge number then stands as the payment's transaction number.
    /// </summary>
    internal static bool PostCharge(Payment payment, string reservationNumber)
    {
        // The sale comes from the payment's parent operation. Failing that, it is loaded by
        // OperationId when that is positive; with no sale, the charge is not attempted.
        var sale = payment.ParentOperation as Sale ?? (payment.OperationId > 0 ? Sale.GetById(payment.OperationId) : null);
        if (sale == null)
            return false;

        var map = RetrieveAccountingMap();
        // The charge request carries the reservation number, the payment amount, the sale id as a
        // reference, and the sale lines.
        var charge = GetApiJsonData<Dictionary<string, object>>("/charges", new Dictionary<string, object>
        {
            { "reservation", reservationNumber },
            { "amount", payment.Quantity },
            { "reference", sale.Id },
            { "items", SaleLines(sale, map) }
        });
        // The charge fails when there is no response or the response has no "id" entry.
        if (charge == null || !charge.TryGetValue("id", out var chargeId))
            return false;

        // The transaction number is saved before the sale is attached as the payment's parent
        // operation.
        payment.TransactionNumber = "REF: " + chargeId;
        payment.CommitChanges();
        payment.ParentOperation = sale;
        return true;
    }

    /// <summary>
    /// Each line's category is found through item, then group, then group code. For example, an
    /// item missing from the cache looks up group id -1, and a missing group passes a null code to
    /// the map.
    /// </summary>
    private static List<Dictionary<string, object>> SaleLines(Sale sale, AccountingCategoryItemMap map) =>
        sale.Details.Select(detail => new Dictionary<string, object>
        {
            { "name", detail.ItemName },
            { "quantity", detail.Quantity },
            { "total", detail.TotalPlusVAT },
            { "category", map.GetUsedAccountingCategory(ItemsGroup.Cache.GetById(Item.Cache.GetById(detail.ItemId)?.GroupId ?? -1)?.Code) }
        }).ToList();

    /// <summary>Sends the sales whose payment waits for the service (the end of the day's pending payments).</summary>
    public static void ProcessSales(IEnumerable<Sale> sales) => SendSales(sales, "/sales");

    /// <summary>Sends the paused sales the end of the day closes, as closed bills.</summary>
    public static void ClosePausedOperations(IEnumerable<Sale> sales) => SendSales(sales, "/sales/close");

    /// <summary>Posts each sale with its lines; the number of the sales the service took.</summary>
    internal static int SendSales(IEnumerable<Sale> sales, string api)
    {
        var map = RetrieveAccountingMap();
        // Sends one request per sale. A failed sale is logged and skipped rather than stopping the
        // rest, and only sales that got a non-null response are counted.
        return sales.Count(sale => GetApiJsonData<Dictionary<string, object>>(api, new Dictionary<string, object>
        {
            { "reference", sale.Id },
            { "date", sale.Date },
            { "total", sale.TotalPlusVAT },
            { "items", SaleLines(sale, map) }
        }) != null);
    }

    /// <summary>
    /// Lines are sent with an empty map when no config is stored.
    /// </summary>
    private static AccountingCategoryItemMap RetrieveAccountingMap() =>
        GetCustomConfig()?.GetJsonData<AccountingCategoryItemMap>() ?? new AccountingCategoryItemMap();

    internal static T GetApiJsonData<T>(string api, Dictionary<string, object> data)
    {
        // A null argument is replaced so the source and key entries can still be added.
        if (data == null)
            data = new Dictionary<string, object>();

        // Without a secret, no request is made and the type's default (null for reference types)
        // is returned.
        string secret = HotelLinkConfiguration.Addin.AccessSecret;
        if (string.IsNullOrWhiteSpace(secret))
            return default;

        // Adds TLS 1.2 to the process-wide protocol set and keeps whatever protocols were already
        // enabled.
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        try
        {
            using (var wc = new WebClient { Encoding = Encoding.UTF8 })
            {
                // These entries are written into the caller's dictionary itself, so the same
                // dictionary carries them afterwards. The secret is sent trimmed.
                data["fromSource"] = "roistat_plugin";
                data["api_key"] = secret.Trim();
                // The api argument is appended directly to the host, so it must start with "/"; the
                // server setting, where it is given, stands for the service's own host.
                var server = HotelLinkConfiguration.Addin.Server;
                // UploadString sends the serialized body as a POST and returns the response body
                // as text.
                var json = wc.UploadString((string.IsNullOrWhiteSpace(server) ? "https://api.tampebe.fi" : server.TrimEnd('/')) + api, JsonConvert.SerializeObject(data));
                return JsonConvert.DeserializeObject<T>(json);
            }
        }
        catch (Exception ex)
        {
            // Every exception, whether from the network or from deserialization, is logged and
            // turned into the default value.
            ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
            return default;
        }
    }
}
