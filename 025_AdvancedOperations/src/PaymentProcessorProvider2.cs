using Mono.Addins;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;

[Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed partial class PaymentProcessorProvider2 : HotelLinkPaymentProcessor
{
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
                // Only the types listed by GetSearchTypes are expected here.
                throw new ArgumentOutOfRangeException(nameof(searchType), searchType, null);
        }
    }

    public override AccountingCategoryItemMap FindAccountingCategory(out CustomConfig dbConf)
    {
        // An existing stored configuration is returned deserialized. Otherwise an unsaved config
        // keyed by this processor's TypeName is handed back through dbConf for the caller to fill
        // in and save.
        dbConf = GetCustomConfig();
        if (dbConf != null)
            return dbConf.GetJsonData<AccountingCategoryItemMap>();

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

    private static AccountingCategoryItemMap RetrieveAccountingMap() =>
        GetCustomConfig()?.GetJsonData<AccountingCategoryItemMap>() ?? new AccountingCategoryItemMap();

    private static T GetApiJsonData<T>(string api, Dictionary<string, object> data)
    {
        // A null payload is replaced with an empty one, because the source and key fields are
        // always added.
        if (data == null)
            data = new Dictionary<string, object>();

        string secret = HotelLinkConfiguration.Addin.AccessSecret;
        // Without a configured access secret, no request is made and the default for T is
        // returned.
        if (string.IsNullOrWhiteSpace(secret))
            return default;

        // Ors in TLS 1.2 without removing protocols that are already enabled.
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        try
        {
            using (var wc = new WebClient { Encoding = Encoding.UTF8 })
            {
                data["fromSource"] = "roistat_plugin";
                // The key is sent in the JSON body rather than in a header, with surrounding
                // whitespace trimmed.
                data["api_key"] = secret.Trim();
                // The api argument is appended directly to the host, so it must start with "/".
                var json = wc.UploadString("https://api.tampebe.fi" + api, JsonConvert.SerializeObject(data));
                return JsonConvert.DeserializeObject<T>(json);
            }
        }
        catch (Exception ex)
        {
            // Any network or JSON error is logged and turned into default(T), so callers must
            // handle null results.
            ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
            return default;
        }
    }
}
