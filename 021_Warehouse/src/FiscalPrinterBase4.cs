/*
 * Prints receipts on an ESC/POS printer the way a fiscal printer would: the driver itself draws
 * the header, item lines, totals, payments and footer as text, and most fiscal settings, reports
 * and queries throw NotSupportedException. A receipt runs OpenFiscal (or OpenFiscalUSNReturn),
 * then AddItem calls, then one or more Payment calls, then CloseFiscal. Totals print once, at the
 * first Payment or at CloseFiscal, and AddItem is refused once a payment exists. Per-receipt state
 * lives in instance fields: item count, running totals, VAT breakdown, payments and a log of
 * recorded commands. The open methods reset that state, and PrintDuplicate replays the log.
 * Header, totals and footer layout is delegated to a ReceiptFormatter, while text size and line
 * wrapping go through PrintMarkupText, SendTextModeCommand and PrintFreeText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Hardware.Obrarix;

internal abstract partial class FiscalPrinterBase4<T> :
    Warehouse.Hardware.Drivers.EscPOSPrinter<T>,
    ICashReceiptPrinterController,
    ICashDrawerController
    where T : DeviceConnector, new()
{
    /// <summary>
    /// Translated once in the constructor; CloseFiscal prints one of these two labels when the
    /// payments differ from the amount due.
    /// </summary>
    readonly string _changeTitle;
    readonly string _underPaymentTitle;

    /// <summary>
    /// Number of AddItem calls since the last open; Payment throws while it is zero.
    /// </summary>
    protected int ItemCount;
    /// <summary>
    /// _priceWithVAT sums price times quantity without discount amounts, while _totalToPay also
    /// adds them. Both are rounded after every item, passed to PrintTotals, and _totalToPay is what
    /// CloseFiscal compares the payments against.
    /// </summary>
    double _priceWithVAT, _totalToPay;
    /// <summary>
    /// Blank lines fed before each paper cut; zero or less feeds nothing. Set by LoadFeedLines.
    /// </summary>
    protected int FeedLines;
    /// <summary>
    /// Gates OpenCashDrawer: the drawer command is sent only when this is true and _openCdPins is
    /// not blank.
    /// </summary>
    bool _openCashDrawerBeforePrint;
    /// <summary>
    /// Comma-separated decimal byte lists sent through OpenCDCommand: _openCdCmd at the start of
    /// every receipt, _closeCmd after every cut, and _openCdPins when the drawer is opened.
    /// </summary>
    string _openCdCmd, _closeCmd, _openCdPins;
    bool _printTotalIfMin;
    /// <summary>
    /// Title used by the next OpenFiscal header; CloseFiscal clears it.
    /// </summary>
    string _fiscalTitle;
    /// <summary>
    /// Operation set by SetOperation; it is handed to the header and footer printing, and
    /// OpenFiscalUSNReturn reads its type to pick the title.
    /// </summary>
    Operation _curOp;
    ReceiptFormatter<T> _crMgr;
    HashSet<DeviceCommands> _supportedCommands;

    /// <summary>
    /// Payments of the current receipt in call order. Once non-empty, AddItem throws and
    /// CloseCashBillSum no longer prints the totals.
    /// </summary>
    readonly List<KeyValuePair<BasePaymentType, double>> _payments =
        new List<KeyValuePair<BasePaymentType, double>>();

    /// <summary>
    /// Log of the current receipt's calls, cleared and seeded with an OpenFiscal entry at each
    /// open. It is not cleared by CloseFiscal, so PrintDuplicate can replay a receipt after it is
    /// closed.
    /// </summary>
    readonly List<PrinterCommand> _orderStatements =
        new List<PrinterCommand>();

    /// <summary>
    /// VAT breakdown filled by AccumulateBreakdown for each item and read by PrintTotals; cleared
    /// at each open.
    /// </summary>
    readonly Dictionary<long, double> _bdslRem =
        new Dictionary<long, double>();

    internal FiscalPrinterBase4()
    {
        _changeTitle = Translator.GetString("Change");
        _underPaymentTitle = Translator.GetString("You must pay");
        // The formatter receives this driver so it can print through it. It exists before Connect,
        // which later loads its receipt title.
        _crMgr = ReceiptFormatter<T>.Create(this);
    }

    #region Производни

    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            // Built on first access and then the same set is returned. GetStatus is not in it, so
            // PrintFreeText skips the status query unless a derived class returns a set that
            // contains it.
            _supportedCommands ??= new HashSet<DeviceCommands>()
            {
                DeviceCommands.CloseFiscal,
                DeviceCommands.CloseNonFiscal,
                DeviceCommands.OpenFiscal,
                DeviceCommands.OpenNonFiscal,
                DeviceCommands.PrintBarcode,
                DeviceCommands.PrintKeyValueNonFiscal,
                DeviceCommands.PrintTextNonFiscal,
                DeviceCommands.PrintTitleNonFiscal,
                DeviceCommands.PrintDuplicate,
                DeviceCommands.AddItem,
                DeviceCommands.PrintFormattedTextNonFiscal,
                DeviceCommands.DailyXReport,
                DeviceCommands.FreePaper,
                DeviceCommands.OpenCashDrawer,
                DeviceCommands.OpenFiscalUSNReturn,
                DeviceCommands.PaperCut,
                DeviceCommands.Payment,
                DeviceCommands.PrintFormattedTextFiscal,
                DeviceCommands.PrintTextFiscal,
                DeviceCommands.TryPrintFormObject,
            };
            return _supportedCommands;
        }
    }

    public int NonFiscalTextCharsPerLine
    {
        // `??` binds tighter than `?:`, so a null Owner counts as no double width. Example: 48
        // characters per line with DoubleTextWidth on gives 24.
        get { return base.Owner?.DoubleTextWidth ?? false ? (textCharsPerLine / 2) : textCharsPerLine; }
    }

    public int FiscalTextCharsPerLine
    {
        // Same value as NonFiscalTextCharsPerLine; used for fiscal separator lines and the
        // signature width.
        get { return base.Owner?.DoubleTextWidth ?? false ? (textCharsPerLine / 2) : textCharsPerLine; }
    }

    public FiscalPrinterTaxGroup DefaultTaxGroup
    {
        get { return FiscalPrinterTaxGroup.A; }
    }

    public bool PrintTotalOnly { get { return _printTotalIfMin; } }

    public bool PrintsDeviceCustomText
    {
        get { return true; }
    }

    public override void Connect(ConnectParametersCollection connectParams)
    {
        // Initialize runs before the settings are read. Each cast unboxes, so every parameter must
        // be present with exactly that type or the cast throws.
        Initialize();
        _openCashDrawerBeforePrint = (bool)connectParams[ConnectParameters.OpenCashDrawer];
        _openCdCmd = (string)connectParams[ConnectParameters.InitCommands];
        _closeCmd = (string)connectParams[ConnectParameters.CloseCommands];
        _openCdPins = (string)connectParams[ConnectParameters.OpenCashDrawerCommand];
        _printTotalIfMin = (bool)connectParams[ConnectParameters.PrintTotalOnly];

        // Runs last, after the commands and options are stored.
        _crMgr.LoadReceiptTitle();
    }

    public override void Disconnect()
    {
    }

    /// <summary>
    /// The driver's attributes with the settings Connect reads, declared with their defaults for the
    /// device editor: no cash drawer, no commands before and after a document, the whole receipt.
    /// </summary>
    protected static SerializableDictionary<string, object> WithReceiptSettings(SerializableDictionary<string, object> attributes)
    {
        attributes["ConnParamOpenCashDrawerDefVal"] = false;
        attributes["ConnParamOpenCashDrawerCommandDefVal"] = "";
        attributes["ConnParamInitCommandsDefVal"] = "";
        attributes["ConnParamCloseCommandsDefVal"] = "";
        attributes["ConnParamPrintTotalOnlyDefVal"] = false;
        return attributes;
    }

    protected void LoadTextWidth(ConnectParametersCollection connectParams)
    {
        // Sets the base class field that both width properties derive from; zero here would make
        // every padded line and wrap width zero.
        textCharsPerLine = (int)connectParams[ConnectParameters.CharsInLine];
    }

    protected void LoadFeedLines(ConnectParametersCollection connectParams)
    {
        FeedLines = (int)connectParams[ConnectParameters.LinesToFeedBeforeCut];
    }

    #endregion

    #region ЗА ФИСКАЛНИ ПРИНТЕРИ

    public void SetDateTime(DateTime dateTime)
    {
        // This and the other setting, query and report members that only throw
        // NotSupportedException mean callers must handle that exception for anything outside
        // receipt printing and X/Z reports.
        throw new NotSupportedException();
    }

    public void SyncDate()
    {
        throw new NotSupportedException();
    }

    public void SyncTime()
    {
        throw new NotSupportedException();
    }

    public void SetVATRates(double? vAT_A_Rate, double? vAT_B_Rate, double? vAT_C_Rate, double? vAT_D_Rate, double? vAT_E_Rate, double? vAT_F_Rate)
    {
        throw new NotSupportedException();
    }

    public void SetFooterText(int line, string header)
    {
        throw new NotSupportedException();
    }

    public void SetPrintingOptions(bool printLogo, bool printHeader, bool printFooter, bool printVAT)
    {
        throw new NotSupportedException();
    }

    public void SetGraphicalLogo(bool printLogo)
    {
        throw new NotSupportedException();
    }

    public void SetAutoPaperCut(bool autoPaperCut)
    {
        throw new NotSupportedException();
    }

    public void SetZeroRegisterPrint(bool zeroRegisterPrint)
    {
        throw new NotSupportedException();
    }

    public void SetJournalPrintSpeed(int onTransaction, int onOperatorReports)
    {
        throw new NotSupportedException();
    }

    public void SetReceiptEndFeed(int feedSize)
    {
        throw new NotSupportedException();
    }

    public void SetBufferedPrint(bool bufferedPrint)
    {
        throw new NotSupportedException();
    }

    public void SetPrintContrast(int printingContrast)
    {
        throw new NotSupportedException();
    }

    public void SetBarcodeHeight(int barcodeHeight)
    {
        throw new NotSupportedException();
    }

    public void GetHeaderText(int line, out string header)
    {
        throw new NotSupportedException();
    }

    public void GetFooterText(int line, out string footer)
    {
        throw new NotSupportedException();
    }

    public void GetPrintingOptions(out bool printLogo, out bool printHeader, out bool printFooter, out bool printVAT)
    {
        throw new NotSupportedException();
    }

    public void GetGraphicalLogo(out bool printLogo)
    {
        throw new NotSupportedException();
    }

    public void GetAutoPaperCut(out bool autoPaperCut)
    {
        throw new NotSupportedException();
    }

    public void GetZeroRegisterPrint(out bool zeroRegisterPrint)
    {
        throw new NotSupportedException();
    }

    public void GetJournalPrintSpeed(out int onTransaction, out int onOperatorReports)
    {
        throw new NotSupportedException();
    }

    public void GetReceiptEndFeed(out int feedSize)
    {
        throw new NotSupportedException();
    }

    public void GetBufferedPrint(out bool bufferedPrint)
    {
        throw new NotSupportedException();
    }

    public void GetPrintContrast(out int printingContrast)
    {
        throw new NotSupportedException();
    }

    public void GetBarcodeHeight(out int barcodeHeight)
    {
        throw new NotSupportedException();
    }

    public void SetGraphicalLogoBitmap(string bitmapName)
    {
        throw new NotSupportedException();
    }

    public void SetTextField(int textFieldNumber, string fieldText)
    {
        throw new NotSupportedException();
    }

    public void GetTextField(int textFieldNumber, out string fieldText)
    {
        throw new NotSupportedException();
    }

    public void SetPaymentName(BasePaymentType paymentType, string caption)
    {
        throw new NotSupportedException();
    }

    public void GetPaymentName(BasePaymentType paymentType, out string caption)
    {
        throw new NotSupportedException();
    }

    public void SetReceiptCode(string code)
    {
        throw new NotSupportedException();
    }

    public void SetOrderCode(long code)
    {
        throw new NotSupportedException();
    }

    public void SetOperation(Operation curOp)
    {
        // Only stores the operation; it takes effect at the next header, footer or return title.
        _curOp = curOp;
    }

    public void SetInvoice(InvoiceBase invoice, bool forCopy)
    {
        throw new NotSupportedException();
    }

    #endregion

    #region ЗА ППС-ТА
    public virtual void SetDoubleSize(bool bold, bool double_o)
    {
        // bold selects double width and double_o double height. Example: (true, false) sends width
        // 2, height 1.
        SendTextModeCommand(bold ? 2 : 1, double_o ? 2 : 1);
    }

    protected virtual void SendTextModeCommand(int width, int height)
    {
        // Builds the ESC ! n print-mode byte: 32 sets double width and 16 double height. Example:
        // 2x2 gives 48, 1x2 gives 16, 1x1 gives 0. Any size above 1 maps to double, so 3 prints
        // like 2 unless a derived class overrides this. Each call replaces the whole mode byte.
        byte command = 0;
        if (width > 1)
            command += 32;
        if (height > 1)
            command += 16;
        SendMessage(new byte[] { 27, 33, command });
    }

    public void PrintPaddedLine(string totalText, string value, char valueChar)
    {
        // Fills the gap between label and value so the value ends at the right edge. A value wider
        // than the line gives PadRight a negative count, which throws ArgumentOutOfRangeException.
        PrintFreeText(totalText.PadRight(NonFiscalTextCharsPerLine - value.Length, valueChar) + value);
    }

    public virtual void OpenNonFiscal(bool cashOp)
    {
        // Only sends the init commands; the title and header come from PrintTitleNonFiscal.
        OpenCashDrawerBeforePrint();
    }

    public void SetTitleNonFiscal(ReceiptTitleType titleType)
    {
        throw new NotSupportedException();
    }

    public void PrintTitleNonFiscal(string title)
    {
        // Prints the title centred at double height (double width too when the owner asks), then
        // the header markup, then restores the owner's text size and left alignment. Owner must
        // not be null here.
        SetAlignment(DriverBase.TextAlign.Center);
        SetDoubleSize(Owner.DoubleTextWidth, true);
        PrintFreeText(title);
        string headerText = Owner.HeaderText;
        if (!string.IsNullOrEmpty(headerText))
            PrintMarkupText(headerText);
        SetDoubleSize(Owner.DoubleTextWidth, Owner.DoubleTextHeight);
        SetAlignment(DriverBase.TextAlign.Left);
        if (Owner.PrintDateAndTime)
        {
            string date = BusinessDomain.GetFormattedDate(BusinessDomain.Today);
            string time = BusinessDomain.Now.ToString(@"t");
            // Date at the left edge and the short time at the right edge of one line.
            PrintFreeText(date.PadRight(NonFiscalTextCharsPerLine - time.Length) + time);
        }

        PaperFeed();
    }

    public void PrintTextNonFiscal(string text)
    {
        // A lone "_" is shorthand for a full-width separator line.
        if (text == @"_")
            text = DriverBase.GetSeparatorLine(NonFiscalTextCharsPerLine);
        PrintFreeText(text);
    }

    public void PrintFormattedTextNonFiscal(string text)
    {
        if (text == @"_")
            text = DriverBase.GetSeparatorLine(NonFiscalTextCharsPerLine);
        PrintMarkupText(text);
    }

    public virtual void PrintKeyValueNonFiscal(string key, string value, string fillStr)
    {
        // fillStr must be non-empty, otherwise the fill loop below would never grow the line.
        if (key == null) throw new ArgumentNullException(nameof(key));
        if (value == null) throw new ArgumentNullException(nameof(value));
        if (fillStr == null) throw new ArgumentNullException(nameof(fillStr));
        if (string.IsNullOrEmpty(fillStr))
        {
            throw new ArgumentException("!!!");
        }

        // A "_" key prints a separator and ignores the value.
        if (key == @"_")
        {
            PrintTextNonFiscal(@"_");
            return;
        }

        int width = NonFiscalTextCharsPerLine;
        // With no room for fill, key and value are printed joined and PrintFreeText wraps them.
        if (key.Length + value.Length >= width)
        {
            PrintTextNonFiscal(key + value);
            return;
        }

        // Example: width 32, key "Total", value "12.00", fill "." gives fillWidth 27. The key is
        // padded with dots to 27 characters and the value completes 32. A multi-character fill can
        // overshoot, hence the Str.Trim to fillWidth.
        int fillWidth = width - value.Length;
        StringBuilder sb = new StringBuilder(key);
        while (sb.Length < fillWidth)
            sb.Append(fillStr);

        PrintTextNonFiscal(Str.Trim(sb.ToString(), fillWidth, false) + value);
    }

    public void AddItemNonFiscal(long receiptNumber, string itemId, string itemName, long barcode, double itemQty, string itemUM,
        double itemPrice,
        double discountPercent, double discountValue, FiscalPrinterTaxGroup taxGroup, string dimLabel, string[] dimValues)
    {
        throw new NotSupportedException();
    }

    public void AddModifiedItemNonFiscal(long receiptNumber, string itemId, string itemModId, long barcode, double itemQty, double itemQtyMod, string itemUM, double itemPrice,
        double discountPercent, double discountValue, FiscalPrinterTaxGroup taxGroup, string dimModsLabel, string dimLabel, string[] dimValues, string[] dimModValues)
    {
        throw new NotSupportedException();
    }

    public void CloseNonFiscal()
    {
        // Ends a non-fiscal slip: centred footer markup, normal size and left alignment, the
        // configured feed, a cut, then the closing commands.
        SetAlignment(DriverBase.TextAlign.Center);
        string footerText = Owner.FooterText;
        if (!string.IsNullOrEmpty(footerText))
            PrintMarkupText(footerText);
        SendTextModeCommand(1, 1);
        SetAlignment(DriverBase.TextAlign.Left);
        if (FeedLines > 0)
            PaperFeed(FeedLines);
        PaperCut();
        SendClosingCommands();
    }

    public void OpenRotatedNonFiscal(bool cashOp)
    {
        throw new NotSupportedException();
    }

    public void PrintTextRotatedNonFiscal(string text)
    {
        throw new NotSupportedException();
    }

    public void CloseRotatedNonFiscal()
    {
        throw new NotSupportedException();
    }
    #endregion

    #region Фискални операции
    public void InitFiscal(int operatorId, int operatorPassword, int serverId, int receiptLayoutTempId)
    {
        throw new NotSupportedException();
    }

    public void SetTitleFiscal(string title)
    {
        _fiscalTitle = title;
    }

    public virtual void OpenFiscal()
    {
        // The init commands go out before the header. All per-receipt state is reset after the
        // header is printed, so the header printing does not affect these accumulators.
        OpenCashDrawerBeforePrint();
        _crMgr.PrintHeader(_fiscalTitle, _curOp);
        PaperFeed();
        ItemCount = 0;
        _priceWithVAT = 0;
        _totalToPay = 0;
        _bdslRem.Clear();
        _payments.Clear();
        _orderStatements.Clear();
        // Seeds the log so a duplicate starts with a fresh open.
        _orderStatements.Add(new PrinterCommand("OpenFiscal", new object[] { }));
    }

    public void OpenFiscalUSNSale(string tin)
    {
        throw new NotSupportedException();
    }

    public void OpenFiscalUSNAnnul(string tin, string docNum, DateTime docDate, string fmNum)
    {
        throw new NotSupportedException();
    }

    public void OpenFiscalUSNReturn(string tin, string docNum, DateTime docDate, string fmNum)
    {
        // "Refund" only when the current operation is a cash refund; any other type, or no
        // operation, prints "Sale".
        bool refund = _curOp?.OperationType == OperationType.CashRefund;
        string title = refund ? Translator.GetString("Refund") : Translator.GetString("Sale");
        OpenCashDrawerBeforePrint();
        _crMgr.PrintHeader(title, _curOp);
        PaperFeed();
        ItemCount = 0;
        _priceWithVAT = 0;
        _totalToPay = 0;
        _bdslRem.Clear();
        _payments.Clear();
        _orderStatements.Clear();
        // Logged as a plain OpenFiscal, so a duplicate replays it through OpenFiscal and its
        // _fiscalTitle.
        _orderStatements.Add(new PrinterCommand("OpenFiscal", new object[] { }));
    }

    public void PrintMarkupText(string text)
    {
        // Parses underscore markup into runs tagged with a TextSize. An underscore steps the size
        // up one TextSize value, and an underscore after text closes the run and steps back down.
        // Example: "a_b_c" yields "a" Normal, "b" one step up, "c" Normal.
        var parts = new List<KeyValuePair<TextSize, string>>();
        TextSize level = TextSize.Normal;
        StringBuilder sb = new StringBuilder();
        bool justClosed = false;
        // The highest size reachable is DoubleSize, or TripleSize when the device attribute read
        // here holds a number above 2.
        TextSize maxLevel = TextSize.DoubleSize;
        object maxSize;
        if (this.GetAttributes().TryGetValue(StringDecoder.GetString(442660673), out maxSize) && Convert.ToInt32(maxSize) > 2)
            maxLevel = TextSize.TripleSize;

        foreach (char c in text)
        {
            if (level == TextSize.Normal)
            {
                // At normal size an underscore flushes pending text and opens the next size. It is
                // never printed.
                if (c == '_')
                {
                    if (sb.Length > 0)
                    {
                        parts.Add(new KeyValuePair<TextSize, string>(level, sb.ToString()));
                        sb.Clear();
                    }
                    level++;
                }
                else
                    sb.Append(c);
                justClosed = false;
            }
            else if (level == maxLevel)
            {
                if (c == '_' && sb.Length > 0)
                {
                    parts.Add(new KeyValuePair<TextSize, string>(level, sb.ToString()));
                    sb.Clear();
                    level--;
                    justClosed = true;
                }
                else
                {
                    sb.Append(c);
                    justClosed = false;
                }
            }
            else if (c == '_')
            {
                // At middle sizes, an underscore after text closes the run. An underscore straight
                // after a close steps down one more level. Otherwise it steps up.
                if (sb.Length > 0)
                {
                    parts.Add(new KeyValuePair<TextSize, string>(level, sb.ToString()));
                    sb.Clear();
                    level--;
                    justClosed = true;
                }
                else if (justClosed)
                    level--;
                else
                    level++;
            }
            else
            {
                sb.Append(c);
                justClosed = false;
            }
        }

        // Trailing text is flushed at whatever level is open, so an unclosed run still prints at
        // its larger size.
        if (sb.Length > 0)
        {
            parts.Add(new KeyValuePair<TextSize, string>(level, sb.ToString()));
            sb.Clear();
        }

        // None never matches a run, so the first run always sends its size command, and later runs
        // send one only when the size changes.
        TextSize currentSize = TextSize.None;
        foreach (KeyValuePair<TextSize, string> part in parts)
        {
            if (currentSize != part.Key)
            {
                int width = 1;
                if (part.Key == TextSize.DoubleSize || part.Key == TextSize.DoubleWidth)
                    width = 2;
                else if (part.Key == TextSize.TripleSize || part.Key == TextSize.TripleWidth)
                    width = 3;

                int height = 1;
                if (part.Key == TextSize.DoubleSize || part.Key == TextSize.DoubleHeight)
                    height = 2;
                else if (part.Key == TextSize.TripleSize || part.Key == TextSize.TripleHeight)
                    height = 3;

                SendTextModeCommand(width, height);
                currentSize = part.Key;
            }

            // Line breaks inside a run become separate printed lines; empty entries are dropped,
            // so blank lines in markup are not printed.
            foreach (string line in part.Value.Split(new[] { "\r\n", StringDecoder.GetString(442660708) }, StringSplitOptions.RemoveEmptyEntries))
                PrintFreeText(line);
        }
    }

    public virtual void AddItem(string receiptLine, string itemName, double itemQty, string itemUM, double itemPrice,
        double discountPercent, double discountValue, FiscalPrinterTaxGroup taxGroup, long barcode = 0)
    {
        // Items cannot be added after the first payment.
        if (_payments.Count > 0)
        {
            lastErrorState.SetError(DeviceMessageID.FormTextClosed);
            throw new HardwareErrorException(lastErrorState, null);
        }

        itemPrice = Currency.Round(itemPrice);
        itemQty = Quantity.Round(itemQty);
        int width = NonFiscalTextCharsPerLine;
        // The name is cut to the line width before layout.
        itemName = Str.Trim(itemName, width, false);
        string qty = Quantity.ToString(itemQty);
        string price = Currency.ToString(itemPrice);
        string total = Currency.ToString(itemQty * itemPrice);
        string vatCode = VATGroup.GetVATCode(taxGroup);
        string line = _crMgr.BuildLine(itemUM, qty, price, total, vatCode);
        // Example: width 32, name "Milk" and a 17-character line fit (4+17+1 ≤ 32), so the name is
        // padded to 15 and the line follows. Otherwise the name prints alone and the line is
        // right-aligned below it.
        if (itemName.Length + line.Length + 1 <= width)
            PrintFreeText(itemName.PadRight(width - line.Length) + line);
        else
        {
            PrintFreeText(itemName);
            PrintFreeText(line.PadLeft(width));
        }

        double disPrice;
        // The discount amount is price × discountValue / 100 × quantity, and only for a positive
        // price. Example: price 10, qty 2, discountValue -10 gives -2, so the line total is 18.
        if (!Number.IsZero(discountValue) && itemPrice > 0)
        {
            disPrice = itemPrice * discountValue / 100 * itemQty;
            PrintFreeText(_crMgr.FormatDiscountLine(discountValue, disPrice));
        }
        else
            disPrice = 0;

        // Unrounded line total including the discount amount; it feeds the VAT breakdown, while
        // the running totals are rounded below.
        double lineTotal = itemPrice * itemQty + disPrice;
        _priceWithVAT = Currency.Round(_priceWithVAT + itemPrice * itemQty);
        _totalToPay = Currency.Round(_totalToPay + itemPrice * itemQty + disPrice);
        (VATGroup.Cache.GetByCode(vatCode) ?? VATGroup.Cache.GetById(VATGroup.DefaultVATGroupId))
            .AccumulateBreakdown(lineTotal, true, _bdslRem);

        ItemCount++;
        // Logged with the rounded price and quantity and the trimmed name, so a duplicate reprints
        // the same values.
        _orderStatements.Add(new PrinterCommand("AddItem",
            new object[] { receiptLine, itemName, itemQty, itemUM, itemPrice, discountPercent, discountValue, taxGroup }));
    }

    public void SubTotal(bool printText, bool displayText, double displayTextLinex)
    {
        throw new NotSupportedException();
    }

    public void Payment(double value, BasePaymentType paymentType, long payTypeId = 0)
    {
        // Runs before the item check and before this payment is added, so the totals print just
        // ahead of the first payment line.
        CloseCashBillSum();
        if (ItemCount == 0)
        {
            lastErrorState.SetError(DeviceMessageID.FormTextClosed);
            throw new HardwareErrorException(lastErrorState, null);
        }

        value = Currency.Round(value);

        var paymentName = _crMgr.GetPaymentTypePairs();

        // A payment line prints only when the formatter lists this payment type; unlisted types
        // are still recorded and counted.
        foreach (var pmt in paymentName)
        {
            if (pmt.Key == (int)paymentType)
            {
                PrintPaddedLine(pmt.Value, Currency.ToString(value), ' ');
                break;
            }
        }

        _payments.Add(new KeyValuePair<BasePaymentType, double>(paymentType, value));

        _orderStatements.Add(new PrinterCommand("Payment", new object[] { value, paymentType, payTypeId }));
    }

    void CloseCashBillSum()
    {
        // With any payment recorded the totals were already printed, so they appear once per
        // receipt.
        if (_payments.Count > 0)
            return;

        PaperFeed();

        _crMgr.PrintTotals(_totalToPay, _priceWithVAT, _bdslRem);
    }

    public void CloseFiscal(out string fiscalrecordNum)
    {
        // Prints the totals here when the receipt is closed without any Payment call.
        CloseCashBillSum();

        double totalPayment = _payments.Sum(p => p.Value);

        // Example: due 17.50, paid 20.00 prints change 2.50; paid 15.00 prints 2.50 under "You
        // must pay". Equal amounts print neither line.
        if (!Number.IsEqualTo(totalPayment, _totalToPay))
        {
            if (totalPayment > _totalToPay)
                PrintPaddedLine(_changeTitle, Currency.ToString(totalPayment - _totalToPay), ' ');
            else
                PrintPaddedLine(_underPaymentTitle, Currency.ToString(_totalToPay - totalPayment), ' ');
        }

        _crMgr.PrintFooter(_curOp);

        SendTextModeCommand(1, 1);
        SetAlignment(DriverBase.TextAlign.Left);

        if (FeedLines > 0)
            PaperFeed(FeedLines);

        PaperCut();

        _orderStatements.Add(new PrinterCommand("CloseFiscal", new object[] { }));
        // No fiscal record number exists for this printer, so the out value is always null.
        fiscalrecordNum = null;
        _fiscalTitle = null;
        SendClosingCommands();
    }

    public void CancelFiscalOperation(out bool cancelled)
    {
        throw new NotSupportedException();
    }

    public void PrintTextFiscal(string text, DriverBase.TextAlign align)
    {
        _crMgr.PrintAlignedText(text, align);
        // Logged with its alignment so a duplicate reproduces the layout.
        _orderStatements.Add(new PrinterCommand("PrintText", new object[] { text, align }));
    }

    public void PrintFormattedTextFiscal(string text)
    {
        if (text == @"_")
            text = DriverBase.GetSeparatorLine(FiscalTextCharsPerLine);
        PrintMarkupText(text);
        // Logs the text after separator expansion.
        _orderStatements.Add(new PrinterCommand("PrintFormattedText", new object[] { text }));
    }

    public void PrintDuplicate()
    {
        // Nothing to replay before the first open.
        if (_orderStatements.Count == 0)
            return;

        // Iterates over a copy because replayed commands call methods of this class that clear and
        // append to _orderStatements.
        foreach (PrinterCommand stmt in _orderStatements.ToList())
            stmt.Run(this);
    }

    public void PaperFeed(int lines)
    {
        for (int i = 0; i < lines; i++)
            PaperFeed();
    }

    public void PrintSignature(SaleSignature signature)
    {
        // Width rounded down to a multiple of 7. Example: 48 gives 42, 32 gives 28. Both blocks
        // print through PrintTextFiscal, so they are logged for duplicates.
        int width = FiscalTextCharsPerLine / 7 * 7;
        if (!string.IsNullOrWhiteSpace(signature.InternalInfo))
        {
            PrintTextFiscal(Translator.GetString(StringDecoder.GetString(442660815)), DriverBase.TextAlign.Center);
            foreach (string line in Str.WrapLines(signature.InternalInfo, width, 10, true, null))
                PrintTextFiscal(line, DriverBase.TextAlign.Left);
        }

        if (!string.IsNullOrWhiteSpace(signature.ReceiptInfo))
        {
            PrintTextFiscal(Translator.GetString(StringDecoder.GetString(442660836)), DriverBase.TextAlign.Center);
            foreach (string line in Str.WrapLines(signature.ReceiptInfo, width, 10, true, null))
                PrintTextFiscal(line, DriverBase.TextAlign.Left);
        }
    }

    public void SetPrintFonts(bool stmtFont, bool recNumFont)
    {
        throw new NotSupportedException();
    }
    #endregion

    public override void PrintFreeText(string text)
    {
        // Polls the device status before each line only when GetStatus is among the supported
        // commands.
        if (SupportedCommands.Contains(DeviceCommands.GetStatus))
            GetStatus();
        // Null prints an empty line.
        if (text == null)
            text = string.Empty;
        // "<br>" becomes a line break, and carriage returns become line feeds before wrapping to
        // the line width. Every call ends with CRLF, so each call starts a new line.
        text = text.Replace("<br>", "\r\n");
        text = text.Replace('\r', '\n');
        text = Str.Wrap(text, NonFiscalTextCharsPerLine);
        text += "\r\n";
        SendMessage(GetTextBytes(text));
    }

    #region Отчети
    public void GetFiscalReceiptStatus(bool logicNumber, out bool status, out int receiptNum, out double salesSum, out double cashSum)
    {
        throw new NotSupportedException();
    }

    public void GetDiagnosticInfo(bool full, out string modelVer, out DateTime firmwareDate, out string firmwareVer, out int chkSum, out string hwConfig,
        out string fixedSerialNumber)
    {
        throw new NotSupportedException();
    }

    public void GetVATRatesInfo(out Dictionary<FiscalPrinterTaxGroup, double> vatRates)
    {
        throw new NotSupportedException();
    }

    public void GetTaxNumber(out string taxNumber)
    {
        throw new NotSupportedException();
    }

    public void GetLastDocumentNumber(out string docNumber)
    {
        throw new NotSupportedException();
    }

    public void GetConstants(out Dictionary<string, string> constants)
    {
        throw new NotSupportedException();
    }

    public void GetDateTime(out DateTime dateTime)
    {
        throw new NotSupportedException();
    }

    public void GetMeasuringUnits(out Dictionary<int, string> measUnits)
    {
        throw new NotSupportedException();
    }

    public void GetSerialNumbers(out string eJSignMass, out string fSFactoryNumber)
    {
        throw new NotSupportedException();
    }

    public void DailyXReport(bool logicNumber, out string report, out Dictionary<FiscalPrinterTaxGroup, double> taxAmounts)
    {
        // X and Z reports differ only in title and the final flag; both return an empty report
        // text and an empty tax map.
        ZReportPrinter.PrintZReport(this, Translator.GetString("Daily X report"), false);
        report = string.Empty;
        taxAmounts = new Dictionary<FiscalPrinterTaxGroup, double>();
    }

    public void DailyZReport(bool freeDayReport, out string report, out Dictionary<FiscalPrinterTaxGroup, double> taxAmounts)
    {
        ZReportPrinter.PrintZReport(this, Translator.GetString("Daily Z report"), true);
        report = string.Empty;
        taxAmounts = new Dictionary<FiscalPrinterTaxGroup, double>();
    }

    public void ReprintZReport(DateTime day)
    {
        throw new NotSupportedException();
    }

    public void DailyEJReport(bool logicNumber, out string report, out Dictionary<FiscalPrinterTaxGroup, double> taxAmounts)
    {
        throw new NotSupportedException();
    }

    public void DetailFMReportByNumbers(int fromNum, int toNum)
    {
        throw new NotSupportedException();
    }

    public void ShortFMReportByNumbers(int fromNum, int toNum)
    {
        throw new NotSupportedException();
    }

    public void DetailFMReportByDates(DateTime fromDate, DateTime toDate)
    {
        throw new NotSupportedException();
    }

    public void ShortFMReportByDates(DateTime fromDate, DateTime toDate)
    {
        throw new NotSupportedException();
    }

    public void OperatorsReport()
    {
        throw new NotSupportedException();
    }

    public void RAMResetsReport()
    {
        throw new NotSupportedException();
    }

    public void VATRateChangesReport()
    {
        throw new NotSupportedException();
    }

    #endregion

    #region Касови операции
    public void RegisterCash(double amount)
    {
        throw new NotSupportedException();
    }

    public void RegisterCashExtended(double amount, string clientTin, string clientName)
    {
        throw new NotSupportedException();
    }
    #endregion

    #region Управление на касовото чекмедже

    public virtual void OpenCashDrawerBeforePrint()
    {
        // Sends the init commands (InitCommands) at the start of each receipt or slip; nothing is
        // sent when they are blank.
        if (!string.IsNullOrWhiteSpace(_openCdCmd))
            OpenCDCommand(_openCdCmd);
    }

    public virtual void SendClosingCommands()
    {
        // Sent after each cut by CloseFiscal and CloseNonFiscal.
        if (!string.IsNullOrWhiteSpace(_closeCmd))
            OpenCDCommand(_closeCmd);
    }

    public virtual void OpenCashDrawer()
    {
        // Opens the drawer only when the OpenCashDrawer option is on and a drawer command is
        // configured.
        if (_openCashDrawerBeforePrint && !string.IsNullOrWhiteSpace(_openCdPins))
            OpenCDCommand(_openCdPins);
    }

    private void OpenCDCommand(string cDCode)
    {
        // Parses comma-separated decimal bytes. Example: "27,112,0" sends three bytes. Entries
        // that do not parse as 0–255 are skipped, and the remaining bytes are still sent, even if
        // none are left.
        var codes = new List<byte>();
        foreach (string code in cDCode.Split(','))
        {
            if (byte.TryParse(code, out var b))
                codes.Add(b);
        }
        SendMessage(codes.ToArray());
    }

    #endregion

    #region ReceiptFormatter bridge
    public bool TryPrintFormObject(DocumentBase frm)
    {
        // Returns the formatter's answer; the configured feed is passed along for its printing.
        return _crMgr.CanPrintDocument(frm, FeedLines);
    }

    void ICashReceiptPrinterController.PrintBarcode(BarcodeType codeType, string barcode, bool rotated)
    {
        // Explicit interface member that forwards to the base ESC/POS barcode printing.
        base.PrintBarcode(codeType, barcode, rotated);
    }

    #endregion
}
