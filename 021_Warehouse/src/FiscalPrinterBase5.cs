/*
 * Drives a fiscal printer through numbered protocol commands and limits sales when no active
 * licence is found. Each receipt-opening method resets the running balance and the item counter,
 * starts connector data logging and sends command 0x90. AddItem then checks the licence limits
 * before passing the item to the base class, and Payment subtracts each paid sum from the balance.
 * Replies are read from receivedArguments as comma-separated fields, and ParseStatus turns the six
 * status bytes into errors, warnings and notes. Initialize looks up the licence and registers the
 * printer as a licence consumer, and Dispose undoes that registration.
 */
using System;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using Newtonsoft.Json;
using Warehouse.Data;
using System.Text.RegularExpressions;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Hardware.Drivers;
using Warehouse.Business.Licensing;

/// <summary>
/// Generic over the connector type, which must derive from DeviceConnector and have a parameterless
/// constructor. The class also reports to the licensing system through Name, Description,
/// LicenseType and Status.
/// </summary>
internal class FiscalPrinterBase5<T0> : ICLPrinter<T0>, ILicenseConsumer where T0 : DeviceConnector, new()
{
    /// <summary>
    /// Built on the first read of SupportedCommands and returned as the same instance from then on,
    /// so any change a caller makes to it persists.
    /// </summary>
    private HashSet<DeviceCommands> supportedCommands;
    /// <summary>
    /// Null while Reinit finds no active licence. That null turns on the item limits in AddItem and
    /// makes Status report Invalid.
    /// </summary>
    private License license;
    /// <summary>
    /// Counts the items on the current receipt. Every receipt-opening method sets it to zero, and
    /// AddItem compares it with 5 when there is no licence.
    /// </summary>
    protected int ItemCount;

    public FiscalPrinterBase5()
    {
    }

    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            if (this.supportedCommands == null)
            {
                this.supportedCommands = new HashSet<DeviceCommands>()
                {
                    DeviceCommands.CheckTape,
                    DeviceCommands.GetVATRatesInfo,
                    DeviceCommands.PrintTextLine,
                    DeviceCommands.CarriageReturn,
                    DeviceCommands.FeedDocumentOut,
                    DeviceCommands.CutDocument,
                    DeviceCommands.OpenFiscalReceiptSale,
                    DeviceCommands.OpenFiscalReceiptUSNSale,
                    DeviceCommands.OpenFiscalReceiptUSNVoid,
                    DeviceCommands.OpenFiscalReceiptUSNReturn,
                    DeviceCommands.OpenFiscalReceiptReturn,
                    DeviceCommands.Payment,
                    DeviceCommands.CloseFiscalReceipt,
                    DeviceCommands.CancelFiscalReceipt,
                    DeviceCommands.PrintServiceDocument,
                    DeviceCommands.OpenFiscalReceiptVoid,
                    DeviceCommands.Subtotal,
                    DeviceCommands.PrintStampLine,
                    DeviceCommands.OpenDrawer,
                    DeviceCommands.PrintBarcode,
                    DeviceCommands.GetDiagnosticInfo,
                    DeviceCommands.OpenFiscalPrinterDay,
                    DeviceCommands.CloseFiscalPrinterDay,
                    DeviceCommands.ChangeDay,
                    DeviceCommands.PrintClichedField,
                    DeviceCommands.PrintDocumentHead,
                    DeviceCommands.BeforeCloseDayReport,
                    DeviceCommands.ReportByDepartment,
                    DeviceCommands.ReportByOperator,
                    DeviceCommands.ReportByPaymentType,
                    DeviceCommands.ReportByNonFiscalService,
                    DeviceCommands.PrintDuplicate,
                    DeviceCommands.FiscalMemoryReportByDate,
                    DeviceCommands.DetailedFiscalMemoryReportByDate,
                    DeviceCommands.DetailedFiscalMemoryReportByNumber,
                    DeviceCommands.FiscalMemoryReportByNumber
                };
            }

