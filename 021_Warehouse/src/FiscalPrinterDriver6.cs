using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;

using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Hardware.Drivers;
using Warehouse.Business.Licensing;

/// <summary> Base driver for cash receipt printers that use sequence-numbered framed messages. </summary>
internal abstract partial class FiscalPrinterDriver6<TDeviceConnector>
    : CashReceiptPrinterBase<TDeviceConnector>, ICashDrawerController, ILicenseConsumer
    where TDeviceConnector : DeviceConnector, new()
{
    #region Private Fields

    /// <summary> Timeout to apply when device busy. </summary>
    protected int PollTimeoutMs = 30;

    /// <summary> Maximum time to spend checking the device's busy status value. </summary>
    protected int PollBudgetMs = 10000;

    /// <summary> Maximum time to spend sending a single command. </summary>
    protected int SendTimeoutMs = 15000;

    /// <summary> Running total of the current receipt. </summary>
    protected double RunningTotal;

    /// <summary> Sequence number. </summary>
    protected uint SequenceNumber;

    /// <summary> Operator identifier. </summary>
    protected string OperatorId;

    /// <summary> VAT registration code. </summary>
    protected string VatRegistrationCode;

    /// <summary> Last raw response. </summary>
    protected byte[] LastResponseBytes;

    /// <summary> Type of the last response. </summary>
    protected byte LastResponseType;

    /// <summary> Response status. </summary>
    protected uint LastResponseStatus;

    /// <summary> Response sub status. </summary>
    protected byte LastResponseSubStatus;

    /// <summary> Response data. </summary>
    protected byte[] ResponseData;

    /// <summary> Flag indicating whether opening the cash drawer is enabled. </summary>
    private bool cashEnabled;

    /// <summary> License. </summary>
    protected License ActiveLicense;

    /// <summary> Number of items inside a fiscal receipt. </summary>
    protected int ItemCount;

    #endregion Private Fields

    #region Constructors and Initializers

    /// <summary> Constructor. </summary>
    protected FiscalPrinterDriver6()
    {
        // Fiscal and non-fiscal text both use 34 columns, the same width PrintTextNonFiscal wraps
        // to.
        nonFiscalTextCharsPerLine = 34;
        fiscalTextCharsPerLine = 34;
        // The logo bitmap size passed to LogoRenderer is 384 × 80.
        graphicalLogoWidth = 384;
        graphicalLogoHeight = 80;
    }

    #endregion Constructors and Initializers

    #region Properties

    /// <summary>Returns the number of characters per line on the display.</summary>
    public int DisplayCharsPerLine
    {
        get { return 20; }
    }

    #endregion Properties

    #region Public Methods

    /// <summary> Initializes the printer driver. </summary>
    public override void Initialize()
    {
        // The status flags read here fill lastErrorState, which the two checks below depend on.
        GetStatus();

        bool opFlag;

        // A receipt left open by an earlier session is closed before use. The fiscal one is
        // cancelled or reversed, and the non-fiscal one is closed.
        if (lastErrorState.Check(new[] { StringDecoder.GetString(442656164) }))
        {
            CancelFiscalOperation(out opFlag);
        }

        if (lastErrorState.Check(new[] { StringDecoder.GetString(442656131) }))
        {
            CloseNonFiscal();
        }

        // The license is checked only after the device is reachable. AddItem limits items, price
        // and quantity while no license is active.
        Reinit();

        BusinessDomain.RegisterLicenseConsumer(this);
    }

    /// <summary> Connects this printer driver to the specified connection parameters. </summary>
    /// <param name="parameters">The <see cref="ConnectParametersCollection"/> used to connect to the device.</param>
    public override void Connect(ConnectParametersCollection parameters)
    {
        try
        {
            try
            {
                // An already open connection is reused rather than reopened.
                if (Connector.IsConnected == false)
                {
                    Connector.Connect();
                }

                Initialize();
                // This is read only after Initialize succeeds. If connecting fails, the previous
                // cash drawer setting stays in effect.
                cashEnabled = (bool)parameters[ConnectParameters.CashReceiptPrinterCashDrawerOpeningEnabled];
            }
            catch (System.IO.IOException ex)
            {
                throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304),
                    HardwareErrorSeverity.SemiCritical), ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304),
                    HardwareErrorSeverity.SemiCritical), ex);
            }
        }
        catch
        {
            Disconnect();
            throw;
        }

        base.Connect(parameters);
    }

    /// <summary> Disconnects this printing device from the specified connection. </summary>
    public override void Disconnect()
    {
        if (Connector != null && Connector.IsConnected)
        {
            Connector.Disconnect();
        }
    }

    /// <summary> Loads the operator identifier from the connection parameters. </summary>
    /// <param name="parameters">The <see cref="ConnectParameters"/> for this device.</param>
    protected virtual void LoadOperatorId(ConnectParametersCollection parameters)
    {
        OperatorId = (string)parameters[ConnectParameters.CashReceiptPrinterItemName];
    }

    /// <summary> Sets the value added taxes. </summary>
    /// <param name="a">Tax a rate.</param>
    /// <param name="b">Tax b rate.</param>
    /// <param name="c">Tax c rate.</param>
    /// <param name="d">Tax d rate.</param>
    /// <param name="e">Tax e rate.</param>
    /// <param name="f">Tax f rate.</param>
    public override void SetVATRates(double? a, double? b, double? c, double? d, double? e, double? f)
    {
        StringBuilder sb = new StringBuilder();
        // The registration code is forced to exactly 6 characters. Each rate field follows, then
        // two blank 4-space fields for the groups not programmed here.
        sb.Append(VatRegistrationCode.PadOrTrimRight(6, '0'));
        sb.Append(';');
        sb.Append(GetVatString(a));
        sb.Append(';');
        sb.Append(GetVatString(b));
        sb.Append(';');
        sb.Append(GetVatString(c));
        sb.Append(';');
        sb.Append(GetVatString(d));
        sb.Append(';');
        sb.Append(GetVatString(e));
        sb.Append(';');
        sb.Append(GetVatString(f));
        sb.Append(';');
        sb.Append("    ");
        sb.Append(';');
        sb.Append("    ");
        SendCommand(CommandCode.ProgramVatRates, DeviceCommands.SetVATRates, defaultEnc.GetBytes(sb.ToString()));
    }

    /// <summary> Gets the VAT string. </summary>
    /// <param name="value">The value.</param>
    /// <returns> The VAT string. </returns>
    private static string GetVatString(double? value)
    {
        // A missing rate is sent as 4 spaces, which leaves that group unset.
        if (value == null)
        {
            return "    ";
        }

        // The rate is clamped to ±99.99 so the text stays at 5 characters plus '%'. A rate of 5
        // becomes "5,00", is padded to "05,00%", and 120 is sent as "99,99%".
        value = Math.Max(value.Value, -99.99);
        value = Math.Min(value.Value, 99.99);

        NumberFormatInfo numFormatProvider = new NumberFormatInfo { NumberDecimalSeparator = "," };
        return value.Value.ToString("F2", numFormatProvider).PadLeft(5, '0') + "%";
    }

    /// <summary> Set date time. </summary>
    /// <param name="date"> The date. </param>
    public override void SetDateTime(DateTime date)
    {
        // Sent as 12 digits, year to second; for example 2-digit year, month, day, then 24-hour
        // time.
        SendCommand(CommandCode.SetDateTime, DeviceCommands.SetDateTime, defaultEnc.GetBytes(date.ToString("yyMMddHHmmss")));
    }

    /// <summary> Sets the graphical logo bitmap. </summary>
    /// <param name="pictureLocation"> The picture location. </param>
    public override void SetGraphicalLogoBitmap(string pictureLocation)
    {
        LogoRenderer.AssignPictureToPrinter(this, graphicalLogoWidth, graphicalLogoHeight, pictureLocation);
    }

    /// <summary> Opens the non fiscal. </summary>
    /// <param name="logo"> true to print the logo. </param>
    public override void OpenNonFiscal(bool logo)
    {
        StringBuilder sb = new StringBuilder("  ");
        sb.Append(OperatorId);
        SendCommand(CommandCode.OpenNonFiscal, DeviceCommands.OpenNonFiscal, GetTextBytes(sb.ToString()));
    }

    /// <summary> Prints the non fiscal. </summary>
    /// <param name="value"> The value. </param>
    public override void PrintTextNonFiscal(string value)
    {
        // Text is aligned to 34 columns first. Tabs and newlines then become plain spaces, so the
        // device receives single-line text.
        value = DriverBase.GetAlignedString(value, 34, DriverBase.TextAlign.Left);
        if (string.IsNullOrEmpty(value))
        {
            // Empty text is sent as one space, so each call still prints one line.
            value = " ";
        }
        else
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                sb.Append(char.IsWhiteSpace(c) ? ' ' : c);
            }

            value = sb.ToString();
        }

        // Lines longer than 34 characters are split into several print commands, up to 100 lines.
        foreach (string line in value.WrapLines(34, 100, true, null))
        {
            SendCommand(CommandCode.PrintNonFiscalText, DeviceCommands.PrintTextNonFiscal, GetTextBytes(line));
        }
    }

    /// <summary> Closes the NonFiscal. </summary>
    public override void CloseNonFiscal()
    {
        SendCommand(CommandCode.CloseNonFiscal, DeviceCommands.CloseNonFiscal, Array.Empty<byte>());
    }

    /// <summary> Opens the FiscalRecipt. </summary>
    public override void OpenFiscal()
    {
        // Logging starts here and stops in CloseFiscal. SendCommand also stops it on failure.
        Connector.StartDataLogging();

        SendCommand(CommandCode.OpenFiscal, DeviceCommands.OpenFiscal, GetTextBytes("  " + OperatorId));
        // The count is reset only after the device accepts the open, so the unlicensed 5-item
        // limit applies per receipt.
        ItemCount = 0;
    }

    /// <summary> Adds the item. </summary>
    /// <param name="barcode"> The barcode. </param>
    /// <param name="name"> The name. </param>
    /// <param name="quantity"> The quantity. </param>
    /// <param name="dimension"> The dimension. </param>
    /// <param name="actualPrice"> The price. </param>
    /// <param name="normalPrice"> Not used by this driver. </param>
    /// <param name="discount"> The discount. </param>
    /// <param name="taxGroup"> The tax group. </param>
    /// <param name="identifier"> number identifying an asset. </param>
    public override void AddItem(string barcode,
        string name, double quantity, string dimension,
        double actualPrice, double normalPrice, double discount, FiscalPrinterTaxGroup taxGroup, long identifier = 0)
    {
        // Without a license, a receipt accepts at most 5 items, each priced under 10 with a
        // quantity under 3. Anything beyond that is refused before anything is sent.
        if (ActiveLicense == null)
        {
            if (ItemCount >= 5)
            {
                throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649199),
                    HardwareErrorSeverity.SemiCritical), null);
            }

            if (actualPrice >= 10d)
            {
                throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649089),
                    HardwareErrorSeverity.SemiCritical), null);
            }

            if (quantity >= 3d)
            {
                throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649147),
                    HardwareErrorSeverity.SemiCritical), null);
            }
        }

        // The count is increased before the sale is sent, so a failed send still uses up one item
        // slot.
        ItemCount++;
        string productName = name.FilterControlCharacters();

        // The name field is always exactly 36 characters: cut if longer, padded with spaces if
        // shorter.
        if (productName.Length > 36)
        {
            productName = productName.Substring(0, 36);
        }
        else if (productName.Length < 36)
        {
            productName = productName.PadRight(36);
        }

        StringBuilder item = new StringBuilder(productName);
        item.Append(';');
        item.Append(GetTaxGroupCode(taxGroup));

        NumberFormatInfo format = new NumberFormatInfo
        {
            NumberDecimalSeparator = ",",
            NumberGroupSeparator = string.Empty
        };
        item.Append(';');
        // The price is rounded to cents and clamped to the range -999999.99 to 9999999.99, so the
        // text stays at 10 characters.
        actualPrice = Math.Round(actualPrice, 2, MidpointRounding.AwayFromZero);
        actualPrice = Math.Min(actualPrice, 9999999.99);
        actualPrice = Math.Max(actualPrice, -999999.99);
        string price = Math.Abs(actualPrice).ToString("f2", format);
        if (actualPrice < 0)
        {
            // A negative price keeps 10 characters by padding 9 digits after the sign. -3.2 is
            // sent as "-000003,20", while 12.5 becomes "0000012,50".
            item.AppendFormat("-{0}", price.PadLeft(9, '0'));
        }
        else
        {
            item.Append(price.PadLeft(10, '0'));
        }

        // The quantity field is only sent when the quantity is not 1. A quantity of 2.5 adds
        // "*000002,500".
        quantity = Math.Round(quantity, 3, MidpointRounding.AwayFromZero);
        quantity = Math.Min(quantity, 999999);
        if (quantity.IsEqualTo(1) == false)
        {
            format.NumberDecimalSeparator = ",";
            item.AppendFormat("*{0}", quantity.ToString("f3", format).PadLeft(10, '0'));
        }

        // The discount percentage is clamped to ±99.99 and left out entirely when zero. For
        // example, 10 is sent as "$,10,00$".
        discount = Math.Round(discount, 2, MidpointRounding.AwayFromZero);
        discount = Math.Min(discount, 99.99);
        discount = Math.Max(discount, -99.99);
        if (discount.IsZero() == false)
        {
            format.NumberDecimalSeparator = ",";
            item.AppendFormat("$,{0}$", discount.ToString("F2", format));
        }

        // The local total adds the percentage to the line value. A price of 10, quantity 2 and
        // discount 10 add 20 + 2 = 22.
        double temp = actualPrice * quantity;
        RunningTotal = Math.Round(RunningTotal + temp + temp * (discount / 100), 2, MidpointRounding.AwayFromZero);

        SendCommand(CommandCode.RegisterSale, DeviceCommands.AddItem, GetTextBytes(item.ToString()));
    }

    /// <summary> Subtotals the receipt. </summary>
    /// <param name="print">    true to print. </param>
    /// <param name="display">  true to display. </param>
    /// <param name="discount"> The discount. </param>
    public override void SubTotal(bool print, bool display, double discount)
    {
        StringBuilder data = new StringBuilder();
        data.Append(print ? "1" : "0");
        data.Append(';');
        data.Append(display ? "1" : "0");
        // Only a positive discount is sent, as an amount that is subtracted from the local running
        // total.
        if (discount > 0)
        {
            NumberFormatInfo nfi = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = string.Empty };
            data.Append(";$" + discount.ToString(nfi));
            RunningTotal -= discount;
        }

        SendCommand(CommandCode.Subtotal, DeviceCommands.SubTotal, defaultEnc.GetBytes(data.ToString()));
    }

    /// <summary> Ends the receipt. </summary>
    /// <param name="amount">  The amount. </param>
    /// <param name="type"> The type. </param>
    /// <param name="id"> The asset being assigned.</param>
    public override void Payment(double amount, BasePaymentType type, long id = 0)
    {
        StringBuilder data = new StringBuilder();
        data.Append(GetPaymentTypeCode(type));
        // A fixed field is sent between the payment code and the amount.
        data.Append("  0.00 ");
        NumberFormatInfo nfi = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = string.Empty };

        // The amount is rounded to cents and capped at 9999999.
        amount = Math.Round(amount, 2, MidpointRounding.AwayFromZero);
        amount = Math.Min(amount, 9999999);
        data.Append(amount.ToString("f2", nfi));

        // A payment is treated as ending the receipt, so the local total restarts at zero.
        RunningTotal = 0;

        SendCommand(CommandCode.Payment, DeviceCommands.Payment, GetTextBytes(data.ToString()));
    }

    /// <summary> Gets the payment type code. </summary>
    /// <param name="type"> The type. </param>
    /// <returns> String. </returns>
    protected virtual string GetPaymentTypeCode(BasePaymentType type)
    {
        switch (type)
        {
            case BasePaymentType.Advance:
            case BasePaymentType.Coupon:
                return StringDecoder.GetString(442647443);

            case BasePaymentType.BankTransfer:
                return StringDecoder.GetString(442649316);

            case BasePaymentType.Card:
                return "1";

            default:
                return "0";
        }
    }

    /// <summary> Closes the Fiscal. </summary>
    /// <param name="message"> [out] The message. </param>
    public override void CloseFiscal(out string message)
    {
        // The data log started in OpenFiscal is ended only after the close is acknowledged. A
        // failed close ends it in SendCommand instead.
        SendCommand(CommandCode.CloseFiscal, DeviceCommands.CloseFiscal, Array.Empty<byte>());
        message = null;

        Connector.FinishDataLogging();
    }

    /// <summary> Prints the text. </summary>
    /// <param name="value"> The value. </param>
    /// <param name="align"> The align. </param>
    public override void PrintTextFiscal(string value, DriverBase.TextAlign align)
    {
        value = DriverBase.GetAlignedString(value, fiscalTextCharsPerLine, align);
        PrintTextNonFiscal(value);
    }

    /// <summary> Prints the duplicate. </summary>
    public override void PrintDuplicate()
    {
        SendCommand(CommandCode.PrintDuplicate, DeviceCommands.PrintDuplicate, Array.Empty<byte>());
    }

    /// <summary>Cancels the open fiscal receipt.</summary>
    /// <param name="hasFiscalReceiptBeenBilled">True if the receipt was reversed by item lines.</param>
    public override void CancelFiscalOperation(out bool hasFiscalReceiptBeenBilled)
    {
        string message;
        // The reply is ';'-separated. Field 0 is "1" while a fiscal receipt is open. Fields 2 to 5
        // hold the amounts for groups A to D. Fields 14 to 17, present only when there are at
        // least 18 fields, hold the amounts for groups E to H.
        SendCommand(CommandCode.GetReceiptInfo, DeviceCommands.GetFiscalReceiptStatus, Array.Empty<byte>());
        string[] strings = defaultEnc.GetString(ResponseData).Split(';');
        // With no open receipt there is nothing to cancel, and nothing more is sent.
        if (strings[0] != "1")
        {
            hasFiscalReceiptBeenBilled = false;
            return;
        }

        NumberFormatInfo format = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = string.Empty };
        double valueOfSaleField = double.Parse(strings[2], format);
        double valueOfSupplyField = double.Parse(strings[3], format);
        double valueOfInterDestSupplyField = double.Parse(strings[4], format);
        double valueEfPuField = double.Parse(strings[5], format);
        double valueOfSaleFieldSecondTaxRate = 0;
        double valueOfSupplyFieldSecondTaxRate = 0;
        double valueOfInterDestSupplyFieldSecondTaxRate = 0;
        double valueEfPuFieldSecondTaxRate = 0;

        // When field 8 is 0, each non-zero group amount is reversed with a negative item of the
        // same size. Otherwise the receipt is settled by paying its total.
        var receiptLines = int.Parse(strings[8]) == 0;

        if (strings.Length >= 18)
        {
            valueOfSaleFieldSecondTaxRate = double.Parse(strings[14], format);
            valueOfSupplyFieldSecondTaxRate = double.Parse(strings[15], format);
            valueOfInterDestSupplyFieldSecondTaxRate = double.Parse(strings[16], format);
            valueEfPuFieldSecondTaxRate = double.Parse(strings[17], format);
        }

        string cancellationText = StringDecoder.GetString(442685122);
        double another = 0d;
        if (receiptLines)
        {
            if (valueOfSaleField.IsZero() == false)
            {
                AddItem(null, cancellationText, 1d, null, -valueOfSaleField, 20.00, 0d, FiscalPrinterTaxGroup.A, 0);
            }

            if (valueOfSupplyField.IsZero() == false)
            {
                AddItem(null, cancellationText, 1d, null, -valueOfSupplyField, 20.00, 0d, FiscalPrinterTaxGroup.B, 0);
            }

            if (valueOfInterDestSupplyField.IsZero() == false)
            {
                AddItem(null, cancellationText, 1d, null, -valueOfInterDestSupplyField, 20.00, 0d, FiscalPrinterTaxGroup.C, 0);
            }

            if (valueEfPuField.IsZero() == false)
            {
                AddItem(null, cancellationText, 1d, null, -valueEfPuField, 20.00, 0d, FiscalPrinterTaxGroup.D, 0);
            }

            if (valueOfSaleFieldSecondTaxRate.IsZero() == false)
            {
                AddItem(null, cancellationText, 1d, null, -valueOfSaleFieldSecondTaxRate, 20.00, 0d, FiscalPrinterTaxGroup.E, 0);
            }

            if (valueOfSupplyFieldSecondTaxRate.IsZero() == false)
            {
                AddItem(null, cancellationText, 1d, null, -valueOfSupplyFieldSecondTaxRate, 20.00, 0d, FiscalPrinterTaxGroup.F, 0);
            }

            if (valueOfInterDestSupplyFieldSecondTaxRate.IsZero() == false)
            {
                AddItem(null, cancellationText, 1d, null, -valueOfInterDestSupplyFieldSecondTaxRate, 20.00, 0d, FiscalPrinterTaxGroup.G, 0);
            }

            if (valueEfPuFieldSecondTaxRate.IsZero() == false)
            {
                AddItem(null, cancellationText, 1d, null, -valueEfPuFieldSecondTaxRate, 20.00, 0d, FiscalPrinterTaxGroup.H, 0);
            }

            hasFiscalReceiptBeenBilled = true;
        }
        else
        {
            another = valueOfSaleField + valueOfSupplyField + valueOfInterDestSupplyField + valueEfPuField + valueOfSaleFieldSecondTaxRate +
                valueOfSupplyFieldSecondTaxRate + valueOfInterDestSupplyFieldSecondTaxRate + valueEfPuFieldSecondTaxRate;
            hasFiscalReceiptBeenBilled = false;
        }

        // In the reversal path the amount stays zero, so a payment of 1 is sent to close the
        // receipt.
        if (another.IsZero())
        {
            another = 1d;
        }

        // The fallback runs in order: pay and close; if that fails, send a cancel; if the cancel
        // fails too, try a plain close.
        try
        {
            Payment(another, BasePaymentType.Cash);
            CloseFiscal(out message);

            return;
        }
        catch
        {
            try
            {
                SendCommand(CommandCode.CancelReceipt, DeviceCommands.CancelFiscalOperation, Array.Empty<byte>());
                return;
            }
            catch
            {
                CloseFiscal(out message);
            }
        }
    }

    /// <summary> Gets the status. </summary>
    public override void GetStatus()
    {
        try
        {
            SendCommand(CommandCode.GetStatus, DeviceCommands.GetStatus, Array.Empty<byte>());
        }
        catch (HardwareErrorException ex)
        {
            // The busy warning that SendCommand raises is ignored here, and the status is left as
            // it was.
            if (ex.Error.Check(new[] { StringDecoder.GetString(442653440) }))
            {
                return;
            }

            throw;
        }

        // Bytes 0 to 4 of the reply are bitmasks. Each set bit adds a warning, error or
        // information entry to lastErrorState.
        byte status = ResponseData[0];
        if ((status & 1) != 0)
        {
            lastErrorState.SetWarning(StringDecoder.GetString(442651118));
        }

        if ((status & 2) != 0)
        {
            lastErrorState.SetWarning(StringDecoder.GetString(442662753));
        }

        if ((status & 4) != 0)
        {
            lastErrorState.SetError(StringDecoder.GetString(442642429));
        }

        if ((status & 8) != 0)
        {
            lastErrorState.SetWarning(StringDecoder.GetString(442653372));
        }

        if ((status & 16) != 0)
        {
            lastErrorState.SetWarning(StringDecoder.GetString(442632257));
        }

        if ((status & 32) != 0)
        {
            lastErrorState.SetWarning(StringDecoder.GetString(442656151));
        }

        if ((status & 64) != 0)
        {
            lastErrorState.SetWarning(StringDecoder.GetString(442632167));
        }

        status = ResponseData[1];
        if ((status & 1) != 0)
        {
            lastErrorState.SetWarning(StringDecoder.GetString(442652537));
        }

        if ((status & 2) != 0)
        {
            lastErrorState.SetWarning(StringDecoder.GetString(442662707));
        }

        if ((status & 8) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442662681));
        }

        if ((status & 16) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442683976));
        }

        if ((status & 32) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442683918));
        }

        if ((status & 64) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442661349));
        }

        status = ResponseData[2];
        if ((status & 1) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442656131));
        }

        if ((status & 2) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442656164));
        }

        if ((status & 4) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442683679));
        }

        if ((status & 8) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442683857));
        }

        if ((status & 16) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442683797));
        }

        if ((status & 32) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442662697));
        }

        if ((status & 64) != 0)
        {
            lastErrorState.SetError(StringDecoder.GetString(442632088));
        }

        status = ResponseData[3];
        if ((status & 1) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442650831));
        }

        if ((status & 2) != 0)
        {
            lastErrorState.SetError(StringDecoder.GetString(442650850));
        }

        if ((status & 4) != 0)
        {
            lastErrorState.SetError(StringDecoder.GetString(442650835));
        }

        if ((status & 8) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442656304));
        }

        // This bit always adds one of two messages, whether set or clear.
        lastErrorState.SetInformation((status & 16) == 0 ? StringDecoder.GetString(442684085) : StringDecoder.GetString(442684079));
        if ((status & 32) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442656451));
        }

        if ((status & 64) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442654880));
        }

        status = ResponseData[4];
        if ((status & 1) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442684170));
        }

        if ((status & 2) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442684360));
        }

        // Bits 4 and 8 of this byte also always add one of two messages each.
        lastErrorState.SetInformation((status & 4) == 0 ? StringDecoder.GetString(442684317) : StringDecoder.GetString(442684339));
        lastErrorState.SetInformation((status & 8) == 0 ? StringDecoder.GetString(442685815) : StringDecoder.GetString(442685790));
        if ((status & 16) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442686583));
        }

        if ((status & 32) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442686518));
        }

        if ((status & 64) != 0)
        {
            lastErrorState.SetInformation(StringDecoder.GetString(442685807));
        }
    }

    /// <summary> Feed the paper. </summary>
    /// <param name="lines"> The number of lines to feed the paper. </param>
    public override void PaperFeed(int lines)
    {
        // The line count is clamped to 1 to 99.
        if (lines < 1)
        {
            lines = 1;
        }
        else if (lines > 99)
        {
            lines = 99;
        }

        byte[] parameters;
        // A single line is sent with no parameter. Larger counts are sent as one raw byte, not as
        // text.
        if (lines == 1)
        {
            parameters = new byte[0];
        }
        else
        {
            parameters = new byte[1];
            parameters[0] = (byte)lines;
        }

        SendCommand(CommandCode.PaperFeed, DeviceCommands.PaperFeed, parameters);
    }

    /// <summary> Paper cut. </summary>
    public override void PaperCut()
    {
        SendCommand(CommandCode.PaperCut, DeviceCommands.PaperCut, Array.Empty<byte>());
    }

    /// <summary> Print the barcode. </summary>
    /// <param name="type">  The type. </param>
    /// <param name="code">  The code. </param>
    /// <param name="print"> Not used by this driver. </param>
    /// <exception cref="ArgumentOutOfRangeException"> Thrown when one or more arguments are outside
    /// the required range. </exception>
    public override void PrintBarcode(BarcodeType type, string code, bool print)
    {
        string commandParameter;
        switch (type)
        {
            case BarcodeType.Code:
                commandParameter = StringDecoder.GetString(442647443);
                break;
            case BarcodeType.Code128:
                commandParameter = "0";
                break;
            case BarcodeType.EAN13:
                commandParameter = StringDecoder.GetString(442649316);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }

        // The code's length is passed to the format along with the code, so the device receives
        // both.
        SendCommand(CommandCode.PrintBarcode, DeviceCommands.PrintBarcode, GetTextBytes(string.Format(StringDecoder.GetString(442685756), commandParameter, code.Length, code)));
    }

    /// <summary> Gets a fiscal receipt status. </summary>
    /// <param name="details">   true to request the details. </param>
    /// <param name="open">      [out] true if it is open. </param>
    /// <param name="lines">     [out] The lines. </param>
    /// <param name="subTotal">  [out] The sub total. </param>
    /// <param name="sgstTotal"> [out] The sgst total. </param>
    public override void GetFiscalReceiptStatus(bool details, out bool open, out int lines, out double subTotal, out double sgstTotal)
    {
        SendCommand(CommandCode.GetFiscalReceiptStatus, DeviceCommands.GetFiscalReceiptStatus, details ? defaultEnc.GetBytes(StringDecoder.GetString(442652646)) : new byte[0]);

        // This reply is split on ',', not ';'. Both totals arrive in hundredths: 1250 gives 12.50.
        string[] strings = defaultEnc.GetString(ResponseData).Split(',');

        open = strings[0] == "1";
        lines = int.Parse(strings[1]);

        NumberFormatInfo nfi = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = string.Empty };
        subTotal = double.Parse(strings[2], nfi) / 100;
        // Field 3 is read only when details were requested; otherwise the result is 0.
        sgstTotal = details ? (double.Parse(strings[3], nfi) / 100) : 0;
    }

    /// <summary> Gets a value added tax rate information. </summary>
    /// <param name="details"> [out] The details. </param>
    public override void GetVATRatesInfo(out Dictionary<FiscalPrinterTaxGroup, double> details)
    {
        SendCommand(CommandCode.GetVatRates, DeviceCommands.GetVATRatesInfo, Array.Empty<byte>());
        string[] vats = defaultEnc.GetString(ResponseData).Split(';');

        Dictionary<FiscalPrinterTaxGroup, double> tempDetails;

        NumberFormatInfo format = new NumberFormatInfo
        {
            NumberDecimalSeparator = ",",
            NumberGroupSeparator = string.Empty
        };

        tempDetails = new Dictionary<FiscalPrinterTaxGroup, double>();
        int taxGroup = 0;
        // The field position picks the group: 0 is A and 7 is H. Extra fields are ignored. Fields
        // that are blank or unparseable are left out of the result.
        for (int f = 0; f < vats.Length; f++, taxGroup++)
        {
            double? vat = ParseVAT(vats[f], format);
            if (vat != null)
            {
                switch (taxGroup)
                {
                    case 0:
                        tempDetails.Add(FiscalPrinterTaxGroup.A, vat.Value);
                        break;

                    case 1:
                        tempDetails.Add(FiscalPrinterTaxGroup.B, vat.Value);
                        break;

                    case 2:
                        tempDetails.Add(FiscalPrinterTaxGroup.C, vat.Value);
                        break;

                    case 3:
                        tempDetails.Add(FiscalPrinterTaxGroup.D, vat.Value);
                        break;

                    case 4:
                        tempDetails.Add(FiscalPrinterTaxGroup.E, vat.Value);
                        break;

                    case 5:
                        tempDetails.Add(FiscalPrinterTaxGroup.F, vat.Value);
                        break;

                    case 6:
                        tempDetails.Add(FiscalPrinterTaxGroup.G, vat.Value);
                        break;

                    case 7:
                        tempDetails.Add(FiscalPrinterTaxGroup.H, vat.Value);
                        break;
                }
            }
        }

        details = tempDetails;
    }

    /// <summary> Parse a value added tax. </summary>
    /// <param name="vat"> The value added tax. </param>
    /// <param name="provider"> The provider. </param>
    /// <returns> Value added tax. </returns>
    private static double? ParseVAT(string vat, IFormatProvider provider)
    {
        // Only the first 5 characters are parsed, which drops the trailing '%' of a value like
        // "20,00%".
        if (!string.IsNullOrEmpty(vat) && vat.Length > 5)
        {
            vat = vat.Substring(0, 5);
        }

        double d;
        if (!double.TryParse(vat, NumberStyles.Any, provider, out d))
        {
            return null;
        }

        // A negative rate is reported as not set.
        return d >= 0 ? d : (double?)null;
    }

    /// <summary> Get the tax number. </summary>
    /// <param name="taxNumber"> [out] The tax number. </param>
    public override void GetTaxNumber(out string taxNumber)
    {
        SendCommand(CommandCode.GetTaxNumber, DeviceCommands.GetTaxNumber, Array.Empty<byte>());
        string[] strings = defaultEnc.GetString(ResponseData).Split(',');
        taxNumber = strings[0];
    }

    /// <summary> Gets a last document number. </summary>
    /// <param name="lastDocumentNumber"> [out] The last document number. </param>
    public override void GetLastDocumentNumber(out string lastDocumentNumber)
    {
        SendCommand(CommandCode.GetLastDocumentNumber, DeviceCommands.GetLastDocumentNumber, Array.Empty<byte>());
        lastDocumentNumber = defaultEnc.GetString(ResponseData);
    }

    /// <summary> Get date and time. </summary>
    /// <param name="dateTime">  [out] Date/Time of the date. </param>
    public override void GetDateTime(out DateTime dateTime)
    {
        SendCommand(CommandCode.GetDateTime, DeviceCommands.GetDateTime, Array.Empty<byte>());
        // If the reply does not match the format, the result is DateTime.MinValue.
        DateTime.TryParseExact(defaultEnc.GetString(ResponseData), StringDecoder.GetString(442653228), null, DateTimeStyles.None, out var parsedDate);

        dateTime = parsedDate;
    }

    /// <summary> Gets the serial number. </summary>
    /// <param name="serialNumber">    [out] The serial number. </param>
    /// <param name="fiscalRegister">  [out] The fiscal register. </param>
    public override void GetSerialNumbers(out string serialNumber, out string fiscalRegister)
    {
        SendCommand(CommandCode.GetSerialNumbers, DeviceCommands.GetSerialNumbers, Array.Empty<byte>());
        string response = defaultEnc.GetString(ResponseData);
        // The reply has fixed positions: the serial number in characters 0 to 7 and the fiscal
        // register in 9 to 16. It must be at least 17 characters long.
        serialNumber = response.Substring(0, 8);
        fiscalRegister = response.Substring(9, 8);
    }

    /// <summary> Daily reports. </summary>
    /// <param name="y">          Not used by this driver. </param>
    /// <param name="mF"> [out] The m f. </param>
    /// <param name="details"> [out] The details. </param>
    public override void DailyXReport(bool y, out string mF, out Dictionary<FiscalPrinterTaxGroup, double> details)
    {
        SendCommand(CommandCode.DailyReport, DeviceCommands.DailyXReport, defaultEnc.GetBytes(StringDecoder.GetString(442649291)));
        mF = string.Empty;
        details = new Dictionary<FiscalPrinterTaxGroup, double>();
    }

    /// <summary> Daily reports. </summary>
    /// <param name="y">          Not used by this driver. </param>
    /// <param name="mF">   [out] The m f. </param>
    /// <param name="details"> [out] The details. </param>
    public override void DailyZReport(bool y, out string mF, out Dictionary<FiscalPrinterTaxGroup, double> details)
    {
        SendCommand(CommandCode.DailyReport, DeviceCommands.DailyZReport, defaultEnc.GetBytes(StringDecoder.GetString(442644656)));
        mF = string.Empty;
        details = new Dictionary<FiscalPrinterTaxGroup, double>();
    }

    /// <summary> Daily reports. </summary>
    /// <param name="y">          Not used by this driver. </param>
    /// <param name="mF">  [out] The m f. </param>
    /// <param name="details"> [out] The details. </param>
    public override void DailyEJReport(bool y, out string mF, out Dictionary<FiscalPrinterTaxGroup, double> details)
    {
        SendCommand(CommandCode.DailyReport, DeviceCommands.DailyEJReport, defaultEnc.GetBytes(StringDecoder.GetString(442656107)));
        mF = string.Empty;
        details = new Dictionary<FiscalPrinterTaxGroup, double>();
    }

    /// <summary> Detail fiscal memory report by numbers. </summary>
    /// <param name="min"> The minimum. </param>
    /// <param name="max"> The maximum. </param>
    public override void DetailFMReportByNumbers(int min, int max)
    {
        List<byte> list = new List<byte>();
        // Both bounds are clamped to 0 to 9999 and sent smaller value first, so a reversed range
        // still works.
        min = Math.Min(min, 9999);
        min = Math.Max(min, 0);
        max = Math.Min(max, 9999);
        max = Math.Max(max, 0);
        int key1 = Math.Min(max, min);
        int key2 = Math.Max(max, min);
        list.AddRange(defaultEnc.GetBytes(key1.ToString(CultureInfo.InvariantCulture)));
        list.AddRange(defaultEnc.GetBytes(";"));
        list.AddRange(defaultEnc.GetBytes(key2.ToString(CultureInfo.InvariantCulture)));
        SendCommand(CommandCode.DetailedFMReportByNumbers, DeviceCommands.DetailFMReportByNumbers, list.ToArray());
    }

    /// <summary> Short FM report by numbers. </summary>
    /// <param name="min"> The minimum. </param>
    /// <param name="max"> The maximum. </param>
    public override void ShortFMReportByNumbers(int min, int max)
    {
        List<byte> list = new List<byte>();
        min = Math.Min(min, 9999);
        min = Math.Max(min, 0);
        int key1 = Math.Min(max, min);
        max = Math.Min(max, 9999);
        max = Math.Max(max, 0);
        int key2 = Math.Max(max, min);
        list.AddRange(defaultEnc.GetBytes(key1.ToString(CultureInfo.InvariantCulture)));
        list.AddRange(defaultEnc.GetBytes(";"));
        list.AddRange(defaultEnc.GetBytes(key2.ToString(CultureInfo.InvariantCulture)));
        SendCommand(CommandCode.ShortFMReportByNumbers, DeviceCommands.ShortFMReportByNumbers, list.ToArray());
    }

    /// <summary> Detail fiscal memory report by dates. </summary>
    /// <param name="min"> The minimum. </param>
    /// <param name="max"> The maximum. </param>
    public override void DetailFMReportByDates(DateTime min, DateTime max)
    {
        List<byte> list = new List<byte>();
        // The dates are sent as yyMMdd in the order given. Only the date part is used.
        list.AddRange(defaultEnc.GetBytes(min.ToString("yyMMdd")));
        list.AddRange(defaultEnc.GetBytes(";"));
        list.AddRange(defaultEnc.GetBytes(max.ToString("yyMMdd")));
        SendCommand(CommandCode.DetailedFMReportByDates, DeviceCommands.DetailFMReportByDates, list.ToArray());
    }

    /// <summary> Short FM report by dates. </summary>
    /// <param name="min"> The minimum. </param>
    /// <param name="max"> The maximum. </param>
    public override void ShortFMReportByDates(DateTime min, DateTime max)
    {
        List<byte> list = new List<byte>();
        list.AddRange(defaultEnc.GetBytes(min.ToString("yyMMdd")));
        list.AddRange(defaultEnc.GetBytes(";"));
        list.AddRange(defaultEnc.GetBytes(max.ToString("yyMMdd")));
        SendCommand(CommandCode.ShortFMReportByDates, DeviceCommands.ShortFMReportByDates, list.ToArray());
    }

    /// <summary> Operators report. </summary>
    public override void OperatorsReport()
    {
        SendCommand(CommandCode.OperatorsReport, DeviceCommands.OperatorsReport, Array.Empty<byte>());
    }

    #region ICashDrawerController Members

    /// <summary> Opens the cash drawer. </summary>
    public void OpenCashDrawer()
    {
        // When drawer opening is disabled in the connection settings, this call does nothing.
        if (cashEnabled)
        {
            SendCommand(CommandCode.OpenCashDrawer, DeviceCommands.OpenCashDrawer, Array.Empty<byte>());
        }
    }

    /// <summary> Registers the cash operations. </summary>
    /// <param name="value"> The value. </param>
    public override void RegisterCash(double value)
    {
        var sb = new StringBuilder("  ");
        sb.Append(OperatorId);
        sb.Append(';');
        sb.Append(GetPaymentTypeCode(BasePaymentType.Cash));
        sb.Append(';');

        // The cash amount is rounded to cents and capped at 9999999. The sign is kept, so a
        // negative amount is a withdrawal.
        value = Math.Round(value, 2, MidpointRounding.AwayFromZero);
        value = Math.Min(value, 9999999);

        NumberFormatInfo format = new NumberFormatInfo
        {
            NumberDecimalSeparator = ",",
            NumberGroupSeparator = string.Empty
        };
        sb.Append(value.ToString("f2", format));

        SendCommand(CommandCode.CashInOut, DeviceCommands.RegisterCash, GetTextBytes(sb.ToString()));
    }

    #endregion

    /// <summary> Clear the display. </summary>
    public virtual void DisplayClear()
    {
        SendCommand(CommandCode.DisplayClear, DeviceCommands.DisplayClear, Array.Empty<byte>());
    }

    /// <summary> Displays the DateTime. </summary>
    public virtual void DisplayShowDateTime()
    {
        SendCommand(CommandCode.DisplayDateTime, DeviceCommands.DisplayShowDateTime, Array.Empty<byte>());
    }

    /// <summary> Display the lower text. </summary>
    /// <param name="text"> The text. </param>
    public virtual void DisplayLowerText(string text)
    {
        // The text is limited to DisplayCharsPerLine (20). Empty text is sent as a single space so
        // the command still carries data.
        text = text.Trim(DisplayCharsPerLine);
        if (text.Length == 0)
        {
            text = " ";
        }

        SendCommand(CommandCode.DisplayLowerText, DeviceCommands.DisplayLowerText, GetTextBytes(text));
    }

    /// <summary> Display the upper text. </summary>
    /// <param name="text"> The text. </param>
    public virtual void DisplayUpperText(string text)
    {
        // Same 20-character limit and empty-text rule as the lower line.
        text = text.Trim(DisplayCharsPerLine);
        if (text.Length == 0)
        {
            text = " ";
        }

        SendCommand(CommandCode.DisplayUpperText, DeviceCommands.DisplayUpperText, GetTextBytes(text));
    }

    /// <summary> Display the text. </summary>
    /// <param name="text"> The text. </param>
    /// <exception cref="NotSupportedException"> Thrown when the requested operation is not supported.
    /// </exception>
    public virtual void DisplayText(string text)
    {
        throw new NotSupportedException();
    }

    /// <summary> Display the number. </summary>
    /// <param name="number"> Number of. </param>
    /// <exception cref="NotSupportedException"> Thrown when the requested operation is not supported.
    /// </exception>
    public virtual void DisplayNumber(string number)
    {
        throw new NotSupportedException();
    }

    /// <summary> Gets the tax group code. </summary>
    /// <param name="letter"> The tax group. </param>
    /// <returns> The tax group code. </returns>
    protected virtual string GetTaxGroupCode(FiscalPrinterTaxGroup letter)
    {
        switch (letter)
        {
            case FiscalPrinterTaxGroup.A:
                return StringDecoder.GetString(442685736);

            case FiscalPrinterTaxGroup.B:
                return StringDecoder.GetString(442685905);

            case FiscalPrinterTaxGroup.C:
                return StringDecoder.GetString(442685914);

            case FiscalPrinterTaxGroup.D:
                return StringDecoder.GetString(442685891);

            case FiscalPrinterTaxGroup.E:
                return StringDecoder.GetString(442685940);

            case FiscalPrinterTaxGroup.F:
                return StringDecoder.GetString(442685949);

            case FiscalPrinterTaxGroup.G:
                return StringDecoder.GetString(442685926);

            case FiscalPrinterTaxGroup.H:
                return StringDecoder.GetString(442685935);

            // Any unlisted group is sent with group B's code.
            default:
                return StringDecoder.GetString(442685905);
        }
    }

    /// <summary> Initiates the device. </summary>
    /// <returns> true if it succeeds, false if it fails. </returns>
    protected virtual bool InitDevice()
    {
        // The caller's read timeout is swapped for the short poll timeout and restored in finally,
        // even on an early return.
        var temp = Connector.ReadTimeout;

        try
        {
            Connector.ReadTimeout = PollTimeoutMs;

            var spentTime = Stopwatch.StartNew();

            // The attempt count and PollBudgetMs both limit the polling; whichever runs out first
            // ends it with false.
            for (int i = 0; i < 1000; i++)
            {
                if (spentTime.ElapsedMilliseconds >= PollBudgetMs)
                {
                    return false;
                }

                if (Connector.IsConnected == false)
                {
                    try
                    {
                        Connector.Connect();
                    }
                    catch
                    {
                        return false;
                    }
                }

                try
                {
                    // The device must echo 0x04 and then 0x05. Any other byte starts a new round
                    // instead of failing.
                    if (Connector.SendMessage(new byte[] { 0x04 }) == false)
                    {
                        continue;
                    }

                    if (Connector.ReceiveByte() != 0x04)
                    {
                        continue;
                    }

                    if (Connector.SendMessage(new byte[] { 0x05 }) == false)
                    {
                        continue;
                    }

                    if (Connector.ReceiveByte() == 0x05)
                    {
                        return true;
                    }
                }
                catch (TimeoutException)
                {
                }
            }

            return false;
        }
        finally
        {
            Connector.ReadTimeout = temp;
        }
    }

    /// <summary> Pings the printer. </summary>
    /// <remarks> Sends 0x09 and waits for 0x40 until the polling time budget is spent.</remarks>
    /// <returns> true if it succeeds, false if it fails. </returns>
    protected bool TryPing()
    {
        // Same polling pattern as InitDevice: the short read timeout is restored in finally, and
        // the loop is limited by both count and time.
        int temp = Connector.ReadTimeout;
        try
        {
            Connector.ReadTimeout = PollTimeoutMs;

            Stopwatch stopWatch = Stopwatch.StartNew();

            for (int i = 0; i < 1000; i++)
            {
                if (stopWatch.ElapsedMilliseconds >= PollBudgetMs)
                {
                    return false;
                }

                if (!Connector.IsConnected)
                {
                    try
                    {
                        Connector.Connect();
                    }
                    catch
                    {
                        return false;
                    }
                }

                // Any reply other than 0x40 counts as a failed round, not an error.
                try
                {
                    if (Connector.SendMessage(new[] { (byte)0x09 }) && Connector.ReceiveByte() == 0x40)
                    {
                        return true;
                    }
                }
                catch (TimeoutException)
                {
                }
            }

            return false;
        }
        finally
        {
            Connector.ReadTimeout = temp;
        }
    }

    /// <summary>
    /// Builds a protocol message from the specified command and data.
    /// </summary>
    private byte[] BuildMessage(byte command, byte[] data)
    {
        // Frame layout: 0x02 leader, length, sequence, command, data, two checksum characters,
        // then 0x0A. ParseResponse reads the 0x02 reply with the same length rule.
        List<byte> message = new List<byte>();

        // Add fixed leader
        message.Add(0x02);

        // Add length
        message.Add((byte)(data.Length + 3 + 0x20));

        // sequence number
        message.Add((byte)SequenceNumber);

        // Add command number
        message.Add(command);

        // Add the rest of the data
        message.AddRange(data);

        // Calculate and append the xor.
        int xor = 0;
        // The checksum XORs every byte after the 0x02 leader: length, sequence, command and data.
        for (int i = 1; i < message.Count; i++)
        {
            xor = xor ^ message[i];
        }

        // Each nibble becomes '0' plus its value, not a hex digit. An XOR of 0x3C is sent as '3'
        // followed by '0' + 12, which is '<'.
        message.Add((byte)(((xor >> 4) & 0xf) + '0'));
        message.Add((byte)(((xor >> 0) & 0xf) + '0'));

        // Add end byte
        message.Add(0x0a);

        return message.ToArray();
    }

    /// <summary> Sends a command. </summary>
    /// <exception cref="HardwareErrorException"> Thrown when a Hardware Error error condition
    /// occurs.</exception>
    /// <param name="header">     The command code. </param>
    /// <param name="command">    The command. </param>
    /// <param name="parameters"> The parameters. </param>
    public void SendCommand(CommandCode header, DeviceCommands command, byte[] parameters)
    {
        SendCommand((byte)header, command, parameters);
    }

    /// <summary> Sends a command. </summary>
    /// <remarks> Wakes the printer and sends the command, retrying until the retry count or the time
    /// budget is exhausted.</remarks>
    /// <exception cref="HardwareErrorException"> Thrown when a Hardware Error error condition
    /// occurs.</exception>
    /// <param name="header">     The command code. </param>
    /// <param name="command">    The command. </param>
    /// <param name="parameters"> The parameters. </param>
    private void SendCommand(byte header, DeviceCommands command, byte[] parameters)
    {
        // IOException and HardwareErrorException are caught below. Both end the data log before
        // the exception leaves this method.
        try
        {
            byte[] message = BuildMessage(header, parameters);
            bool busy = false;
            // The lock covers the whole exchange. Another thread cannot send between this command
            // and the read of its response, and SequenceNumber is only changed under it.
            lock (syncRoot)
            {
                Stopwatch timer = Stopwatch.StartNew();

                // The loop stops at whichever limit is reached first: Connector.MaxSendRetries
                // attempts or SendTimeoutMs elapsed.
                for (int retries = 0; retries < Connector.MaxSendRetries; ++retries)
                {
                    if (timer.ElapsedMilliseconds >= SendTimeoutMs)
                    {
                        break;
                    }

                    if (!Connector.IsConnected)
                    {
                        Connector.Connect();
                    }

                    // Reset on each attempt, so after the loop it only shows whether the last
                    // attempt failed at the handshake.
                    busy = false;

                    try
                    {
                        // The 0x04/0x05 handshake is repeated before every attempt. A failed
                        // handshake counts as one retry.
                        busy = !InitDevice();

                        if (busy)
                        {
                            continue;
                        }

                        if (!Connector.SendMessage(message))
                        {
                            continue;
                        }

                        Connector.LogTextData(string.Format(
                            StringDecoder.GetString(442660950),
                            header, command,
                            BitConverter.ToString(parameters),
                            defaultEnc.GetString(parameters)));
                    }
                    catch (TimeoutException)
                    {
                        continue;
                    }

                    try
                    {
                        // ReadResponse clears lastErrorState first, so the state checked below
                        // comes only from this response.
                        LastResponseBytes = ReadResponse();
                        ParseResponse(LastResponseBytes);

                        lastErrorState.Command = header.ToString(CultureInfo.InvariantCulture);
                        lastErrorState.DeviceCommand = command;

                        // Increment the sequence number, wrapping around to 32.
                        SequenceNumber++;

                        // The number runs from 32 to 158: after 158 it goes back to 32.
                        if (SequenceNumber >= 159)
                        {
                            SequenceNumber = 32;
                        }

                        // A parsed reply with error entries is not retried. It is thrown right
                        // away with the command code attached.
                        if (lastErrorState.Errors.Count > 0)
                        {
                            throw new HardwareErrorException(lastErrorState, header);
                        }
                        else
                        {
                            return;
                        }
                    }
                    catch (CommandNotAcknowledgedException)
                    {
                        Thread.Sleep(Connector.SendRetryWait);
                    }
                }
            }

            // Running out of time or retries raises a warning if the device stayed busy, and an
            // error otherwise. GetStatus checks for this same busy message.
            if (busy)
            {
                lastErrorState.SetWarning(StringDecoder.GetString(442653440));
            }
            else
            {
                lastErrorState.SetError(StringDecoder.GetString(442653435));
            }

            throw new HardwareErrorException(lastErrorState, null);
        }
        catch (System.IO.IOException ex)
        {
            ErrorHandling.LogError(Connector.FinishDataLogging(), ErrorSeverity.SemiCritical);
            throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304),
                HardwareErrorSeverity.SemiCritical), ex);
        }
        catch (HardwareErrorException)
        {
            ErrorHandling.LogError(Connector.FinishDataLogging(), ErrorSeverity.SemiCritical);
            throw;
        }
    }

    /// <summary> Reads a response. </summary>
    /// <exception cref="CommandNotAcknowledgedException"> Thrown when the Command Not Acknowledged
    /// error condition occurs.</exception>
    /// <returns> The raw response. </returns>
    private byte[] ReadResponse()
    {
        List<byte> response = new List<byte>();
        // Before the type byte arrives, a single byte is enough to end the loop.
        int expectedResponseLength = 1;
        LastResponseType = 0x06;
        LastResponseStatus = 0;
        LastResponseSubStatus = 0;
        LastResponseBytes = new byte[0];
        lastErrorState.Clear();

        int i = 0;
        // The counter i is reset on every byte received, so MaxReceiveRetries limits consecutive
        // timeouts rather than the total read time.
        while (i < Connector.MaxReceiveRetries)
        {
            try
            {
                byte inByte = Connector.ReceiveByte();
                i = 0;

                response.Add(inByte);
                if (response.Count == 1)
                {
                    LastResponseType = inByte;
                    switch (inByte)
                    {
                        case 0x03:
                            break;
                        case 0x06:
                            // An acknowledgement reply is always 7 bytes; ParseResponse rejects
                            // any other length.
                            expectedResponseLength = 7;
                            break;
                        // This byte is dropped. The next byte received is then treated as the type
                        // byte.
                        case 0x0e:
                            response.Clear();
                            break;
                        case 0x02:
                            // A framed reply needs its second byte before the full length is
                            // known.
                            expectedResponseLength = 2;
                            break;
                        case 0x04:
                        case 0x05:
                            // 0x04 and 0x05 are echoes of the wake handshake. They are thrown
                            // away, and waiting starts over without using up retries.
                            response.Clear();
                            i = 0;
                            Thread.Sleep(Connector.ReceiveRetryWait);
                            continue;
                        case 0x15:
                            lastErrorState.SetError(StringDecoder.GetString(442632306));
                            break;
                    }
                }
                else if (LastResponseType == 0x02 && response.Count == 2)
                {
                    // The length byte counts the payload plus 3 with a 0x20 offset. Adding 4
                    // covers the leader, checksum and end bytes, so 0x28 gives (0x28 - 0x20) + 4 =
                    // 12 bytes in total.
                    expectedResponseLength = (inByte - 0x20) + 0x04;
                }

                if (response.Count >= expectedResponseLength)
                {
                    break;
                }
            }
            catch (TimeoutException)
            {
                Thread.Sleep(Connector.ReceiveRetryWait);
                i++;
            }
            catch (UnauthorizedAccessException)
            {
                Thread.Sleep(Connector.ReceiveRetryWait);
                i++;
            }
        }

        // An empty read, or 0x15 at index 4, is reported as not acknowledged. SendCommand catches
        // that case and retries.
        if (response.Count == 0 || (response.Count > 4 && response[4] == 0x15))
        {
            throw new CommandNotAcknowledgedException(StringDecoder.GetString(442659160));
        }

        return response.ToArray();
    }

    /// <summary> Parse the response. </summary>
    /// <remarks> Parses the response message, decoding the status. </remarks>
    /// <exception cref="ArgumentNullException"> Thrown when one or more required arguments are
    /// null.</exception>
    /// <exception cref="DataException"> Thrown when the device has not sent a valid response.</exception>
    /// <param name="response"> The response. May not be null. </param>
    private void ParseResponse(byte[] response)
    {
        if (response == null)
        {
            throw new ArgumentNullException(StringDecoder.GetString(442685840));
        }

        // may not be empty
        if (response.Length < 1)
        {
            throw new DataException();
        }

        switch (response[0])
        {
            case 0x06:
                {
                    // A 0x06 reply must be exactly 7 bytes and end with 0x0A, matching the length
                    // ReadResponse waits for.
                    if (response.Length != 7)
                    {
                        throw new DataException();
                    }

                    // last byte must be 0x0A
                    if (response[6] != 0x0a)
                    {
                        throw new DataException();
                    }

                    this.LastResponseStatus = response[1];

                    // device errors
                    ParseError(response[2], response[3]);

                    Connector.LogTextData(string.Format(StringDecoder.GetString(442685880), lastErrorState));
                    break;
                }

            case 0x02:
                {
                    // This mirrors BuildMessage: the length byte minus 0x20 minus 3 gives the
                    // payload size. The payload starts at index 4, after the leader, length and
                    // two status bytes.
                    int protocolParametersLength = response[1] - 0x20 - 3;
                    this.LastResponseStatus = response[2];
                    this.LastResponseSubStatus = response[3];

                    List<byte> protocolParameters = new List<byte>();
                    for (int i = 0; i < protocolParametersLength; i++)
                    {
                        protocolParameters.Add(response[i + 4]);
                    }

                    this.ResponseData = protocolParameters.ToArray();

                    Connector.LogTextData(string.Format(StringDecoder.GetString(442655652),
                        response[3], this.LastResponseSubStatus,
                        BitConverter.ToString(ResponseData),
                        defaultEnc.GetString(ResponseData), lastErrorState));
                    break;
                }

            case 0x15: // fatal error
                if (response.Length != 1)
                {
                    throw new DataException();
                }

                lastErrorState.Clear();
                lastErrorState.SetError(StringDecoder.GetString(442632306));
                Connector.LogTextData(string.Format(StringDecoder.GetString(442685851), lastErrorState));
                break;
        }
    }

    /// <summary> Parse the error. </summary>
    /// <param name="fiscalStatus"> State of the fiscal. </param>
    /// <param name="deviceStatus"> State of the device. </param>
    private void ParseError(byte fiscalStatus, byte deviceStatus)
    {
        // Each acknowledgement replaces the earlier error state. Both the fiscal and the device
        // status code can add an entry, and codes not listed add none.
        lastErrorState.Clear();
        switch (fiscalStatus)
        {
            case 0x31:
                lastErrorState.SetError(StringDecoder.GetString(442652537));
                break;

            case 0x32:
                lastErrorState.SetError(StringDecoder.GetString(442653548));
                break;

            case 0x33:
                lastErrorState.SetWarning(StringDecoder.GetString(442653372));
                break;

            case 0x34:
            case 0x35:
            case 0x37:
                lastErrorState.SetInformation(StringDecoder.GetString(442656164));
                break;

            case 0x36:
                lastErrorState.SetInformation(StringDecoder.GetString(442656131));
                break;

            case 0x38:
                lastErrorState.SetError(StringDecoder.GetString(442650850));
                break;

            case 0x39:
                lastErrorState.SetError(StringDecoder.GetString(442655609));
                break;

            case 0x43:
                lastErrorState.SetError(StringDecoder.GetString(442642429));
                break;

            case 0x45:
                lastErrorState.SetError(StringDecoder.GetString(442632088));
                break;

            case 0x46:
                lastErrorState.SetError(StringDecoder.GetString(442652688));
                break;
        }

        switch (deviceStatus)
        {
            case 0x31:
                lastErrorState.SetError(StringDecoder.GetString(442656213));
                break;

            case 0x32:
            case 0x33:
                lastErrorState.SetError(StringDecoder.GetString(442653312));
                break;

            case 0x34:
            case 0x35:
            case 0x36:
                lastErrorState.SetError(StringDecoder.GetString(442653358));
                break;

            case 0x37:
                lastErrorState.SetError(StringDecoder.GetString(442652688));
                break;

            case 0x38:
                lastErrorState.SetError(StringDecoder.GetString(442656984));
                break;

            case 0x39:
                lastErrorState.SetError(StringDecoder.GetString(442681855));
                break;
        }
    }

    #region ILicenseConsumer Members

    /// <summary> Gets the name. </summary>
    /// <value> The name. </value>
    public string Name
    {
        get { return StringDecoder.GetString(442687401); }
    }

    /// <summary> Gets the description. </summary>
    /// <value> The description. </value>
    public string Description
    {
        get { return Translator.GetString("This application offers you support for 'SMART v.1' fiscal printer"); }
    }

    /// <summary> Gets the type of the license. </summary>
    /// <value> The type of the license. </value>
    public string LicenseType
    {
        get { return Translator.GetString(StringDecoder.GetString(442649155), StringDecoder.GetString(442649209)); }
    }

    /// <summary> Gets the status. </summary>
    /// <value> The status. </value>
    public LicenseConsumerStatus Status
    {
        // The consumer status depends only on whether ActiveLicense is null.
        get { return ActiveLicense == null ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid; }
    }

    #endregion

    /// <summary> Reinit. </summary>
    public virtual void Reinit()
    {
        // The license is checked again on every call. AddItem uses the result.
        ActiveLicense = new LicenseManager ().FindActiveLicense (false);
    }

    /// <summary> Releases the unmanaged resources used by the Printing and optionally releases the
    /// managed resources. </summary>
    public override void Dispose()
    {
        // The driver stops being a license consumer before the base class releases the connection.
        BusinessDomain.UnregisterLicenseConsumer(this);
        base.Dispose();
    }

    #endregion Public Methods

    /// <summary>
    /// The command bytes of the framed protocol: the codes of the Zeka-type printers (0x20 status, 0x24-0x28 display,
    /// 0x29 cut, 0x2A drawer, 0x2B feed, 0x2E/0x2F non-fiscal, 0x30 open, 0x31 sale, 0x33 subtotal, 0x35 payment,
    /// 0x36 cancel, 0x37 text, 0x38 close, 0x3A duplicate, 0x3B cash, 0x42 VAT, 0x48 time, 0x60-0x68 serials, VAT,
    /// tax number, receipt status and time, 0x71/0x72 last document and receipt info, 0x78-0x7D reports);
    /// the USN receipt and the barcode take free codes.
    /// </summary>
    public enum CommandCode : byte
    {
        GetStatus = 0x20,
        DisplayClear = 0x24,
        DisplayUpperText = 0x25,
        DisplayLowerText = 0x26,
        DisplayDateTime = 0x28,
        PaperCut = 0x29,
        OpenCashDrawer = 0x2A,
        PaperFeed = 0x2B,
        OpenNonFiscal = 0x2E,
        CloseNonFiscal = 0x2F,
        OpenFiscal = 0x30,
        RegisterSale = 0x31,
        Subtotal = 0x33,
        Payment = 0x35,
        CancelReceipt = 0x36,
        PrintNonFiscalText = 0x37,
        PrintText = 0x37,
        CloseFiscal = 0x38,
        CloseFiscalReceipt = 0x38,
        PrintDuplicate = 0x3A,
        CashInOut = 0x3B,
        CashOperation = 0x3B,
        OpenUsnReceipt = 0x3C,
        CloseUsnReceipt = 0x3D,
        ProgramVatRates = 0x42,
        SetDateTime = 0x48,
        SetGraphicalLogoBitmap = 0x4C,
        PrintBarcode = 0x51,
        GetSerialNumbers = 0x60,
        GetVatRates = 0x62,
        GetTaxNumber = 0x63,
        GetFiscalReceiptStatus = 0x67,
        GetDateTime = 0x68,
        GetLastDocumentNumber = 0x71,
        GetReceiptInfo = 0x72,
        DetailedFMReportByNumbers = 0x78,
        ShortFMReportByNumbers = 0x79,
        DetailedFMReportByDates = 0x7A,
        ShortFMReportByDates = 0x7B,
        DailyReport = 0x7C,
        OperatorsReport = 0x7D
    }
}
