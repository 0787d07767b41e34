/*
 * Drives a fiscal device reached over HTTP instead of a serial port. Connect builds a URL from the
 * connection parameters, fetches the registration record and keeps it in _registrationInfo. Later
 * calls read tax codes, VAT status, serial, TIN and header lines from that record, so most of them
 * need Connect first. SignSale posts each sale as a JSON receipt and stores the returned receipt
 * numbers as its signature. GetStatus re-reads the registration endpoint, and the daily Z report
 * posts the current time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Hardware.Obrarix.Tanzania;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class ObrarixTanzaniaDriver : CashReceiptPrinterBase<EmptyDeviceConnector>, IAddinDriver, ISalesDataController
{
    private RegistrationResponse _registrationInfo;
    private DeviceHttpClient _client;
    private HashSet<DeviceCommands> _supportedCommands;

    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attrs = new SerializableDictionary<string, object>();
        attrs.Add("ConnParamAddressDefVal", "http://");
        attrs.Add(StringDecoder.GetString(442630706), StringDecoder.GetString(442630876));
        attrs.Add(StringDecoder.GetString(442630860), true);
        attrs.Add(StringDecoder.GetString(442648955), true);
        attrs.Add(StringDecoder.GetString(442680172), StringDecoder.GetString(442680071));
        attrs.Add(StringDecoder.GetString(442634983), true);
        attrs.Add(StringDecoder.GetString(442648881), true);
        return attrs;
    }

    public override Warehouse.Business.Devices.DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]{
            new DeviceInfo("frk", "FDMP, Tanzania [http://www.fiscalcert.go.tz]")
        };
    }

    public override HashSet<Warehouse.Data.DeviceCommands> SupportedCommands
    {
        get
        {
            // The set is built on the first read and then reused, because the ?? assignment stores
            // it in _supportedCommands.
            return _supportedCommands ?? (_supportedCommands = new HashSet<Warehouse.Data.DeviceCommands>()
            {
                DeviceCommands.Rtrn,
                DeviceCommands.CreditNote,
                DeviceCommands.PrtBIOSData,
                DeviceCommands.BarcodePrint,
            });
        }
    }

    public override void Connect(ConnectParametersCollection p)
    {
        // These are direct casts, so a parameter holding a value of another type throws here,
        // before any network call.
        string addr = (string)p[ConnectParameters.Address];
        int port = (int)p[ConnectParameters.Port];
        string userName = (string)p[ConnectParameters.Username];
        string password = (string)p[ConnectParameters.Password];
        string path = (string)p[ConnectParameters.Path];
        if (!addr.Contains(StringDecoder.GetString(442680281)) && !addr.Contains(StringDecoder.GetString(442680269)))
        {
            addr = "http://" + addr;
        }
        // An empty or blank path gets a decoded default. Any other path gets the decoded prefix
        // when it lacks it, and the URL then reads address, separator, port, path.
        if (String.IsNullOrWhiteSpace(path))
        {
            path = StringDecoder.GetString(442680306);
        }
        else if (!path.StartsWith(StringDecoder.GetString(442631497)))
        {
            path = StringDecoder.GetString(442631497) + path;
        }
        string url = addr + StringDecoder.GetString(442647065) + port.ToString(CultureInfo.InvariantCulture) + path;
        // Disposes any client left from an earlier Connect before replacing it.
        _client?.Dispose();
        _client = new DeviceHttpClient(url, userName, password);
        // The registration reply is also the connection check. A null result or an empty Serial
        // fails the connect before ReceiptForm or base.Connect are touched.
        string connectResponse = _client.GetText();
        _registrationInfo = JsonConvert.DeserializeObject<RegistrationResponse>(connectResponse);
        if ((_registrationInfo == null) || String.IsNullOrEmpty(_registrationInfo.Serial))
        {
            throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442650960), HardwareErrorSeverity.Error),
                new Exception(StringDecoder.GetString(442680288)));
        }
        // Stores the registration and header data on ReceiptForm for receipt rendering.
        // base.Connect runs last, only after these steps succeed.
        ReceiptForm.RegistrationInfo = _registrationInfo;
        ReceiptForm.HeaderLinesInfo = HeaderLines.Load(_registrationInfo);
        base.Connect(p);
    }

    public override void Disconnect()
    {
        // Only the client is released; _registrationInfo stays, so header and VAT methods still
        // read the last registration after a disconnect.
        _client?.Dispose();
        _client = null;
    }

    /// <summary>
    /// Posts the sale to the CashAPI's execute as a receipt request (its lines with their tax codes, the
    /// sale type of its largest payment) and keeps the receipt numbers of the answer as the sale's signature.
    /// </summary>
    public void SignSale(Sale sale, BindList<Warehouse.Business.Entities.Payment> payments)
    {
        // Discount is the drop from the original line total to the current one, floored at zero.
        // For example, an original 120 and a total of 100 give 20, and a line whose total rose
        // gives 0.
        var request = new Warehouse.Server.TZVFDRest.Models.ReceiptRequest
        {
            TraderInvoiceNo = sale.Id.ToString(CultureInfo.InvariantCulture),
            TotalAmount = (decimal) sale.TotalPlusVAT,
            PaymentType = SaleTypeFromPayments(payments),
            SalesItems = sale.Details.Select(d => new Warehouse.Server.TZVFDRest.Models.ReceiptItem
            {
                Name = d.ItemName,
                Qty = (decimal) d.Quantity,
                UnitPrice = (decimal) d.UnitPriceOutPlusVAT,
                Amount = (decimal) d.TotalPlusVAT,
                Discount = Math.Max(0m, (decimal) d.OriginalTotalPlusVAT - (decimal) d.TotalPlusVAT),
                TaxCode = TaxCodeStr(d.VatGroup)
            }).ToList()
        };
        // The local DeserializeObject returns null on malformed JSON. A bad body and a body
        // without Data therefore both raise the same LockingFailure error, and a null Message
        // appends as empty text.
        var answer = DeserializeObject<Warehouse.Server.TZVFDRest.Models.PostReceiptResponse>(_client.PostPayload(JsonConvert.SerializeObject(request)));
        if (answer?.Data == null)
        {
            throw new HardwareErrorException(new ErrorState("communication_error", HardwareErrorSeverity.LockingFailure),
                new Exception("CashAPI receipt refused: " + answer?.Message));
        }
        // Combines the receipt numbers from the answer with the device serial, TIN and name from
        // the registration taken at Connect.
        sale.Signature = new SaleSignature
        {
            ReceiptId = answer.Data.ReceiptNo,
            DailyReceiptId = answer.Data.Dc,
            DeviceId = _registrationInfo.Serial,
            CompanyNumber = _registrationInfo.TIN,
            CompanyName = _registrationInfo.Name
        };
    }

    public void SignReturn(Warehouse.Business.Operations.Operation doc, Warehouse.Business.Operations.Sale saleDoc, Warehouse.Data.DataBinding.BindList<Warehouse.Business.Entities.Payment> payments)
    {

    }

    public void SignCreditNote(Warehouse.Business.Operations.Operation doc, Warehouse.Business.Operations.Sale saleDoc, Warehouse.Data.DataBinding.BindList<Warehouse.Business.Entities.Payment> payments)
    {

    }

    public void SetHeaderLines(string line1, string line2, string line3)
    {
        // Without registration data from Connect, the new header lines are dropped without error.
        if (_registrationInfo == null)
            return;
        HeaderLines aux = new HeaderLines() 
        {
            Line1 = line1,
            Line2 = line2,
            Line3 = line3
        };
        // Commits the lines against the registration first, then caches them on ReceiptForm, where
        // GetHeaderLines looks first.
        aux.CommitChanges(_registrationInfo);
        ReceiptForm.HeaderLinesInfo = aux;
    }

    /// <summary>
    /// Uses the lines cached on ReceiptForm first, then lines loaded from the registration, then an
    /// empty set. Any missing line comes back as an empty string, never null.
    /// </summary>
    public void GetHeaderLines(out string line1, out string line2, out string line3)
    {
        // local caching
        HeaderLines hl = ReceiptForm.HeaderLinesInfo ?? (_registrationInfo != null ? HeaderLines.Load(_registrationInfo) : new HeaderLines());

        line1 = hl?.Line1 ?? String.Empty;
        line2 = hl?.Line2 ?? String.Empty;
        line3 = hl?.Line3 ?? String.Empty;
    }

    #region FiscalPrinterBase
    public override void GetVATRatesInfo(out Dictionary<FiscalPrinterTaxGroup, double> vatRates)
    {
        // Reads tax codes from _registrationInfo, so it needs a prior Connect. Keys map through
        // VATGroup.GetVATCodeValue, and ToDictionary throws if two codes map to the same group.
        // For a trader that is not VAT registered, every rate becomes 0 while the groups remain.
        var taxGroups = _registrationInfo.GetTaxCodes();
        vatRates = taxGroups.ToDictionary(
                            k => Warehouse.Business.Entities.VATGroup.GetVATCodeValue(k.Key),
                            v => !_registrationInfo.IsVatRegistered ? 0d : v.Value
                        );
    }

    public override void GetStatus()
    {
        // Reports through BusinessDomain messages instead of throwing. A reply with a Serial reads
        // Online, and an empty one reads Offline. Any exception, including a null client before
        // Connect, becomes an error message.
        try 
        {
            var strStatus = _client.GetText();
            RegistrationResponse statInfo = JsonConvert.DeserializeObject<RegistrationResponse>(strStatus);
            string msg = String.Format("{0}{1}\nSerial: {2}; TIN: {3}, Name: {4}",
                StringDecoder.GetString(442680016),
                (statInfo != null && !String.IsNullOrEmpty(statInfo.Serial)) ? "Online" : "Offline",
                statInfo?.Serial,
                statInfo?.TIN,
                statInfo?.Name
            );
            BusinessDomain.OnErrorMessage(new Warehouse.Business.Operations.MessageEventArgs(msg, ErrorSeverity.Information));
        }
        catch (Exception err)
        {
            string msg = "Device is not connected: " + err.Message;
            BusinessDomain.OnErrorMessage(new Warehouse.Business.Operations.MessageEventArgs(msg, ErrorSeverity.Error));
        }
    }

    public override void DailyZReport(bool printZReport, out string zNumber, out Dictionary<FiscalPrinterTaxGroup, double> sumByTaxGroup)
    {
        // Returns an empty Z number and no totals. Posting BusinessDomain.Now is the only device
        // action, and printZReport is not read.
        zNumber = String.Empty;
        sumByTaxGroup = new Dictionary<FiscalPrinterTaxGroup, double>();
        _client.PostTimestamp(BusinessDomain.Now);
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// A null or empty list gives cash. Otherwise the payment with the largest Quantity decides,
    /// and the stable sort keeps the earliest payment on ties. For example, card 30 and cash 70
    /// yield cash, and unmapped base types also yield cash.
    /// </summary>
    private static string SaleTypeFromPayments(BindList<Warehouse.Business.Entities.Payment> payments)
    {
        if (null == payments || 0 == payments.Count)
        {
            return "cash";
        }
        Warehouse.Business.Entities.Payment payment = payments.OrderByDescending(r => r.Quantity).FirstOrDefault();
        if (null == payment)
        {
            return "cash";
        }
        switch (payment.Type.BaseType)
        {
            case BasePaymentType.PBT_Card:
                return "card";
            case BasePaymentType.PBT_Check:
                return "cheque";
            case BasePaymentType.PBT_ID:
                return "id";
            case BasePaymentType.PBT_Odd:
                return "mobilemoney";
            default:
                return "cash";
        }
    }

    /// <summary>
    /// A null group and an empty code both fall back to the same decoded value that
    /// CashRegisterDriver returns for the Default tax group.
    /// </summary>
    private static string TaxCodeStr(Warehouse.Business.Entities.VATGroup taxGroup)
    {
        if (taxGroup == null)
        {
            return StringDecoder.GetString(442652422);
        }
        if (String.IsNullOrEmpty(taxGroup.Code))
        {
            return StringDecoder.GetString(442652422);
        }
        return taxGroup.Code;
    }

    /// <summary>
    /// Only JsonException becomes null; any other exception from the parser propagates.
    /// </summary>
    private static T DeserializeObject<T>(string response) where T : class
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(response);
        }
        catch (JsonException)
        {
            return null;
        }
    }
    #endregion
}