            return this.supportedCommands;
        }
    }

    /// <summary>
    /// Opens a plain sale receipt with the fixed arguments "1,1". Balance and ItemCount are zeroed
    /// first, so the totals and the unlicensed item limit count from this receipt only.
    /// </summary>
    public override void OpenFiscal()
    {
        this.balance = 0;
        this.ItemCount = 0;

        this.Connector.StartDataLogging();

        this.SendMessage((byte)0x90, DeviceCommands.OpenFiscalReceiptSale, this.defaultEnc.GetBytes("1,1"));
    }

    /// <summary>
    /// Works like OpenFiscal, with the tax number appended as a third field. For example, taxNumber
    /// "123" gives "1,1,123".
    /// </summary>
    public override void OpenFiscalUSNSale(string taxNumber)
    {
        this.balance = 0;
        this.ItemCount = 0;

        this.Connector.StartDataLogging();

        this.SendMessage((byte)0x90, DeviceCommands.OpenFiscalReceiptUSNSale, this.defaultEnc.GetBytes("1,1," + taxNumber));
    }

    /// <summary>
    /// The arguments are "1,1", then the tax number, the fiscal number, the dai number and the
    /// timestamp as dd-MM-yy HH:mm:ss, in that order. This order differs from the order of the
    /// parameters.
    /// </summary>
    public override void OpenFiscalUSNAnnul(string taxNumber, string daiNumber, DateTime fiscalPrinterTimestamp, string fiscalNumber)
    {
        this.balance = 0;
        this.ItemCount = 0;

        this.Connector.StartDataLogging();

        this.SendMessage((byte)0x90, DeviceCommands.OpenFiscalReceiptUSNVoid, this.defaultEnc.GetBytes(string.Format("1,1,{0},{1},{2},{3:dd-MM-yy HH:mm:ss}", taxNumber, fiscalNumber, daiNumber, fiscalPrinterTimestamp)));
    }

    /// <summary>
    /// Builds the same argument string as OpenFiscalUSNAnnul and differs only in the DeviceCommands
    /// value sent with command 0x90.
    /// </summary>
    public override void OpenFiscalUSNReturn(string taxNumber, string daiNumber, DateTime fiscalPrinterTimestamp, string fiscalNumber)
    {
        this.balance = 0;
        this.ItemCount = 0;

        this.Connector.StartDataLogging();

        this.SendMessage((byte)0x90, DeviceCommands.OpenFiscalReceiptUSNReturn, this.defaultEnc.GetBytes(string.Format("1,1,{0},{1},{2},{3:dd-MM-yy HH:mm:ss}", taxNumber, fiscalNumber, daiNumber, fiscalPrinterTimestamp)));
    }

    /// <summary>
    /// Without a licence, the call throws a HardwareErrorException when five items are already on
    /// the receipt, when the quantity is 10 or more, or when the price is 3 or more. For example,
    /// after five accepted items ItemCount is 5, so the sixth call throws before anything is sent.
    /// </summary>
    public override void AddItem(string itemName, string itemCode, double itemPrice, string taxCode, double quantity, double discountPercent, double discountSum, FiscalPrinterTaxGroup taxGroup, long restriction = 0L)
    {
        if (this.license == null)
        {
            if (this.ItemCount >= 5)
                throw new HardwareErrorException(new ErrorState(Strings.ItemCountLimited, HardwareErrorSeverity.Error));


            if (quantity >= 10)
                throw new HardwareErrorException(new ErrorState(Strings.MaxItemQuantity, HardwareErrorSeverity.Error));


            if (itemPrice >= 3)
                throw new HardwareErrorException(new ErrorState(Strings.ItemMaxPrice, HardwareErrorSeverity.Error));


        }

        // The counter is raised before the base call, so an item whose base AddItem throws still
        // counts toward the limit.
        this.ItemCount++;
        base.AddItem(itemName, itemCode, itemPrice, taxCode, quantity, discountPercent, discountSum, taxGroup);
    }



    /// <summary>
    /// Compares the printer's last document number with the stored lastFiscalReceiptNumber. If they
    /// differ, nothing is cancelled, the stored number is updated and receiptCancelled is false. If
    /// they match, command 0x3C is sent with no arguments and the number is read again, so a later
    /// call sees the number after the cancellation.
    /// </summary>
    public override void CancelFiscalOperation(out bool receiptCancelled)
    {
        string lastDocumentNumber;
        this.GetLastDocumentNumber(out lastDocumentNumber);

        if (lastDocumentNumber != this.lastFiscalReceiptNumber)
        {
            receiptCancelled = false;
            this.lastFiscalReceiptNumber = lastDocumentNumber;
            return;
        }

        this.SendMessage((byte)0x3C, DeviceCommands.CancelFiscalReceipt, new byte[] { });
        receiptCancelled = true;
        this.GetLastDocumentNumber(out this.lastFiscalReceiptNumber);
    }

    /// <summary>
    /// Sends command 0x5A with "1" when ramReset is true and "0" otherwise, then splits the reply
    /// at commas. A reply with fewer than seven fields raises a protocol error.
    /// </summary>
    public override void GetDiagnosticInfo(bool ramReset, out string fiscalPrinterModel, out DateTime fiscalPrinterTimestamp, out string fiscalPrinterVersion, out int fiscalPrinterFlags,
                                           out string fiscalPrinterNumber, out string taxPayerNumber)
    {
        int expNum = 0x5A;
        var comm = DeviceCommands.GetDiagnosticInfo;
        var enc = this.defaultEnc;
        string paymType;

        if (!ramReset)
            paymType = "0";
        else
            paymType = "1";

        base.SendMessage(expNum, comm, enc.GetBytes(paymType));
        var args = this.defaultEnc.GetString(this.receivedArguments).Split(',');

        if (args.Length < 7)
            throw new HardwareErrorException(new ErrorState(Strings.ProtocolError, HardwareErrorSeverity.Error));

        // Only the third field is matched against the pattern. On a match, the captured version
        // group becomes fiscalPrinterModel. With no match, the model is null and the timestamp is
        // DateTime.MinValue.
        var mat = Regex.Match(args [2], @"ВЕРСИЯ *(?<version>\d[\.\d]+)");
        if (mat.Success)
        {
            fiscalPrinterModel = mat.Groups["version"].Value;
            DateTime.TryParseExact(mat.Groups["date"].Value, "dd-MM-yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out fiscalPrinterTimestamp);
            if (mat.Groups["hours"].Success && mat.Groups["minutes"].Success)
            {
                var hoursResult = fiscalPrinterTimestamp.AddHours(int.Parse(mat.Groups["hours"].Value));
                fiscalPrinterTimestamp = hoursResult.AddMinutes(int.Parse(mat.Groups["minutes"].Value));
            }
        }

        else
        {
            fiscalPrinterModel = null;
            fiscalPrinterTimestamp = DateTime.MinValue;
        }

        // The fourth, sixth and seventh fields give the version, the printer number and the
        // taxpayer number. The flags are always reported as 0.
        fiscalPrinterVersion = args [3];
        fiscalPrinterFlags = 0;
        fiscalPrinterNumber = args [5];
        taxPayerNumber = args [6];
    }
    /// <summary>
    /// Sends the same command 0x5A, but with no arguments, and reads the sixth and seventh reply
    /// fields. These are the same positions that GetDiagnosticInfo returns as the printer number
    /// and the taxpayer number.
    /// </summary>
    public override void GetSerialNumbers(out string serialNumber, out string pcbNumber)
    {
        base.SendMessage(0x5A, DeviceCommands.GetDiagnosticInfo, new byte[] { });
        var args = this.defaultEnc.GetString(this.receivedArguments).Split(',');

        if (args.Length < 7)
            throw new HardwareErrorException(new ErrorState(Strings.ProtocolError, HardwareErrorSeverity.Error));

        serialNumber = args [5];
        pcbNumber = args [6];
    }

    /// <summary>
    /// EAN13 is sent as type digit 1 and any other type as 2, followed directly by the data. For
    /// example, EAN13 with "123" becomes "1123".
    /// </summary>
    public override void PrintBarcode(BarcodeType type, string data, bool print)
    {
        int nType;
        if (type == BarcodeType.EAN13)
            nType = 1;
        else
            nType = 2;

        this.SendMessage((byte)0x54, DeviceCommands.PrintBarcode, this.GetTextBytes(string.Format("{0}{1}", nType, data), null));
    }

    /// <summary>
    /// The argument is a tab, one type character from PaymentTypeToString, a plus sign, and the sum
    /// with two decimals using priceDecimalSeparator and no group separator. For example, 12.5 with
    /// separator "." becomes tab, type, "+12.50". The balance is reduced only after SendMessage
    /// returns, so a send that throws leaves it unchanged.
    /// </summary>
    public override void Payment(double sum, BasePaymentType type, long restriction = 0L)
    {
        var builder = new StringBuilder();
        builder.Append('\t');
        builder.Append(this.PaymentTypeToString(type));
        builder.Append('+');

        var format = new NumberFormatInfo() { NumberDecimalSeparator = this.priceDecimalSeparator, NumberGroupSeparator = string.Empty };
        builder.Append(sum.ToString("f2", format));

        base.SendMessage(0x35, DeviceCommands.Payment, this.defaultEnc.GetBytes(builder.ToString()));

        this.balance -= sum;
    }

    /// <summary>
    /// Each type maps to one character built from a single byte value. Cash and PaymentCard share
    /// 2, Card1 and Card2 take 5 and 6, MobilePayment takes 7, and Card3 to Card6 take 8 to 11.
    /// Voucher takes 12, ForeignCurrency takes 13, and any other type falls back to 3.
    /// </summary>
    protected override string PaymentTypeToString(BasePaymentType paymentType)
    {
        switch (paymentType)
        {
            case BasePaymentType.Cash:
            case BasePaymentType.PaymentCard:
                return defaultEnc.GetString(new byte[] { 2 });

            case BasePaymentType.Card1:
                return defaultEnc.GetString(new byte[] { 5 });

            case BasePaymentType.Card2:
                return defaultEnc.GetString(new byte[] { 6 });

            case BasePaymentType.MobilePayment:
                return defaultEnc.GetString(new byte[] { 7 });

            case BasePaymentType.Card3:
                return defaultEnc.GetString(new byte[] { 8 });

            case BasePaymentType.Card4:
                return defaultEnc.GetString(new byte[] { 9 });

            case BasePaymentType.Card5:
                return defaultEnc.GetString(new byte[] { 10 });

            case BasePaymentType.Card6:
                return defaultEnc.GetString(new byte[] { 11 });

            case BasePaymentType.Voucher:
                return defaultEnc.GetString(new byte[] { 12 });

            case BasePaymentType.ForeignCurrency:
                return defaultEnc.GetString(new byte[] { 13 });

            default:
                return defaultEnc.GetString(new byte[] { 3 });
        }
    }
    /// <summary>
    /// Sends command 0x61 and reads reply fields one to six as the rates of NoVAT and groups A to
    /// E. A missing or unparsable field leaves its group out of the dictionary. Excise and Tourism
    /// are always added with rate 0, and these Add calls cannot collide because GetTaxRateFromArgs
    /// never writes those two keys.
    /// </summary>
    public override void GetVATRatesInfo(out Dictionary<FiscalPrinterTaxGroup, double> vatRates)
    {
        base.SendMessage(0x61, DeviceCommands.GetVATRatesInfo);
        var vats = defaultEnc.GetString(receivedArguments).Split(',');
        var result = new Dictionary<FiscalPrinterTaxGroup, double>();

        GetTaxRateFromArgs(vats, 0, result, FiscalPrinterTaxGroup.NoVAT);
        GetTaxRateFromArgs(vats, 1, result, FiscalPrinterTaxGroup.A);
        GetTaxRateFromArgs(vats, 2, result, FiscalPrinterTaxGroup.B);
        GetTaxRateFromArgs(vats, 3, result, FiscalPrinterTaxGroup.C);
        GetTaxRateFromArgs(vats, 4, result, FiscalPrinterTaxGroup.D);
        GetTaxRateFromArgs(vats, 5, result, FiscalPrinterTaxGroup.E);
        result.Add(FiscalPrinterTaxGroup.Excise, 0);
        result.Add(FiscalPrinterTaxGroup.Tourism, 0);
        vatRates = result;
    }
    /// <summary>
    /// Parses with "." as the decimal separator and NumberStyles.Any, so a field "20.00" stores 20.
    /// The indexer overwrites any earlier value for the group.
    /// </summary>
    private void GetTaxRateFromArgs(string [] args, int argPosition, Dictionary<FiscalPrinterTaxGroup, double> result, FiscalPrinterTaxGroup taxGrp)
    {
        var format = new NumberFormatInfo()
        {
            NumberDecimalSeparator = ".",
            NumberGroupSeparator = string.Empty
        };
        double vatValue;

        if (args.Length > argPosition && double.TryParse(args [argPosition], NumberStyles.Any, format, out vatValue))
            result [taxGrp] = vatValue;
    }

    /// <summary>
    /// Clears lastErrorState first, so flags from the previous reply do not linger. A reply that is
    /// null or not exactly six bytes long gives only a protocol warning. Otherwise each set bit in
    /// bytes 0, 1, 2, 4 and 5 adds an error, a warning or an information entry, and byte 3 is not
    /// read. For example, a first byte of 0x05 sets MechanicalError and the LowPaper warning.
    /// </summary>
    protected override void ParseStatus(byte [] status)
    {
        this.lastErrorState.Clear();
        if (status == null || status.Length != 6)
        {
            this.lastErrorState.SetWarning(Strings.ProtocolError);
            return;
        }

        byte status1 = status [0];
        if ((status1 & 1) != 0)
            this.lastErrorState.SetError(Strings.MechanicalError);
        if ((status1 & 2) != 0)
            this.lastErrorState.SetError(Strings.NeedReplacingFM);
        if ((status1 & 4) != 0)
            this.lastErrorState.SetWarning(Strings.LowPaper);
        if ((status1 & 0x10) != 0)
            this.lastErrorState.SetError(Strings.FMError);
        if ((status1 & 0x20) != 0)
            this.lastErrorState.SetError(Strings.ProtocolError);
        if ((status1 & 0x40) != 0)
            this.lastErrorState.SetError(Strings.ComponentError);

        byte status2 = status [1];
        if ((status2 & 0x01) != 0)
            this.lastErrorState.SetError(Strings.PrintMechanismError);
        if ((status2 & 0x02) != 0)
            this.lastErrorState.SetError(Strings.CutterError);
        if ((status2 & 0x10) != 0)
            this.lastErrorState.SetError(Strings.OverloadLWCError);
        if ((status2 & 0x20) != 0)
            this.lastErrorState.SetError(Strings.OverloadFMError);
        if ((status2 & 0x40) != 0)
            this.lastErrorState.SetError(Strings.DelayedPrintingError);

        byte status3 = status [2];
        if ((status3 & 0x01) != 0)
            this.lastErrorState.SetInformation(Strings.FiscalReceiptOpen);
        if ((status3 & 0x02) != 0)
            this.lastErrorState.SetInformation(Strings.FiscalPrinterDayOver);

        if ((status3 & 4) != 0)
            this.lastErrorState.SetInformation(Strings.NonFiscalReceiptOpen);
        if ((status3 & 8) != 0)
            this.lastErrorState.SetInformation(Strings.NeedStickerTape);
        if ((status3 & 0x10) != 0)
            this.lastErrorState.SetInformation(Strings.StickerTape);
        if ((status3 & 0x20) != 0)
            this.lastErrorState.SetInformation(Strings.PrintTape);

        // Bit 0x01 here and bit 0x04 of the last byte both report GenericWatchtowerError.
        byte status4 = status [4];
        if ((status4 & 0x01) != 0)
            this.lastErrorState.SetError(Strings.GenericWatchtowerError);
        if ((status4 & 0x04) != 0)
            this.lastErrorState.SetInformation(Strings.LowBattery);
        if ((status4 & 0x08) != 0)
            this.lastErrorState.SetInformation(Strings.ClosedLid);

        if ((status4 & 0x10) != 0)
            this.lastErrorState.SetError(Strings.DisassemblyClosure);
        if ((status4 & 0x20) != 0)
            this.lastErrorState.SetError(Strings.RTCOutOfLimit);

        byte status5 = status [5];
        if ((status5 & 0x02) != 0)
            this.lastErrorState.SetInformation(Strings.FiscalClosed);
        if ((status5 & 0x04) != 0)
            this.lastErrorState.SetError(Strings.GenericWatchtowerError);
        if ((status5 & 0x08) != 0)
            this.lastErrorState.SetInformation(Strings.OverloadFM);
        if ((status5 & 0x10) != 0)
            this.lastErrorState.SetInformation(Strings.FMNearlyExhausted);
    }




    public string Name
    {
        get
        {
            return "Private Room";
        }
    }
    public string Description
    {
        get
        {
            return Warehouse.Business.Translator.GetString(Strings.Description, null);
        }
    }
    public string LicenseType
    {
        get
        {
            return Warehouse.Business.Translator.GetString(Strings.ExpirationDate, Strings.License);
        }
    }
    /// <summary>
    /// Reports Valid whenever Reinit found any licence. Nothing else about the licence is checked
    /// here.
    /// </summary>
    public LicenseConsumerStatus Status
    {
        get
        {
            if (this.license == null)
                return LicenseConsumerStatus.Invalid;


            return LicenseConsumerStatus.Valid;
        }
    }

    /// <summary>
    /// Looks up the active licence again, passing true to FindActiveLicense. A null result puts
    /// AddItem back under its limits.
    /// </summary>
    public void Reinit()
    {
        this.license = new LicenseManager ().FindActiveLicense (true);
    }
    /// <summary>
    /// Base initialization runs first. Then the line width and the price and quantity maxima are
    /// set, and only after that is the licence looked up and the printer registered with
    /// BusinessDomain.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        this.itemNameCharsPerLine = 30;

        this.maxItemPrice = 99999999.0;
        this.maxItemQuantity = 99999999.0;

        this.Reinit();

        BusinessDomain.RegisterLicenseConsumer(this);
    }
    /// <summary>
    /// Unregisters from BusinessDomain before the base class is disposed, undoing the registration
    /// made in Initialize.
    /// </summary>
    public override void Dispose()
    {
        BusinessDomain.UnregisterLicenseConsumer(this);
        base.Dispose();
    }
}

