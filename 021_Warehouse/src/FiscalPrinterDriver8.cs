/*
 * Drives a serial cash-receipt printer by framing text commands with a checksum and exchanging
 * them under a lock, while tracking the receipt total in memory. OpenFiscal resets that state.
 * AddItem checks license limits and sends a sale line plus an optional percentage adjustment.
 * Payment only collects sums per type, and CloseFiscal sends them and pays whatever remains as
 * Other. Each command passes through SendCommand, SendFiscalCommand and CreateCommandBuffer, with
 * AbortCommand refreshing the receipt-open flag before sending. Initialize cancels any receipt
 * left open and registers the driver as a license consumer, which Dispose undoes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Business.Licensing;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

internal class FiscalPrinterDriver8 : CashReceiptPrinterBase<SerialDeviceConnector>, ILicenseConsumer
{
    /// <summary>
    /// Each value is cast to the single command byte that CreateCommandBuffer places right after
    /// the header.
    /// </summary>
    protected enum PrinterCommandCode
    {
        UtilityFunction = 67,
        PrintDuplicate = 68,
        TotalOrPayment = 69,
        SelectItem = 76,
        SpecialTraderInfo = 88,
        CancelCurrentReceiptOperation = 90,
        ZReport = 90
    }

    /// <summary>
    /// Sent as two characters inside every AbortCommand status request; set in Connect.
    /// </summary>
    private string password;
    /// <summary>
    /// Used through NumberFormatInfo with an empty group separator: the first for prices, discounts
    /// and payments, the second for quantities.
    /// </summary>
    private string defSeparator = "\x2e";
    private string quantSeparator = "\x2e";

    HashSet<DeviceCommands> supportedCommands;
    /// <summary>
    /// Built on first access and reused afterwards.
    /// </summary>
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            if (supportedCommands == null)
            {
                supportedCommands = new HashSet<DeviceCommands>();
                supportedCommands.Add(DeviceCommands.OpenFiscalReceipt);
                supportedCommands.Add(DeviceCommands.FiscalReceiptSale);
                supportedCommands.Add(DeviceCommands.FiscalReceiptPayment);
                supportedCommands.Add(DeviceCommands.FiscalReceiptTotal);
                supportedCommands.Add(DeviceCommands.CancelFiscalReceipt);
                supportedCommands.Add(DeviceCommands.PrintFiscalText);
                supportedCommands.Add(DeviceCommands.PrintDuplicate);
                supportedCommands.Add(DeviceCommands.DailyReport);
            }
            return (supportedCommands);
        }
    }

    /// <summary>
    /// Filled by Payment and sent only in CloseFiscal; cleared by OpenFiscal.
    /// </summary>
    protected readonly Dictionary<BasePaymentType, double> closingSums = new Dictionary<BasePaymentType, double>();
    /// <summary>
    /// Width passed to Str.Wrap for item names in AddItem.
    /// </summary>
    protected int maxItemNameLen = 23;
    /// <summary>
    /// Prices and quantities above these caps are clipped, not rejected.
    /// </summary>
    private double maxPrice = 99999999d;
    private double maxQuant = 99999999d;

    /// <summary>
    /// Raised by IncOperationCount for each item and lowered by each PaymentInternal, so
    /// CloseFiscal knows what is still unpaid.
    /// </summary>
    double reiceptTotal;

    /// <summary>
    /// Items added to the current receipt; raised by CheckLicense and reset by OpenFiscal.
    /// </summary>
    private int operationCount;
    /// <summary>
    /// Лиценз.
    /// </summary>
    private License license;

    /// <summary>
    /// I/O and access failures become HardwareErrorException; any failure closes the port and
    /// rethrows, so base.Connect runs only after the whole setup succeeds.
    /// </summary>
    public override void Connect(ConnectParametersCollection parameters)
    {
        try
        {
            try
            {
                if (!Connector.IsConnected)
                {
                    Connector.ReadTimeout = 50;
                    Connector.Connect();
                }
                SetEncoding(parameters);

                password = (string)parameters[ConnectParameters.Password];
                if (string.IsNullOrWhiteSpace(password))
                {
                    // A blank password falls back to a built-in default.
                    password = StringDecoder.GetString(442649331);
                }
                // The length of 2 matches AbortCommand, which sends password[0] and password[1].
                password = Str.PadOrTrimLeft(password, 2, '0');
                Initialize();
            }
            catch (IOException ex)
            {
                throw new HardwareErrorException(
                    new ErrorState("Printer is offline or not available", HardwareErrorSeverity.Error),
                    ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new HardwareErrorException(
                    new ErrorState("Printer is offline or not available", HardwareErrorSeverity.Error),
                    ex);
            }
        }
        catch (Exception)
        {
            Disconnect();
            throw;
        }

        base.Connect(parameters);
    }

    public override void Disconnect()
    {
        if (Connector != null && Connector.IsConnected)
        {
            Connector.Disconnect();
        }
    }

    public override void OpenFiscal()
    {
        reiceptTotal = 0d;
        closingSums.Clear();
        operationCount = 0;
    }

    /// <summary>
    /// The name is filtered, upper-cased and wrapped, then price, quantity, tax group and fixed
    /// fields are joined with semicolons. CheckLicense runs first, so a refused item sends nothing.
    /// </summary>
    public override void AddItem(string itemCode, string itemName, double quant, string meas, double price, double instPrice, double decl, FiscalPrinterTaxGroup taxGroup, long departLineID = 0)
    {
        CheckLicense(quant, price);

        var p = new StringBuilder("S");
        itemName = Str.FilterControlCharacters(itemName).ToUpperInvariant();
        itemName = Str.Wrap(itemName, maxItemNameLen, 2, true);

        p.Append(itemName);
        p.Append(';');

        var formater = new NumberFormatInfo { NumberDecimalSeparator = defSeparator, NumberGroupSeparator = string.Empty };
        // Example: 12.345 rounds away from zero to 12.35 and prints as "12.35"; 123456789 is
        // clipped to 99999999.00.
        price = Math.Round(price, 2, MidpointRounding.AwayFromZero);
        price = Math.Min(maxPrice, price);
        p.Append(price.ToString("F2", formater));
        p.Append(';');
        // Three decimals, clipped to maxQuant and raised to zero if negative; -2 becomes "0.000".
        quant = Math.Round(quant, 3, MidpointRounding.AwayFromZero);
        quant = Math.Min(maxQuant, quant);
        quant = Math.Max(quant, 0d);
        formater.NumberDecimalSeparator = quantSeparator;
        p.Append(quant.ToString("F3", formater));
        p.Append(";0;");
        p.Append(GetTaxGroupString(taxGroup));
        p.Append(";\x31\x30;");

        SendCommand(PrinterCommandCode.SelectItem, DeviceCommands.FiscalReceiptSale, p.ToString());

        // Percentage clipped to ±99.99, so 150 becomes 99.99. A non-zero value goes out as a
        // separate command right after the sale line, with its sign choosing surcharge or
        // discount.
        decl = Math.Round(decl, 2, MidpointRounding.AwayFromZero);
        decl = Math.Min(decl, 99.99);
        decl = Math.Max(decl, -99.99);

        if (!Number.IsZero(decl))
        {
            // Процентна отстъпка/начисление върху последната артикулна операция
            formater.NumberDecimalSeparator = defSeparator;
            var t = "\x38\x3b" + (decl > 0 ? "+" : "\x2d") + Math.Abs(decl).ToString("F2", formater) + ";G";
            SendCommand(PrinterCommandCode.UtilityFunction, DeviceCommands.FiscalReceiptSale, t);
        }

        // Uses the rounded, clipped quantity and price, so the tracked total matches what was
        // sent.
        IncOperationCount(quant, price, decl);
    }

    /// <summary>
    /// Maps the four VAT groups to device codes; any other group gets the default code.
    /// </summary>
    private string GetTaxGroupString(FiscalPrinterTaxGroup tg)
    {
        switch (tg)
        {
            case FiscalPrinterTaxGroup.VAT_GroupА: return "\x38";
            case FiscalPrinterTaxGroup.VAT_GroupБ: return ("\x39");
            case FiscalPrinterTaxGroup.VAT_GroupВ: return ("\x3a");
            case FiscalPrinterTaxGroup.VAT_GroupГ: return ("\x3b");
            default: return ("\x30");
        }
    }

    /// <summary>
    /// Updates only reiceptTotal. Example: price 10, quantity 2, discount -10 gives 20 + 20 * -0.1
    /// = 18, rounded to two decimals.
    /// </summary>
    private void IncOperationCount(double qty, double price, double addDiscount)
    {
        double sum1 = price * qty;
        reiceptTotal = Math.Round(reiceptTotal + sum1 + sum1 * (addDiscount / 100d), 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Nothing is sent here; repeated calls with one type add up, so two cash payments of 5 become
    /// one of 10 at CloseFiscal.
    /// </summary>
    public override void Payment(double amount, BasePaymentType paymentType, long fiscalLineID = 0)
    {
        if (closingSums.ContainsKey(paymentType))
        {
            closingSums[paymentType] += amount;
        }
        else
        {
            closingSums[paymentType] = amount;
        }
    }

    /// <summary>
    /// Non-Other payments go first, each lowering reiceptTotal; Other is then sent as the larger of
    /// its collected sum and what remains. Example: total 18, Cash 10, Other 5. Cash leaves 8, so
    /// Other is sent as 8. With no Other entry, a remaining 8 is still paid as Other. reportID is
    /// always null.
    /// </summary>
    public override void CloseFiscal(out string reportID)
    {
        foreach (var sum in closingSums)
        {
            if (sum.Key != BasePaymentType.Other)
            {
                PaymentInternal(sum.Value, sum.Key);
            }
        }
        double otherSum; // Дължимо в брой.
        if (closingSums.TryGetValue(BasePaymentType.Other, out otherSum))
        {
            if (reiceptTotal > otherSum)
            {
                otherSum = reiceptTotal;
            }
            PaymentInternal(otherSum, BasePaymentType.Other);
        }
        else if (reiceptTotal > 0)
        {
            PaymentInternal(reiceptTotal, BasePaymentType.Other);
        }

        reportID = null;
    }

    /// <summary>
    /// Sends payment code and amount in one command, then subtracts the amount from reiceptTotal.
    /// </summary>
    private void PaymentInternal(double amount, BasePaymentType paymentType)
    {
        var formater = new NumberFormatInfo { NumberDecimalSeparator = defSeparator, NumberGroupSeparator = string.Empty };
        SendCommand(PrinterCommandCode.TotalOrPayment, DeviceCommands.FiscalReceiptPayment,
                    string.Format("{0};{1}", GetPaymentString(paymentType), amount.ToString("F2", formater)));
        reiceptTotal -= amount;
    }

    /// <summary>
    /// Cash, Cheque, CreditCard and WireTransfer get their own codes; every other type, Other
    /// included, gets the default code.
    /// </summary>
    private string GetPaymentString(BasePaymentType pt)
    {
        switch (pt)
        {
            case BasePaymentType.Cash: return ("\x31");
            case BasePaymentType.Cheque: return ("\x34");
            case BasePaymentType.CreditCard: return ("\x35");
            case BasePaymentType.WireTransfer: return ("\x36");
        }
        return ("\x30");
    }

    /// <summary>
    /// Reads the status first and returns false at once if no receipt is open. Otherwise it tries
    /// the cancel command and returns true if the receipt closes. If not, it sends a payment with
    /// an empty amount and reports whether the receipt closed after that.
    /// </summary>
    public override void CancelFiscalOperation(out bool isReceiptPrinted)
    {
        isReceiptPrinted = false;

        AbortCommand();
        RollbackStateOfDevice();
        if (!lastErrorState.CheckInformation(ISRECEIPTOPENED_ERROR))
        {
            return;
        }

        // A hardware error from the cancel attempt is swallowed, so the payment fallback still
        // runs.
        try
        {
            SendCommand(PrinterCommandCode.CancelCurrentReceiptOperation, DeviceCommands.VoidFiscalReceipt, INDEX);
            AbortCommand();
            RollbackStateOfDevice();
            if (!lastErrorState.CheckInformation(ISRECEIPTOPENED_ERROR))
            {
                isReceiptPrinted = true;
                return;
            }
        }
        catch (HardwareErrorException) { }
        // Плащане.
        SendCommand(PrinterCommandCode.TotalOrPayment, DeviceCommands.FiscalReceiptPayment,
            ";" + INDEX);

        AbortCommand();
        RollbackStateOfDevice();
        isReceiptPrinted = !lastErrorState.CheckInformation(ISRECEIPTOPENED_ERROR);
    }

    /// <summary>
    /// An empty aligned result becomes "(No text)". The text is wrapped to fiscalTextCharsPerLine,
    /// with 100 as the WrapLines limit, and sent as one command per line.
    /// </summary>
    public override void PrintTextFiscal(string text, TextAlign textAlign)
    {
        var alignedStr = GetAlignedString(text, fiscalTextCharsPerLine, textAlign).ToUpperInvariant();
        if (string.IsNullOrEmpty(alignedStr))
        {
            alignedStr = "(No text)";
        }
        foreach (var line in Str.WrapLines(alignedStr, fiscalTextCharsPerLine, 100, true))
        {
            SendCommand(PrinterCommandCode.SpecialTraderInfo, DeviceCommands.PrintFiscalText, line + INDEX);
        }
    }

    public override void PrintDuplicate()
    {
        SendCommand(PrinterCommandCode.PrintDuplicate, DeviceCommands.PrintDuplicate, INDEX);
    }

    /// <summary>
    /// Only sends the report command; nothing is read back, so reportId and totals are empty.
    /// </summary>
    public override void DailyZReport(bool blocked, out string reportId, out Dictionary<FiscalPrinterTaxGroup, double> totals)
    {
        SendCommand(PrinterCommandCode.ZReport, DeviceCommands.DailyReport, INDEX);
        reportId = string.Empty;
        totals = new Dictionary<FiscalPrinterTaxGroup, double>();
    }

    /// <summary>
    /// Изпраща команда към устройството.
    /// </summary>
    /// <param name="fp_Command">Команда</param>
    /// <param name="sourcecmd">командата на устройството</param>
    /// <param name="data">данни</param>
    protected void SendCommand(PrinterCommandCode fp_Command, DeviceCommands sourcecmd, string data)
    {
        // The text is turned into bytes by GetTextBytes before framing.
        SendFiscalCommand((byte)fp_Command, sourcecmd, GetTextBytes(data, null));
    }

    /// <summary>
    /// Изпраща команда към устройството.
    /// </summary>
    /// <param name="fp_Command">Команда</param>
    /// <param name="sourcecmd">командата на устройството</param>
    /// <param name="data">данните в бинарен вид</param>
    private void SendFiscalCommand(byte fp_Command, DeviceCommands sourcecmd, byte[] data)
    {
        // Stored before sending so a HardwareErrorException can tell which command failed.
        lastErrorState.DeviceCommand = sourcecmd;

        lastErrorState.Command = fp_Command.ToString(CultureInfo.InvariantCulture);

        var buf = CreateCommandBuffer(fp_Command, data);

        // The lock covers the whole exchange, and AbortCommand inside it refreshes the
        // receipt-open flag before each send.
        lock (syncRoot)
        {
            if (!Connector.IsConnected)
            {
                Connector.Connect();
            }

            AbortCommand();

            // Each attempt sends a short prefix, then the frame, and reads up to 50 bytes. ACK
            // ends the call, throwing if lastErrorState already holds errors. NAK, 50 other bytes
            // or timeouts lead to a wait and a retry. After MaxSendRetries attempts the device is
            // reported as not responding.
            for (int j = 0; j < Connector.MaxSendRetries; j++)
            {
                Connector.SendMessage(new byte[] { ACK, 255, 255, 255, 255, 255, 255 });

                if (Connector.SendMessage(buf))
                {
                    for (int i = 0; i < 50; i++)
                    {
                        try
                        {
                            var incomingHead = Connector.ReceiveByte();
                            if (incomingHead == ACK)
                            {
                                if (lastErrorState.Errors.Count > 0)
                                {
                                    throw new HardwareErrorException(lastErrorState, fp_Command);
                                }
                                else
                                {
                                    RollbackStateOfDevice();
                                    return;
                                }
                            }
                            else if (incomingHead == NAK)
                            {
                                break;
                            }
                        }
                        catch (TimeoutException) { }
                    }
                }

                System.Threading.Thread.Sleep(Connector.SendRetryWait);
            }
        }
        lastErrorState.SetError("Device is not responding");
        throw new HardwareErrorException(lastErrorState, null);
    }

    /// <summary>
    /// Изчиства данните в съвместно използваемия с драйвера буфер.
    /// </summary>
    private void AbortCommand()
    {
        // Counts unacknowledged status replies; after 100 retries with DTR set, the exception is
        // rethrown.
        int bufferFlushCount = 0;
        while (true)
        {
            Connector.SendMessage(new byte[] { 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 17, 17, (byte)password[0], (byte)password[1], 255, 255, 255, 255, 255 });
            // Cleared before every attempt so a stale open-receipt flag does not survive a new
            // status read.
            lastErrorState.UnsetInformation(ISRECEIPTOPENED_ERROR);
            try
            {
                var incomingData = ReceiveBytes();
                // The reply loses its first byte and its last four before being split on
                // semicolons.
                incomingData.RemoveAt(0); // 0A
                incomingData.RemoveRange(incomingData.Count - 4, 4);

                string[] status = defaultEnc.GetString(incomingData.ToArray()).Split(';');
                // Only a nine-field reply is inspected: a non-blank field 6 or 7 marks a receipt
                // as open.
                if (status.Length == 9)
                {
                    if (!string.IsNullOrWhiteSpace(status[6]) || !string.IsNullOrWhiteSpace(status[7]))
                    {
                        lastErrorState.SetInformation(ISRECEIPTOPENED_ERROR);
                    }
                }
                break;
            }
            catch (CommandNotAcknowledgedException)
            {
                if (bufferFlushCount < 100)
                {
                    bufferFlushCount++;

                    Connector.DtrEnable = true;

                    continue;
                }
                throw;
            }
        }
    }

    /// <summary>
    /// Връща устройството в режим за изпращане на команди.
    /// </summary>
    private void RollbackStateOfDevice()
    {
        // Sends the fixed sequence and sets DTR; used after each ACK and during cancellation.
        Connector.SendMessage(new byte[] { 255, 255, 255, 255, 255, 19, 19, 19, 255, 255, 255, 255, 255 });
        Connector.DtrEnable = true;
    }

    /// <summary>
    /// Създава пакета за изпращане към устройството.
    /// </summary>
    /// <param name="fpCommand">Команда към устройството.</param>
    /// <param name="data">Данни за устройството.</param>
    /// <returns></returns>
    private static byte[] CreateCommandBuffer(byte fpCommand, byte[] data)
    {
        // Frame layout: five 255 bytes and 10, then the command, 59, the data, 13, two checksum
        // bytes and five trailing 255 bytes. Only the part from the command onward enters the
        // checksum.
        var buf = new List<byte>();
        // Header 0A
        buf.AddRange(new byte[] { 255, 255, 255, 255, 255, 10 });
        // The rest of the header is excluded from the calculations CRC
        int start = buf.Count;
        // Command type.
        buf.Add(fpCommand);
        // Attributes
        buf.Add(59);
        // Data, if any.
        if (data != null && data.Length > 0)
        {
            buf.AddRange(data);
        }
        // Trailer
        buf.Add(13);
        // Reserve space for the CRC.
        buf.AddRange(new byte[] { 0, 0, 0, 0 });
        // Seeded from the first four covered bytes. For each later byte, the four reserved zeros
        // included, it shifts eight times with the XOR step and then ORs the byte into the low
        // bits. Only the top 16 bits are kept. With no data the seed is command, 59, 13, 0.
        uint crc = (uint)buf[start] << 24 |
                  (uint)buf[start + 1] << 16 |
                  (uint)buf[start + 2] << 8 |
                  (uint)buf[start + 3];
        for (int j = start + 4; j < buf.Count; j++)
        {
            for (int k = 0; k < 8; k++)
            {
                bool bitSelected = (crc & 0x80000000) != 0;
                crc <<= 1;
                if (bitSelected)
                {
                    crc ^= 0x80010000;
                }
            }
            crc |= (byte)buf[j];
        }

        // Remove the space reserved for the CRC.
        buf.RemoveRange(buf.Count - 4, 4);

        buf.Add((byte)(crc >> 24));
        buf.Add((byte)(crc >> 16));

        buf.AddRange(new byte[] { 255, 255, 255, 255, 255 });

        return (buf.ToArray());
    }

    /// <summary>
    /// Чете входящ пакет от данни.
    /// </summary>
    /// <returns></returns>
    private List<byte> ReceiveBytes()
    {
        // Skips bytes until a 10 arrives, collects from there, and stops two bytes after the 13.
        // Each received byte resets the timeout counter, so MaxReceiveRetries limits consecutive
        // silent reads. If the frame never completes, count is null or above zero and
        // CommandNotAcknowledgedException is thrown, which AbortCommand retries.
        List<byte> r = new List<byte>();
        int? count = null;
        int timeoutCount = 0;
        while (timeoutCount < Connector.MaxReceiveRetries)
        {
            try
            {
                byte incoming = Connector.ReceiveByte();
                timeoutCount = 0;
                if (r.Count == 0 && incoming != 10)
                {
                    continue;
                }

                r.Add(incoming);
                if (incoming == 13)
                {
                    count = 2;
                }
                else if (count != null)
                {
                    count--;
                    if (count == 0)
                    {
                        break;
                    }
                }
            }
            catch (TimeoutException)
            {
                timeoutCount++;
            }
            catch (UnauthorizedAccessException)
            {
                timeoutCount++;
            }
        }
        if (count != 0)
        {
            throw new CommandNotAcknowledgedException("Command not acknowledged");
        }
        return r;
    }

    #region Licensing

    public string Name
    {
        get { return ("MuanaPim"); }
    }

    public string Description
    {
        get { return (Translator.GetString("Muna PIM device driver")); }
    }

    public string LicenseType
    {
        get { return (Translator.GetString("Devices", "Counter:PIM")); }
    }

    public LicenseConsumerStatus Status
    {
        get
        {
            // Valid only when the last Reinit found an active license.
            return (license == null ? LicenseConsumerStatus.Invalid : LicenseConsumerStatus.Valid);
        }
    }

    public void Reinit()
    {
        license = new LicenseManager ().FindActiveLicense (false);
    }

    /// <summary>
    /// Connect calls this on every connection, so any open receipt is cancelled before the base
    /// initializes. The license is then loaded, and the driver registers as a license consumer.
    /// </summary>
    public override void Initialize()
    {
        CancelFiscalOperation(out bool isReceiptPrinted);
        base.Initialize();
        Reinit();
        BusinessDomain.RegisterLicenseConsumer(this);
    }

    /// <summary>
    /// Проверява дали бонът няма да надвиши разрешения размер без лиценз.
    /// </summary>
    private void CheckLicense(double qty, double price)
    {
        // Without a license, checks run in this order on the unrounded values: the sixth item of a
        // receipt, a price of 10 or more, then a quantity of 3 or more, is refused. The counter
        // grows whether or not a license exists.
        if (license == null)
        {
            if (operationCount >= 5)
            {
                throw new HardwareErrorException(
                    new ErrorState("MuPAbrLic2", HardwareErrorSeverity.Error),
                    null
                );
            }
            if (price >= 10d)
            {
                throw new HardwareErrorException(
                    new ErrorState("MuPAbrLic1", HardwareErrorSeverity.Error),
                    null
                );
            }
            if (qty >= 3d)
            {
                throw new HardwareErrorException(
                    new ErrorState("MuPAbrLic3", HardwareErrorSeverity.Error),
                    null
                );
            }
        }
        operationCount++;
    }

    #endregion

    public override void Dispose()
    {
        // Undoes the registration made in Initialize.
        BusinessDomain.UnregisterLicenseConsumer(this);
        base.Dispose();
    }
}
