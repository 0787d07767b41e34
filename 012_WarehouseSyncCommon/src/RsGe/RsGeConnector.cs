/*
 * Wraps the waybill SOAP service: each public method builds a fresh client, passes the stored
 * service user and password, and turns the XML reply into RsGeWaybillDescription objects or
 * code/name pairs. Reads go through _GetWaybill and _GetWaybillDetail, which map child elements by
 * tag name, while SendWaybill goes the other way through _FormatWaybill and then looks up the
 * description for a non-zero STATUS. Unit names are fetched once per instance and cached for
 * detail mapping. CheckUserAndPassword overwrites the seller and user ids, and _FormatWaybill
 * writes UserId into the payload, so the ids must be set or checked before sending.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Warehouse.Data;

namespace Warehouse.Sync.Common.RsGe
{
    public class RsGeConnector
    {
        public const string USER_CONFIG_KEY = "ICSRsGeUser";
        public const string PASSWORD_CONFIG_KEY = "ICSRsGePassword";
        public const string SELLER_ID_CONFIG_KEY = "ICSRsGeSellerId";
        public const string USER_ID_CONFIG_KEY = "ICSRsGeUserId";

        private readonly string _serviceUser;
        private readonly string _servicePassword;
        /// <summary>
        /// Not readonly because CheckUserAndPassword writes both ids through out parameters, and
        /// the public setters can change them too.
        /// </summary>
        private int _sellerId;
        private int _userId;

        /// <summary>
        /// Lazily filled by GetUnits; stays null until the first detail with a UNIT_ID other than
        /// "99" is mapped.
        /// </summary>
        private List<KeyValuePair<string, string>> _units;

        public RsGeConnector(string serviceUser, string servicePassword, int sellerId, int userId)
        {
            _serviceUser = serviceUser;
            _servicePassword = servicePassword;
            _sellerId = sellerId;
            _userId = userId;
        }

        public int SellerId
        {
            get { return _sellerId; }
            set { _sellerId = value; }
        }

        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        /// <summary>
        /// Fetches the unit list on first use only. __GetUnits always returns a list, so an empty
        /// reply is cached too and the service is never asked again by this instance.
        /// </summary>
        private List<KeyValuePair<string, string>> GetUnits()
        {
            return _units ?? (_units = __GetUnits());
        }

        public RsGeWaybillDescription[] GetAllReceivedWaybills(DateTime? createdFrom, DateTime? createdTo, DateTime? beginDateFrom, DateTime? beginDateTo,
            string carNumber, string driverTin, string types)
        {
            // Filters this method does not expose; they are passed to the service unset, together
            // with the String.Empty arguments.
            DateTime? activateDateFrom = null;
            DateTime? activateDateTo = null;
            decimal? cost = null;
            DateTime? closeDateFrom = null;
            DateTime? closeDateTo = null;

            // Must run before the call: a missing end becomes the end of today, and a missing or
            // too wide start is pulled back to about a year before the end.
            _FixDates(ref createdFrom, ref createdTo);

            var result = _CreateServiceClient().get_buyer_waybills(_serviceUser, _servicePassword, types,
                String.Empty, String.Empty, carNumber, beginDateFrom, beginDateTo, createdFrom, createdTo, driverTin,
                activateDateFrom, activateDateTo, cost, String.Empty, closeDateFrom, closeDateTo, String.Empty, String.Empty);

            // Any root other than ERROR is treated as a list, and each of its child nodes becomes
            // one description, whatever its tag.
            if (result.Name != "ERROR")
            {
                return result.ChildNodes.Cast<XmlNode>().Select(_GetWaybill).ToArray();
            }

            // An error reply yields an empty array, not null, so callers cannot tell a failure
            // from no matches.
            return new RsGeWaybillDescription[] { };
        }

        public RsGeWaybillDescription[] GetAllSentWaybills(DateTime? createdFrom, DateTime? createdTo, DateTime? beginDateFrom, DateTime? beginDateTo,
                string carNumber, string driverTin, string types)
        {
            DateTime? activateDateFrom = null;
            DateTime? activateDateTo = null;
            decimal? cost = null;
            DateTime? closeDateFrom = null;
            DateTime? closeDateTo = null;

            // Same date normalisation as the received list; only the service operation differs.
            _FixDates(ref createdFrom, ref createdTo);

            var result = _CreateServiceClient().get_waybills(_serviceUser, _servicePassword, types,
                String.Empty, String.Empty, carNumber, beginDateFrom, beginDateTo, createdFrom, createdTo, driverTin,
                activateDateFrom, activateDateTo, cost, String.Empty, closeDateFrom, closeDateTo, String.Empty, String.Empty);

            if (result.Name != "ERROR")
            {
                return result.ChildNodes.Cast<XmlNode>().Select(_GetWaybill).ToArray();
            }

            return new RsGeWaybillDescription[] { };
        }

        /// <summary>
        /// Returns a fresh, unfilled description instead of null when the reply root is not
        /// WAYBILL, for example on an error reply.
        /// </summary>
        public RsGeWaybillDescription GetWaybillById(int waybillId)
        {
            var xmlElement = _CreateServiceClient().get_waybill(_serviceUser, _servicePassword, waybillId);

            if (xmlElement.Name == "WAYBILL")
            {
                return _GetWaybill(xmlElement);
            }

            return new RsGeWaybillDescription();
        }

        /// <summary>
        /// Same as GetWaybillById but looks the waybill up by its number string.
        /// </summary>
        public RsGeWaybillDescription GetWaybillByNumber(string waybillNumber)
        {
            var xmlElement = _CreateServiceClient().get_waybill_by_number(_serviceUser, _servicePassword, waybillNumber);

            if (xmlElement.Name == "WAYBILL")
            {
                return _GetWaybill(xmlElement);
            }

            return new RsGeWaybillDescription();
        }

        public List<KeyValuePair<string, string>> GetWaybillTypes()
        {
            return _GetCodeValueList(_CreateServiceClient().get_waybill_types(_serviceUser, _servicePassword),
                "TYPES", "TYPE", "ID", "NAME");
        }

        public List<KeyValuePair<string, string>> GetTransportTypes()
        {
            return _GetCodeValueList(_CreateServiceClient().get_trans_types(_serviceUser, _servicePassword),
                "TRANS", "TRAN", "ID", "NAME");
        }

        /// <summary>
        /// Backs the GetUnits cache; call GetUnits instead so the service is asked only once.
        /// </summary>
        private List<KeyValuePair<string, string>> __GetUnits()
        {
            return _GetCodeValueList(_CreateServiceClient().get_waybill_units(_serviceUser, _servicePassword),
                "WUNITS", "WUNIT", "ID", "NAME");
        }

        /// <summary>
        /// Returns true only when the reply's STATUS element is "0". On any other code, error gets
        /// the matching description from the service's error list, or stays null when the code is
        /// unknown or STATUS is missing.
        /// </summary>
        public bool SendWaybill(RsGeWaybillDescription waybill, out string error)
        {
            var serviceClient = _CreateServiceClient();
            var serviceResult = serviceClient.save_waybill(_serviceUser, _servicePassword, _FormatWaybill(waybill));
            // Set before any early return, because an out parameter must be assigned on every
            // path.
            error = null;
            var resultElement = serviceResult.GetXElement()?.Element("STATUS");
            if (resultElement == null) 
            {
                return false;
            }

            var code = resultElement.Value;
            if (code == "0")
            {
                return true;
            }

            // A second service call, made only on failure. Codes are compared as strings, so
            // STATUS "-1" matches only an entry whose ID text is exactly "-1"; duplicates resolve
            // to the first.
            var errors = _GetCodeValueList(serviceClient.get_error_codes(_serviceUser, _servicePassword), "ERRORS", "ERROR", "ID","DESCRIPTION");

            var errorIndex = errors.FindIndex(a => a.Key == code);
            if (errorIndex < 0)
            {
                return false;
            }

            error = errors[errorIndex].Value;
            return false;
        }

        public bool CheckUserAndPassword()
        {
            // Besides the bool result, this overwrites _userId and _sellerId with whatever the
            // service returns through the out parameters, which later changes the SELLER_ID that
            // _FormatWaybill sends.
            return _CreateServiceClient().chek_service_user(_serviceUser, _servicePassword, out _userId, out _sellerId);
        }

        public string GetNameFromUic(string uic)
        {
            return _CreateServiceClient().get_name_from_tin(_serviceUser, _servicePassword, uic);
        }

        /// <summary>
        /// Static because it needs no credentials; it only asks the service for the caller's
        /// address.
        /// </summary>
        public static string GetMyIP()
        {
            return _CreateServiceClient().what_is_my_ip();
        }

        /// <summary>
        /// Maps each child element by its upper-cased tag, so tag case does not matter and unknown
        /// tags are ignored. A conversion failure on one field is swallowed and leaves that field
        /// at its default, while the other fields are still read.
        /// </summary>
        private RsGeWaybillDescription _GetWaybill(XmlNode waybillRecord)
        {
            var waybill = new RsGeWaybillDescription();

            foreach (XmlNode record in waybillRecord.ChildNodes) 
            {
                try 
                {
                    switch (record.Name.ToUpperInvariant()) 
                    {
                        case "ID":
                            waybill.Id = Convert.ToInt32(record.InnerText);
                            break;
                        case "WAYBILL_NUMBER":
                            waybill.Number = record.InnerText;
                            break;
                        case "TYPE":
                            waybill.Type = record.InnerText;
                            break;
                        case "CREATE_DATE":
                            waybill.CreatedAt = Convert.ToDateTime(record.InnerText, CultureInfo.InvariantCulture);
                            break;
                        case "ACTIVATE_DATE":
                            waybill.ActivatedAt = Convert.ToDateTime(record.InnerText, CultureInfo.InvariantCulture);
                            break;
                        case "BEGIN_DATE":
                            waybill.BeganAt = Convert.ToDateTime(record.InnerText, CultureInfo.InvariantCulture);
                            break;
                        case "DELIVERY_DATE":
                            waybill.DeliveredAt = Convert.ToDateTime(record.InnerText, CultureInfo.InvariantCulture);
                            break;
                        case "CLOSE_DATE":
                            waybill.ClosedAt = Convert.ToDateTime(record.InnerText, CultureInfo.InvariantCulture);
                            break;
                        case "BUYER_NAME":
                            waybill.BuyerName = record.InnerText;
                            break;
                        case "BUYER_TIN":
                            waybill.BuyerTin = record.InnerText;
                            break;
                        case "SELLER_NAME":
                            waybill.SellerName = record.InnerText;
                            break;
                        case "SELLER_TIN":
                            waybill.SellerTin = record.InnerText;
                            break;
                        case "DRIVER_NAME":
                            waybill.DriverName = record.InnerText;
                            break;
                        case "DRIVER_TIN":
                            waybill.DriverTin = record.InnerText;
                            break;
                        case "CAR_NUMBER":
                            waybill.DriverCarNumber = record.InnerText;
                            break;
                        case "START_ADDRESS":
                            waybill.StartAddress = record.InnerText;
                            break;
                        case "END_ADDRESS":
                           waybill.EndAddress = record.InnerText;
                            break;
                        case "AMOUNT":
                            waybill.Total = Convert.ToDecimal(record.InnerText, CultureInfo.InvariantCulture);
                            break;
                        case "PARENT_ID":
                            waybill.ParentId = record.InnerText;
                            break;
                        case "USER_ID":
                            waybill.ServiceUserId = Convert.ToInt32(record.InnerText, CultureInfo.InvariantCulture);
                            break;
                        case "CONFIRMATION_STATUS":
                            waybill.ConfirmationStatus = Convert.ToInt32(record.InnerText, CultureInfo.InvariantCulture);
                            break;
                        case "STATUS":
                            waybill.Status = record.InnerText;
                            break;
                        case "WAYBILL_ITEMS":
                            // Non-item children map to null and are filtered out. A conversion
                            // failure inside any item escapes _GetWaybillDetail, is caught here,
                            // and leaves Details as a whole unset.
                            waybill.Details = record.ChildNodes.Cast<XmlNode>()
                                                                .Select(_GetWaybillDetail)
                                                                .Where(wbd => wbd != null)
                                                                .ToArray();
                            break;
                    }
                }
                catch (Exception) {}
            }

            return waybill;
        }

        /// <summary>
        /// Returns null for any child that is not a WAYBILL_ITEM, which the caller drops. Numeric
        /// fields use the invariant culture, so "12.5" parses as twelve and a half regardless of
        /// the machine's locale.
        /// </summary>
        private RsGeWaybillDetailDescription _GetWaybillDetail(XmlNode detailXmlNode)
        {
            if (detailXmlNode.Name != "WAYBILL_ITEM")
            {
                return null;
            }

            var detail = new RsGeWaybillDetailDescription();
            foreach (XmlNode node in detailXmlNode.ChildNodes)
            {
                switch (node.Name.ToUpperInvariant())
                {
                    case "NAME":
                        detail.ItemName = node.InnerText;
                        break;
                    case "UNIT_ID":
                        // A UNIT_ID of "99" skips the lookup, so ItemUnit then comes only from
                        // UNIT_TXT; other ids are looked up in the cached unit list, and an id not
                        // in the list leaves ItemUnit unchanged.
                        if (node.InnerText != "99")
                        {
                            var index = GetUnits().FindIndex((a) => a.Key == node.InnerText);
                            if (index >= 0)
                            {
                                detail.ItemUnit = GetUnits()[index].Value;
                            }
                        }
                        break;
                    // Whichever of UNIT_ID and UNIT_TXT comes later in the element order wins,
                    // because both write ItemUnit.
                    case "UNIT_TXT":
                        detail.ItemUnit = node.InnerText;
                        break;
                    case "BARCODE":
                        detail.ItemBarcode = node.InnerText;
                        break;
                    case "QUANTITY":
                        detail.Quantity = Convert.ToDecimal(node.InnerText, CultureInfo.InvariantCulture);
                        break;
                    case "PRICE":
                        detail.Price = Convert.ToDecimal(node.InnerText, CultureInfo.InvariantCulture);
                        break;
                    case "AMOUNT":
                        detail.Total = Convert.ToDecimal(node.InnerText, CultureInfo.InvariantCulture);
                        break;
                    case "VAT_TYPE":
                        detail.RsGeVatType = node.InnerText;
                        break;
                }
            }

            return detail;
        }

        /// <summary>
        /// Normalises the creation range in place. With no end, createTo is today at 23:59:59. With
        /// no start, or a span above 356 days (say 400), createFrom becomes createTo minus one year
        /// plus two seconds; a span of 300 days is left as given.
        /// </summary>
        private static void _FixDates(ref DateTime? createFrom, ref DateTime? createTo)
        {
            if (!createTo.HasValue)
            {
                createTo = DateTime.Today.AddDays(1).AddSeconds(-1);
            }

            if (!createFrom.HasValue || (createTo - createFrom).Value.TotalDays > 356)
            {
                createFrom = createTo.Value.AddYears(-1).AddSeconds(2);
            }
        }

        /// <summary>
        /// Builds the save_waybill payload. Details must not be null, since Select is called on it.
        /// Null property values produce empty elements, and each item is sent with ID "0", UNIT_ID
        /// 99 and the unit text in UNIT_TXT, which is the case _GetWaybillDetail reads back from
        /// UNIT_TXT.
        /// </summary>
        private XmlElement _FormatWaybill(RsGeWaybillDescription waybill)
        {
            var waybillXmlElement = new System.Xml.Linq.XElement("WAYBILL",
                new System.Xml.Linq.XElement("WAYBILL_ITEMS", waybill.Details.Select(
                    detail => new System.Xml.Linq.XElement("WAYBILL_ITEM",
                        new System.Xml.Linq.XElement("ID", "0"),
                        new System.Xml.Linq.XElement("NAME", detail.ItemName),
                        new System.Xml.Linq.XElement("UNIT_ID", 99),
                        new System.Xml.Linq.XElement("UNIT_TXT", detail.ItemUnit),
                        new System.Xml.Linq.XElement("QUANTITY", detail.Quantity),
                        new System.Xml.Linq.XElement("PRICE", detail.Price),
                        new System.Xml.Linq.XElement("STATUS", "1"),
                        new System.Xml.Linq.XElement("AMOUNT", detail.Total),
                        new System.Xml.Linq.XElement("BARCODE", detail.ItemBarcode),
                        new System.Xml.Linq.XElement("IS_SENT", "0"),
                        new System.Xml.Linq.XElement("VAT_TYPE", detail.RsGeVatType)))),
                    new System.Xml.Linq.XElement("ID", "0"),
                    new System.Xml.Linq.XElement("TYPE", waybill.Type),
                    new System.Xml.Linq.XElement("BUYER_TIN", waybill.BuyerTin),
                    new System.Xml.Linq.XElement("IS_B2C", _IsB2B(waybill.BuyerTin) ? "1" : "0"),
                    new System.Xml.Linq.XElement("BUYER_NAME", waybill.BuyerName),
                    new System.Xml.Linq.XElement("START_ADDRESS", waybill.StartAddress),
                    new System.Xml.Linq.XElement("END_ADDRESS", waybill.EndAddress),
                    new System.Xml.Linq.XElement("DRIVER_TIN", waybill.DriverTin),
                    new System.Xml.Linq.XElement("IS_DRIVER_PERSON", _IsB2B(waybill.DriverTin) ? "1" : "0"),
                    new System.Xml.Linq.XElement("DRIVER_NAME", waybill.DriverName),
                    new System.Xml.Linq.XElement("TRANSPORT_COAST", "0"),
                    new System.Xml.Linq.XElement("RECEPTION_COAST"),
                    new System.Xml.Linq.XElement("DAMAGE_COAST"),
                    new System.Xml.Linq.XElement("DELIVERY_DATE"),
                    new System.Xml.Linq.XElement("STATUS", waybill.Status),
                    new System.Xml.Linq.XElement("SELLER_ID", UserId),
                    new System.Xml.Linq.XElement("PARENT_ID", waybill.ParentId),
                    new System.Xml.Linq.XElement("AMOUNT", waybill.Total),
                    new System.Xml.Linq.XElement("CAR_NUMBER", waybill.DriverCarNumber),
                    new System.Xml.Linq.XElement("WAYBILL_NUMBER", waybill.Number),
                    new System.Xml.Linq.XElement("BEGIN_DATE", (waybill.BeganAt ?? DateTime.Today).ToString("yyyy-MM-dd")),
                    new System.Xml.Linq.XElement("IS_MEDICINE", "0"),
                    new System.Xml.Linq.XElement("DELIVERY_TYPE", waybill.DeliveryType),
                    new System.Xml.Linq.XElement("GROUND_FOR_CORRECT", ""),
                    new System.Xml.Linq.XElement("NOTE", waybill.Note));

            // The service client takes an XmlElement, so the LINQ to XML tree is converted before
            // it is returned.
            return waybillXmlElement.GetXmlElement();
        }

        /// <summary>
        /// True only for a non-null string of at least nine characters that are all digits:
        /// "123456789" passes, while "12345678A", "12345678" and an empty string fail.
        /// </summary>
        private static bool _IsB2B(string tin)
        {
            return tin != null && tin.Length >= 9 && tin.All(char.IsDigit);
        }

        /// <summary>
        /// Reads a reply shaped as listNode &gt; recordNode &gt; (code, value) into pairs in
        /// document order. Tag names match case-sensitively. A wrong root gives an empty list, and
        /// records with a missing or blank code or value are skipped. Duplicate codes are kept, so
        /// lookups by FindIndex take the first.
        /// </summary>
        private static List<KeyValuePair<string, string>> _GetCodeValueList(XmlNode node, string listNode, string recordNode, string codeNodeName, string valueNodeName)
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            if (node.Name != listNode)
            {
                return result;
            }
            foreach (XmlNode recordNodeInstance in node.ChildNodes)
            {
                if (recordNodeInstance.Name != recordNode)
                {
                    continue;
                }
                string code = null;
                string value = null;
                foreach (XmlNode childNode in recordNodeInstance.ChildNodes)
                {
                    if (childNode.Name == codeNodeName)
                    {
                        code = childNode.InnerText;
                    }
                    else if (childNode.Name == valueNodeName) 
                    {
                        value = childNode.InnerText;
                    }
                }
                if (!string.IsNullOrWhiteSpace(code) && !string.IsNullOrWhiteSpace(value))
                {
                    result.Add(new KeyValuePair<string, string>(code, value));
                }
            }

            return result;
        }

        /// <summary>
        /// The client of the service at the RsGeServiceUrl setting when one is set (without transport
        /// security when it is an http address), else of the service's own address. A new client is
        /// created for every call, so no connection state is shared between methods.
        /// </summary>
        private static WayBillsSoapClient _CreateServiceClient() 
        {
            string url = Warehouse.Business.BusinessDomain.AppConfiguration?.RsGeServiceUrl;
            if (string.IsNullOrEmpty(url))
                return new WayBillsSoapClient(WayBillsSoapClient.EndpointConfiguration.WayBillsSoap);
            // The prefix check ignores case, so "HTTPS:" also keeps the configured secure endpoint
            // with the address overridden; any other address falls through to the plain binding
            // below.
            if (url.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
                return new WayBillsSoapClient(WayBillsSoapClient.EndpointConfiguration.WayBillsSoap, url);
            // MaxReceivedMessageSize is raised to int.MaxValue so large list replies are not
            // rejected at the binding's default size limit.
            return new WayBillsSoapClient(new System.ServiceModel.BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, new System.ServiceModel.EndpointAddress(url));
        }
    }
}
