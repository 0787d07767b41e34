/*
 * Defines a serial kitchen printer driver and a generic fiscal printer base used by other drivers.
 * The base changes the inherited command set and refuses to initialize unless the workflow
 * localization code is one of two values. Receipts open only through the three USN variants, each
 * of which starts data logging, sends command 0x30 and resets the running balance. The base also
 * parses VAT rates from a comma-separated reply, maps one close-fiscal error code to another, and
 * cancels a receipt only when the device's last document number still matches the cached one.
 * After the inherited status parsing, it decodes an error code from status byte 3.
 */
using System.Collections.Generic;
using System.Globalization;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Mono.Addins;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class Cp1250SerialDriver : KitchenPrinterDriver<SerialDeviceConnector>
{
    /// <summary>
    /// This field is filled on the first read of SupportedCommands and reused after that.
    /// </summary>
    private HashSet<DeviceCommands> supportedCommands;
    public Cp1250SerialDriver()
    {
        textCharsPerLine = 33;
    }
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> data = new SerializableDictionary<string, object>();
        data.Add(StringDecoder.GetString(442650061), true);
        data.Add(StringDecoder.GetString(442650084), true);
        data.Add(StringDecoder.GetString(442650001), 115200);
        data.Add(StringDecoder.GetString(442647933), true);
        data.Add(StringDecoder.GetString(442647913), 1250);
        data.Add(StringDecoder.GetString(442649046), true);
        return data;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[] {
            new DeviceInfo(StringDecoder.GetString(442651879), StringDecoder.GetString(442651782)),
        };
    }

    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            // The base set is copied, so adding logo, barcode and non-fiscal commands does not
            // change the set that base.SupportedCommands returns.
            if (supportedCommands == null)
            {
                supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
                supportedCommands.Add(DeviceCommands.SetLogo);
                supportedCommands.Add(DeviceCommands.PrintLogo);
                supportedCommands.Add(DeviceCommands.PrintBarcode);
                supportedCommands.Add(DeviceCommands.OpenNonFiscal);
                supportedCommands.Add(DeviceCommands.CloseNonFiscal);
            }
            return supportedCommands;
        }
    }

    public override void Connect(ConnectParametersCollection _params)
    {
        if (!Connector.IsConnected)
        {
            // There is no SetPassword call here. Only the port, the baud rate (with 9600) and the
            // encoding are set while the link is closed.
            Connector.SetPortName(_params);
            Connector.SetBaudRate(_params, 9600);
            SetEncoding(_params);
        }
        base.Connect(_params);
    }
}