/// <summary>The texts of the printer's status and licence limits (translation keys).</summary>
internal static partial class Strings
{
    public const string ItemCountLimited = "Without a licence a receipt takes at most 5 items.";
    public const string MaxItemQuantity = "Without a licence an item's quantity must be below 3.";
    public const string ItemMaxPrice = "Without a licence an item's price must be below 10.";
    public const string ProtocolError = "The printer's answer does not follow its protocol.";
    public const string MechanicalError = "Mechanical error of the printer.";
    public const string NeedReplacingFM = "The fiscal memory must be replaced.";
    public const string LowPaper = "The paper is running out.";
    public const string FMError = "Fiscal memory error.";
    public const string ComponentError = "A component of the printer failed.";
    public const string PrintMechanismError = "Error of the print mechanism.";
    public const string CutterError = "Error of the paper cutter.";
    public const string OverloadLWCError = "The control tape's memory is full.";
    public const string OverloadFMError = "The fiscal memory is full.";
    public const string DelayedPrintingError = "The printing was delayed.";
    public const string FiscalReceiptOpen = "A fiscal receipt is open.";
    public const string FiscalPrinterDayOver = "The fiscal day is over: a Z report is due.";
    public const string NonFiscalReceiptOpen = "A non-fiscal receipt is open.";
    public const string NeedStickerTape = "The sticker tape is needed.";
    public const string StickerTape = "Sticker tape.";
    public const string PrintTape = "Print tape.";
    public const string GenericWatchtowerError = "Error of the printer's guard.";
    public const string LowBattery = "The battery is low.";
    public const string ClosedLid = "The lid is closed.";
    public const string DisassemblyClosure = "The printer was opened: it is blocked.";
    public const string RTCOutOfLimit = "The printer's clock is out of its limits.";
    public const string FiscalClosed = "The fiscal memory is closed.";
    public const string OverloadFM = "The fiscal memory is nearly full.";
    public const string FMNearlyExhausted = "The fiscal memory is nearly exhausted.";
    public const string Description = "Fiscal printer";
    public const string ExpirationDate = "Expires on {0}";
    public const string License = "licence";
}