/// <summary>
/// Generic over the connector type. T0 must derive from DeviceConnector and have a parameterless
/// constructor.
/// </summary>
internal class FiscalPrinterDriverBase2<T0> : ClPrinterDriver<T0> where T0 : DeviceConnector, new()
{
    private HashSet<DeviceCommands> supportedCommands;
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            if (supportedCommands == null)
            {
                // The base set is copied, then two commands are removed and six are added. The
                // result is cached in the field, so later changes to the base set are not picked
                // up by this instance.
                supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
                supportedCommands.Remove(DeviceCommands.GetCommandTable);
                supportedCommands.Remove(DeviceCommands.PrintLogo);
                supportedCommands.Add(DeviceCommands.OpenFiscal_USNSale);
                supportedCommands.Add(DeviceCommands.OpenFiscal_USNAnnul);
                supportedCommands.Add(DeviceCommands.OpenFiscal_USNReturn);
                supportedCommands.Add(DeviceCommands.GetVATRatesInfo);
                supportedCommands.Add(DeviceCommands.PuaseFiscalOperation);
                supportedCommands.Add(DeviceCommands.ExecuteSeriesCommands);
            }
            return supportedCommands;
        }
    }

    public override void Initialize()
    {
        // Initialization stops with a fatal HardwareErrorException before base.Initialize when the
        // localization code is neither of the two accepted values.
        if (!(BusinessDomain.WorkflowManager.LocalizationCode.IsIn(StringDecoder.GetString(442652605), StringDecoder.GetString(442652582))))
        {
            throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442650711), HardwareErrorSeverity.Fatal), null);
        }
        base.Initialize();
    }

    public override void OpenFiscal()
    {
        // Plain fiscal receipts are rejected here. Callers must use one of the OpenFiscalUSN
        // methods.
        throw new System.NotSupportedException();
    }

    public override void OpenFiscalUSNSale(string taxGroups)
    {
        Connector.StartDataLogging();
        // The payload is a decoded prefix, the operator password, a decoded separator and the tax
        // groups, joined and encoded with defaultEnc.
        SendMessage(0x30, DeviceCommands.OpenFiscal_USNSale, defaultEnc.GetBytes(StringDecoder.GetString(442650742) + operatorPassword + StringDecoder.GetString(442649372) + taxGroups));
        // The balance is reset only after SendMessage returns. If the send throws, the previous
        // balance stays.
        balance = 0;
    }
    public override void OpenFiscalUSNAnnul(string originalReceiptNum, string originalFPN, System.DateTime originalTimestamp, string taxGroups)
    {
        Connector.StartDataLogging();
        // This uses the same 0x30 command as a sale. It differs only by its format string, which
        // fills in the password, the original receipt number, the FPN, the timestamp and the tax
        // groups in that order.
        SendMessage(0x30, DeviceCommands.OpenFiscal_USNAnnul, defaultEnc.GetBytes(string.Format(StringDecoder.GetString(442650751), operatorPassword, originalReceiptNum, originalFPN, originalTimestamp, taxGroups)));
        balance = 0;
    }
    public override void OpenFiscalUSNReturn(string originalReceiptNum, string originalFPN, System.DateTime originalTimestamp, string taxGroups)
    {
        Connector.StartDataLogging();
        SendMessage(0x30, DeviceCommands.OpenFiscal_USNReturn, defaultEnc.GetBytes(string.Format(StringDecoder.GetString(442650637), operatorPassword, originalReceiptNum, originalFPN, originalTimestamp, taxGroups)));
        balance = 0;
    }

    public override void GetVATRatesInfo(out Dictionary<FiscalPrinterTaxGroup, double> VATRates)
    {
        // The request has no payload. The reply is read from receivedArguments, decoded and split
        // on commas, and fields 0 to 5 map to groups A to F.
        SendMessage(0x61, DeviceCommands.GetVATRatesInfo, new byte[] { });
        string[] ratesInfoSplit = defaultEnc.GetString(receivedArguments).Split(',');
        Dictionary<FiscalPrinterTaxGroup, double> parsedRates = new Dictionary<FiscalPrinterTaxGroup, double>();
        parseRateInfoSafe(ratesInfoSplit, 0, parsedRates, FiscalPrinterTaxGroup.GroupA);
        parseRateInfoSafe(ratesInfoSplit, 1, parsedRates, FiscalPrinterTaxGroup.GroupB);
        parseRateInfoSafe(ratesInfoSplit, 2, parsedRates, FiscalPrinterTaxGroup.GroupC);
        parseRateInfoSafe(ratesInfoSplit, 3, parsedRates, FiscalPrinterTaxGroup.GroupD);
        parseRateInfoSafe(ratesInfoSplit, 4, parsedRates, FiscalPrinterTaxGroup.GroupE);
        parseRateInfoSafe(ratesInfoSplit, 5, parsedRates, FiscalPrinterTaxGroup.GroupF);
        // NoTax and Unknown are always present with a rate of 0. For example, a reply with only
        // two fields gives four entries: A, B, NoTax and Unknown.
        parsedRates.Add(FiscalPrinterTaxGroup.NoTax, 0);
        parsedRates.Add(FiscalPrinterTaxGroup.Unknown, 0);
        VATRates = parsedRates;
    }

    /// <summary>
    /// Stores the field at idx under the given group only when the field exists and parses.
    /// Otherwise the dictionary is left without that group. The indexer overwrites any earlier
    /// value for the group.
    /// </summary>
    void parseRateInfoSafe(string[] parseUnit, int idx, Dictionary<FiscalPrinterTaxGroup, double> parseValues, FiscalPrinterTaxGroup Values)
    {
        // The group separator is empty, and NumberStyles.Any is used with this format, so parsing
        // does not depend on the current culture.
        NumberFormatInfo pftfinfo = new NumberFormatInfo() { NumberDecimalSeparator = StringDecoder.GetString(442646989), NumberGroupSeparator = string.Empty };
        double parsedVal;
        if (parseUnit.Length > idx && double.TryParse(parseUnit[idx], NumberStyles.Any, pftfinfo, out parsedVal))
        {
            parseValues[Values] = parsedVal;
        }
    }

    public override void CloseFiscal(out string FPN)
    {
        try
        {
            base.CloseFiscal(out FPN);
        }
        catch (HardwareErrorException erx1)
        {
            // When Unset on the first error code returns true, that code is replaced by the second
            // one before the exception is rethrown. The bare throw keeps the original stack trace.
            if (erx1.Error.Unset(StringDecoder.GetString(442652537)))
            {
                erx1.Error.SetError(StringDecoder.GetString(442652527));
            }
            throw;
        }
    }

    public override void CancelFiscalOperation(out bool Cancelled)
    {
        string lastReceiptNum;
        // The device's last document number is compared with the cached lastFiscalReceiptNumber.
        GetLastDocumentNumber(out lastReceiptNum);
        // For example, if the cache holds 105 and the device reports 106, no cancel command is
        // sent, Cancelled is false and the cache becomes 106.
        if (lastReceiptNum != lastFiscalReceiptNumber)
        {
            Cancelled = false;
            lastFiscalReceiptNumber = lastReceiptNum;
            return;
        }
        // The cancel command 0x82 is sent only when the numbers match. The number is then read
        // again, so the cache follows the device after the cancel.
        SendMessage(0x82, DeviceCommands.CancelFiscalOperation, new byte[] { });
        Cancelled = true;
        GetLastDocumentNumber(out lastFiscalReceiptNumber);
    }

    public override void Reinit()
    {
        // This only replaces the license field with the result of FindActiveLicense(true). It does
        // not call the base Reinit.
        license = new LicenseManager ().FindActiveLicense (true);
    }
    protected override void ParseStatus(byte[] ControlBytesData)
    {
        // The inherited status parsing runs first, and the error code below is applied after it.
        base.ParseStatus(ControlBytesData);
        ParseErrorStatus(ControlBytesData);
    }
    protected void ParseErrorStatus(byte[] ControlBytesData)
    {
        // Only the low seven bits of status byte 3 are used, so the array must hold at least four
        // bytes. For example, 0xC6 (198) & 127 gives 70.
        int hexAccessCode = ControlBytesData[3] & 127;
        // Codes not listed leave lastErrorState as the base parsing left it. Several codes share
        // one error, such as 76, 98, 111 and 113.
        switch (hexAccessCode)
        {
            case 30:
                lastErrorState.SetError(StringDecoder.GetString(442650835));
                break;
            case 70:
                lastErrorState.SetError(StringDecoder.GetString(442650831));
                break;
            case 71:
                lastErrorState.SetError(StringDecoder.GetString(442650850));
                break;
            case 72:
                lastErrorState.SetError(StringDecoder.GetString(442650758));
                break;
            case 76:
            case 98:
            case 111:
            case 113:
                lastErrorState.SetError(StringDecoder.GetString(442650960));
                break;
            case 82:
            case 91:
                lastErrorState.SetError(StringDecoder.GetString(442650808));
                break;
            case 102:
            case 117:
                lastErrorState.SetError(StringDecoder.GetString(442650953));
                break;
            case 107:
            case 110:
                lastErrorState.SetError(StringDecoder.GetString(442650988));
                break;
            case 124:
            case 125:
                lastErrorState.SetError(StringDecoder.GetString(442650911));
                break;
            case 126:
                lastErrorState.SetError(StringDecoder.GetString(442650895));
                break;
        }
    }
}
