/*
 * Drives a serial fiscal receipt printer by turning receipt, cash, report and status requests into
 * binary frames and exchanging them with the device. Every device call goes through command, which
 * uses makeMessage to build a frame, runs an ENQ/NAK/ACK handshake and keeps the device's reply in
 * LastResponse. Amounts, counts and dates are sent as packed decimal digits made by toBCD. Status
 * replies are decoded into plbstatus, which the readiness check and the document-number queries
 * read back. Shared state includes the running receipt totals in opDoc, whose operator id is
 * written into every frame, so initDocument must run before the first command.
 */
namespace Warehouse.Hardware.Obrarix;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Data;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Hardware.Properties;

internal abstract partial class FiscalPrinterDriver3 : CashReceiptPrinterBase<SerialDeviceConnector>, ICashDrawerController, ILicenseConsumer
{
    #region Constructors

    /// <summary>
    /// Sets the connector's read and write timeouts before any connection is opened. The read
    /// timeout also decides how long readResponse waits for each byte before it stops collecting a
    /// reply.
    /// </summary>
    protected FiscalPrinterDriver3()
    {
        ((DeviceConnector)Connector).ReadTimeout = 1000;
        ((DeviceConnector)Connector).WriteTimeout = 10000;
    }

    #endregion

    #region Overrides of CashReceiptPrinterBase

    /// <summary>
    /// Builds the set on the first read and caches it in supportedCommands, so every later call
    /// returns the same instance.
    /// </summary>
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            if (supportedCommands == null)
            {
                supportedCommands = new HashSet<DeviceCommands>
                {
                    DeviceCommands.OpenFiscalReceipt,
                    DeviceCommands.AddItem,
                    DeviceCommands.RegisterPaymentInFiscalReceipt,
                    DeviceCommands.CloseFiscalReceipt,
                    DeviceCommands.PrintTextInFiscalReceipt,
                    DeviceCommands.RegisterCash,
                    DeviceCommands.PaperFeed,
                    DeviceCommands.PaperCut,
                    DeviceCommands.OpenNonFiscalDocument,
                    DeviceCommands.PrintTextNonFiscal,
                    DeviceCommands.CloseNonFiscalReceipt,
                    DeviceCommands.GetLastDocumentNumber,
                    DeviceCommands.DailyZReport,
                    DeviceCommands.DailyXReport,
                    DeviceCommands.DetailFMReportByNumbers,
                    DeviceCommands.ShortFMReportByNumbers,
                    DeviceCommands.DetailFMReportByDates,
                    DeviceCommands.ShortFMReportByDates,
                    DeviceCommands.OpenCashDrawer,
                    DeviceCommands.CancelFiscalReceipt,
                };
            }

            return supportedCommands;
        }
    }

    #endregion

    #region Private members

    /// <summary>
    /// The command code taken from byte 2 of the last reply that dataConvertion decoded.
    /// </summary>
    protected CommandCode LastCommand;
    /// <summary>
    /// Holds the raw bytes of the last reply that command read: a single ACK or NAK, or a full
    /// frame.
    /// </summary>
    protected byte[] LastResponse;
    /// <summary>
    /// For non-status replies this holds a copy of the whole frame, including the header and
    /// checksum. After a status reply it is an empty array.
    /// </summary>
    protected byte[] ResponseData;
    /// <summary>
    /// Running totals and the operator id for the current receipt. Every frame embeds OperatorId,
    /// so this must be set by initDocument before any command is sent.
    /// </summary>
    private FiscalTotals opDoc;
    /// <summary>
    /// Serial number read from the printer status during Initialize, with surrounding whitespace
    /// trimmed.
    /// </summary>
    private string fmNumber;
    /// <summary>
    /// The last decoded status reply. Update refreshes it, and the readiness check and the
    /// document-number query read it.
    /// </summary>
    private PrinterStatusInfo plbstatus;
    private HashSet<DeviceCommands> supportedCommands;
    /// <summary>
    /// Comes from the connect parameters. OpenCashDrawer sends its command only when this is true.
    /// </summary>
    private bool drawerAlternateImplementation;
    /// <summary>
    /// Counts items added since the last OpenFiscal. When no license was found, it caps how many
    /// items a receipt may take.
    /// </summary>
    private int itemsAdded;
    /// <summary>
    /// Set by Reinit. When it is null, AddItem applies the demo limits and Status reports Invalid.
    /// </summary>
    private License license;

    /// <summary>
    /// Writes the value scaled by 10^dec as packed decimal digits. The string is cut into
    /// two-character pairs from its right end, so the least significant pair goes into result[0].
    /// Each pair is parsed as hex, so the decimal digits "12" become byte 0x12. Fractional digits
    /// beyond dec are rounded, halves away from zero.
    /// </summary>
    private byte[] toBCD(double value, short dec, short count)
    {
        var result = new byte[count];
        var sValue = string.Format("{0:D" + (count * 2) + "}", (long)Math.Round(value * Math.Pow(10, dec), MidpointRounding.AwayFromZero));
        for (var i = 0; i < count; i++)
        {
            result[i] = Convert.ToByte(sValue.Substring((count - i - 1) * 2, 2), 16);
        }

        return result;
    }

    /// <summary>
    /// Whole-number form of toBCD. For example, 120 with count 2 gives bytes 0x20, 0x01.
    /// </summary>
    private byte[] toBCD(double value, short count) => toBCD(value, 0, count);

    /// <summary>
    /// Reads the bytes as a little-endian binary number. Each byte is turned into two hex digits
    /// and prepended, so {0x34, 0x12} becomes "1234" hex, which is 4660. Unlike toBCD output, the
    /// digits are read as hex, not as decimal.
    /// </summary>
    private long byteToInt(byte[] bytes)
    {
        var ie = bytes.GetEnumerator();
        var num = string.Empty;
        while (ie.MoveNext())
        {
            num = string.Format("{0:X2}", ie.Current) + num;
        }

        return Convert.ToInt64(num.Trim(), 16);
    }

    /// <summary>
    /// Maps bit i of the result to bit (i mod 8) of bytes[i / 8], least significant bit first. The
    /// string is built with later bytes prepended and then read from its end. For example, {0x01,
    /// 0x80} sets result[0] and result[15].
    /// </summary>
    private BitArray bytesToBitarray(byte[] bytes)
    {
        var hexString = string.Empty;

        for (var i = 0; i < bytes.Length; i++)
        {
            hexString = Convert.ToString(bytes[i], 2).PadLeft(8, '0') + hexString;
        }

        var charArray = hexString.ToCharArray();
        var result = new BitArray(charArray.Length);

        for (var i = 0; i < charArray.Length; i++)
        {
            result[i] = Convert.ToBoolean(charArray[charArray.Length - i - 1] - '0');
        }

        return result;
    }

    /// <summary>
    /// Returns the low four bits of the byte. For example, 0x3A gives "00111010", then "1010",
    /// which is 10.
    /// </summary>
    private short halfByteToShort(byte b) => Convert.ToInt16(Convert.ToString(b, 2).PadLeft(8, '0').Substring(4, 4), 2);

    /// <summary>
    /// Uses the first 12 bits of a two-byte field, bit 0 being the lowest bit of the first byte.
    /// The top four bits of the second byte are dropped.
    /// </summary>
    private StatusFlags byteToDeviceState(byte[] bytes)
    {
        var bits = bytesToBitarray(bytes);
        return new StatusFlags
        {
            StatusBit1 = bits[0],
            StatusBit2 = bits[1],
            StatusBit3 = bits[2],
            StatusBit4 = bits[3],
            StatusBit5 = bits[4],
            StatusBit6 = bits[5],
            StatusBit7 = bits[6],
            StatusBit8 = bits[7],
            StatusBit9 = bits[8],
            StatusBit10 = bits[9],
            StatusBit11 = bits[10],
            StatusBit12 = bits[11],
        };
    }

    /// <summary>
    /// Maps the eight bits of a single byte to Option1..Option8, with Option1 as the lowest bit.
    /// </summary>
    private OptionFlags bytesToOptionFlags(byte[] bytes)
    {
        var bits = bytesToBitarray(bytes);
        return new OptionFlags
        {
            Option1 = bits[0],
            Option2 = bits[1],
            Option3 = bits[2],
            Option4 = bits[3],
            Option5 = bits[4],
            Option6 = bits[5],
            Option7 = bits[6],
            Option8 = bits[7],
        };
    }

    /// <summary>
    /// Drops the first three bytes of the frame, which are STX, the length byte and the command
    /// code. It then reads fixed offsets 0 to 46 of the payload, so the reply must be at least 50
    /// bytes long or an index exception is thrown. Two-byte and longer counters are decoded
    /// little-endian by byteToInt. Three-byte date and time fields are joined as two-digit groups
    /// with dashes.
    /// </summary>
    private void bytesToPrinterStatus(byte[] data)
    {
        var dataOnly = new byte[data.Length - 3];
        for (var i = 3; i < data.Length; i++)
        {
            dataOnly[i - 3] = data[i];
        }

        plbstatus.ModelCode = dataOnly[0];
        plbstatus.FirmwareVersion = dataOnly[1];
        plbstatus.ModelName = $"{(char)dataOnly[2]}{(char)dataOnly[3]}";
        plbstatus.DocumentCounterText = byteToInt(new byte[] { dataOnly[4], dataOnly[5] }).ToString();
        plbstatus.DateText = $"{dataOnly[6]:00}-{dataOnly[7]:00}-{dataOnly[8]:00}";
        plbstatus.StatusCode = dataOnly[9];
        plbstatus.LastDocumentNumber = (int)byteToInt(new byte[] { dataOnly[10], dataOnly[11] });
        plbstatus.StatusFlags = byteToDeviceState(new byte[] { dataOnly[12], dataOnly[13] });
        // Only the low nibble of this byte selects the printer state.
        plbstatus.State = (PrinterState)halfByteToShort(dataOnly[14]);
        plbstatus.Mode = (PrinterMode)dataOnly[15];
        plbstatus.ErrorCode = dataOnly[16];
        plbstatus.VersionText = $"{(char)dataOnly[17]}{(char)dataOnly[18]}";
        plbstatus.ReceiptCounterText = byteToInt(new byte[] { dataOnly[19], dataOnly[20] }).ToString();
        plbstatus.OpenTimeText = $"{dataOnly[21]:00}-{dataOnly[22]:00}-{dataOnly[23]:00}";
        plbstatus.CloseTimeText = $"{dataOnly[24]:00}-{dataOnly[25]:00}-{dataOnly[26]:00}";
        plbstatus.ServiceTimeText = $"{dataOnly[27]:00}-{dataOnly[28]:00}-{dataOnly[29]:00}";
        plbstatus.OptionFlags = bytesToOptionFlags(new byte[] { dataOnly[30] });
        plbstatus.SerialNumber = byteToInt(new byte[] { dataOnly[31], dataOnly[32], dataOnly[33], dataOnly[34] }).ToString();
        plbstatus.TaxRateA = (int)byteToInt(new byte[] { dataOnly[35], dataOnly[36] });
        plbstatus.TaxRateB = (int)byteToInt(new byte[] { dataOnly[37], dataOnly[38] });
        plbstatus.TotalCounter = dataOnly[39];
        plbstatus.FlagByte = dataOnly[40];
        // The six checksum bytes are read as one little-endian number and left-padded to twelve
        // digits.
        plbstatus.ChecksumText = byteToInt(new byte[] { dataOnly[41], dataOnly[42], dataOnly[43], dataOnly[44], dataOnly[45], dataOnly[46] }).ToString().PadLeft(12, '0');
    }

    /// <summary>
    /// Returns the value written into the frame's length byte. makeMessage pads the frame with
    /// zeros until it holds length + 2 bytes. Seven of those bytes are the fixed header (STX,
    /// length, code and four operator bytes), so the payload space is the returned value minus 5.
    /// Examples: 5 means no payload, OpenFiscalReceipt's 6 fits one mode byte, and
    /// CloseFiscalReceipt's 71 fits exactly the 66 bytes CloseFiscal builds.
    /// </summary>
    private int getLenBySubCmd(CommandCode subCmd)
    {
        switch (subCmd)
        {
            case CommandCode.PrintFiscalText:
                return 46;

            case CommandCode.RegisterSale:
                return 60;

            case CommandCode.AutomaticFiscalReceiptClosingCustomerData:
                return 60;

            case CommandCode.CloseFiscalReceipt:
                return 71;

            case CommandCode.DailyZReport:
                return 5;

            case CommandCode.DailyXReport:
                return 5;

            case CommandCode.FiscalMemoryReportByDates:
                return 12;

            case CommandCode.FiscalMemoryReportByNumbers:
                return 10;

            case CommandCode.InCashOperation:
                return 10;

            case CommandCode.OutCashOperation:
                return 10;

            case CommandCode.PrintDiagnosticInfo:
                return 5;

            case CommandCode.OpenFiscalReceipt:
                return 6;

            case CommandCode.PrintAllShiftReport:
                return 5;

            case CommandCode.PaperCut:
                return 6;

            case CommandCode.SubtotalPostDiscountSurcharge:
                return 5;

            case CommandCode.OpenFiscalReceiptInvoice:
                return 5;

            case CommandCode.CloseFiscalReceiptInvoice:
                return 5;

            case CommandCode.OpenNonFiscalReceipt:
                return 37;

            case CommandCode.PaperFeed:
                return 7;

            case CommandCode.GetPrinterStatus:
                return 5;

            case CommandCode.storno60Companies:
                return 10;

            case CommandCode.EndFiscalReceipt:
                return 5;

            case CommandCode.LoadLogo:
                return 6;

            case CommandCode.OpenCashDrawer:
                return 6;

            case CommandCode.Surcharge:
                return 54;

            case CommandCode.Discount:
                return 54;

            default:
                return 5;
        }
    }

    /// <summary>
    /// Reads the serial number through a status request, which needs an open connection and an
    /// initialized opDoc. It then looks up a license and registers this driver as a license
    /// consumer.
    /// </summary>
    public override void Initialize()
    {
        fmNumber = getFMNumber().Trim();

        Reinit();

        BusinessDomain.RegisterLicenseConsumer(this);
    }

    /// <summary>
    /// initDocument runs first because Initialize already sends a status command, and makeMessage
    /// reads opDoc.OperatorId. IO and access errors from opening the port or from the first
    /// exchange are rethrown as critical hardware errors.
    /// </summary>
    public override void Connect(ConnectParametersCollection parameters)
    {
        initDocument();
        try
        {
            if (!Connector.IsConnected)
            {
                Connector.Connect();
            }

            Initialize();

            // The drawer option is read only after the printer has answered, so a failed
            // connection leaves it at its previous value.
            drawerAlternateImplementation = (bool)parameters[ConnectParameters.PaybyteDriverAlternateDawerOpen];
        }
        catch (IOException e)
        {
            throw new HardwareErrorException(new ErrorState(Resources.ErrCannotConnectToThePrinter, HardwareErrorSeverity.Critical), e);
        }
        catch (UnauthorizedAccessException e)
        {
            throw new HardwareErrorException(new ErrorState(Resources.ErrCannotConnectToThePrinter, HardwareErrorSeverity.Critical), e);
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

    public void OpenCashDrawer()
    {
        if (drawerAlternateImplementation)
        {
            command(CommandCode.OpenCashDrawer, Array.Empty<byte>());
        }
    }

    /// <summary>
    /// Starts a fresh set of receipt totals with operator id "0". In each frame this is encoded as
    /// four zero bytes.
    /// </summary>
    private void initDocument()
    {
        opDoc = new FiscalTotals();
        opDoc.OperatorId = "0";
        opDoc.PaddingChar = '\0';
        opDoc.TaxFlags = new bool[5];
    }

    /// <summary>
    /// Refreshes plbstatus first, so the decision uses the printer's current state. In
    /// NormalWorking it sends an EndFiscalReceipt command before continuing. In FiscalDayEnd, or
    /// when status bit 8 (the lowest bit of the second status byte) is clear, it throws. Any other
    /// unlisted state, or a nonzero mode, makes it return false; callers then skip their command
    /// without an error.
    /// </summary>
    private bool isPrinterReadyForFiscalReceipt()
    {
        Update();

        var cashRegister = true;
        var fiscalDay = true;
        var rollPaper = true;

        switch (plbstatus.State)
        {
            case PrinterState.NormalWorking:
                SendFiscalEnd();
                break;

            case PrinterState.FiscalDayEnd:
                cashRegister = false;
                throw new HardwareErrorException(new ErrorState("End of fiscal day. Please close fiscal day!", HardwareErrorSeverity.Critical));

            case PrinterState.AutoChangeFiscalDay:
                break;

            case PrinterState.AutoPrintFMReport:
                break;

            default:
                cashRegister = false;
                break;
        }

        if (!plbstatus.StatusFlags.StatusBit8)
        {
            rollPaper = false;
            throw new HardwareErrorException(new ErrorState("Roll paper has ended. Put new roll paper!", HardwareErrorSeverity.Critical));
        }

        if ((int)plbstatus.Mode != 0)
        {
            fiscalDay = false;
        }

        return cashRegister & fiscalDay & rollPaper;
    }

    private void PrinterDiagnostics()
    {
        command(CommandCode.PrintDiagnosticInfo, Array.Empty<byte>());
        Update();
    }

    /// <summary>
    /// The totals are reset only after the readiness check passes. When the printer is not ready,
    /// no frame is sent and opDoc keeps its previous values.
    /// </summary>
    private void openFiscalReceipt(FiscalMode mode)
    {
        if (!isPrinterReadyForFiscalReceipt())
        {
            return;
        }

        initDocument();
        command(CommandCode.OpenFiscalReceipt, new[] { (byte)mode });
    }

    public override void OpenFiscal()
    {
        // itemsAdded is reset even when the printer was not ready and no receipt was opened.
        openFiscalReceipt(0);
        itemsAdded = 0;
    }

    public override void AddItem(string name, string barcode, double quantity, string measureUnit, double price, double discountAmount, double discountPercent, FiscalPrinterTaxGroup group, long nomenclatureType = 0L)
    {
        // Without a license, a receipt takes at most five items. Each item's price must be below
        // 10 and its quantity below 3. The sixth call throws because itemsAdded has reached 5.
        if (license == null)
        {
            if (itemsAdded >= 5)
            {
                throw new HardwareErrorException(new ErrorState($@"Здравей, потребителю. Моля те, закупи продукта, за да можеш да добавяш до {itemsAdded} артикула.Това този продукт е безплатен само като демо (до 10 лв. стойност на артикул, до 3 бр, до 5 артикула).", HardwareErrorSeverity.Critical));
            }

            if (price >= 10)
            {
                throw new HardwareErrorException(new ErrorState($@"Здравей, потребителю. Моля те, закупи продукта, за да можеш да сложиш по-скъп артикул от 10 лв.Това този продукт е безплатен само като демо (до 10 лв. стойност на артикул, до 3 бр, до 5 артикула).", HardwareErrorSeverity.Critical));
            }

            if (quantity >= 3)
            {
                throw new HardwareErrorException(new ErrorState($@"Здравей, потребителю. Моля те, закупи продукта, за да можеш да сложиш повече от 3 броя от артикул.Това този продукт е безплатен само като демо (до 10 лв. стойност на артикул, до 3 бр, до 5 артикула).", HardwareErrorSeverity.Critical));
            }
        }

        itemsAdded++;
        // Tax groups A, B, V, G and D map to 1 through 5 in that order. Any other value falls back
        // to 1.
        int taxGroupPayByte;
        switch (group)
        {
            case FiscalPrinterTaxGroup.A:
                taxGroupPayByte = 1;
                break;

            case FiscalPrinterTaxGroup.B:
                taxGroupPayByte = 2;
                break;

            case FiscalPrinterTaxGroup.V:
                taxGroupPayByte = 3;
                break;

            case FiscalPrinterTaxGroup.G:
                taxGroupPayByte = 4;
                break;

            case FiscalPrinterTaxGroup.D:
                taxGroupPayByte = 5;
                break;

            default:
                taxGroupPayByte = 1;
                break;
        }

        // Payload layout: quantity as 5-byte BCD with 3 decimals, unit price as 5-byte BCD with 2
        // decimals, then a 5-byte block with the tax group in its second byte. The last part is
        // the barcode, not the name, padded with NULs and cut to 36 characters. For example,
        // quantity 1.5 gives 1500, which becomes 0x00, 0x15, 0x00, 0x00, 0x00.
        var dataBytes = new List<byte>();
        dataBytes.AddRange(toBCD(quantity, 3, 5));
        dataBytes.AddRange(toBCD(price, 2, 5));
        dataBytes.AddRange(new byte[5] { 0, (byte)taxGroupPayByte, 0x00, 0x00, 0x00 });
        dataBytes.AddRange(defaultEnc.GetBytes(barcode.PadRight(36, '\0').Substring(0, 36)));
        command(CommandCode.RegisterSale, dataBytes);
        if (Number.IsZero(discountPercent))
        {
            return;
        }

        // The amount is price times quantity times discountPercent, rounded to a whole number and
        // encoded with no decimals. For example, price 2.5, quantity 2 and discountPercent 10 give
        // 50, which is sent as 0x50, 0, 0, 0, 0. A negative percent sends the same absolute amount
        // as a surcharge, and zero sends no second frame.
        var discountAbsSum = Math.Abs(Math.Round(price * quantity * discountPercent, 0, MidpointRounding.AwayFromZero));
        dataBytes.Clear();
        dataBytes.AddRange(toBCD(discountAbsSum, 5));
        dataBytes.AddRange(new byte[4] { (byte)taxGroupPayByte, 0x00, 0x00, 0x00 });
        if (discountPercent < 0)
        {
            command(CommandCode.Surcharge, dataBytes);
        }
        else
        {
            command(CommandCode.Discount, dataBytes);
        }
    }

    public override void Payment(double payment, BasePaymentType paymentType, long paymentCode = 0)
    {
        // Payment types map by their integer value. -2 and 4 are pending, 2 is secondary, 3
        // adds to the paid total, and everything else adds to the items total and marks a payment.
        switch ((int)paymentType)
        {
            case -2:
            case 4:
                opDoc.PendingPayment = payment;
                break;

            case 2:
                opDoc.SecondaryPayment += payment;
                break;

            case 3:
                opDoc.PaidTotal += payment;
                break;

            case -1:
            case 0:
            case 1:
            default:
                opDoc.ItemsTotal += payment;
                opDoc.HasPayment = true;
                break;
        }

        // This runs after every branch, so PendingPayment is always zero when Payment returns. Any
        // pending amount is thus added to PaidTotal at once. For example, Payment(5, type 4)
        // raises PaidTotal by 5.
        opDoc.PaidTotal += opDoc.PendingPayment;
        opDoc.PendingPayment = 0;
    }

    /// <summary>
    /// Payload of 66 bytes, matching the length table: four 5-byte BCD totals with 2 decimals, two
    /// zero bytes, the fixed bytes 1 to 4, and 40 zero bytes. Because Payment always clears
    /// PendingPayment, its field is normally zero here. No slip number is read back, so slipNo is
    /// always null.
    /// </summary>
    public override void CloseFiscal(out string slipNo)
    {
        var bytes = new List<byte>();
        bytes.AddRange(toBCD(opDoc.ItemsTotal, 2, 5));
        bytes.AddRange(toBCD(opDoc.PaidTotal, 2, 5));
        bytes.AddRange(toBCD(opDoc.SecondaryPayment, 2, 5));
        bytes.AddRange(toBCD(opDoc.PendingPayment, 2, 5));
        bytes.AddRange(toBCD(0, 2));
        bytes.AddRange(new byte[4] { 1, 2, 3, 4 });
        bytes.AddRange(toBCD(0, 40));
        command(CommandCode.CloseFiscalReceipt, bytes);
        slipNo = null;
    }

    /// <summary>
    /// The text is aligned in a 36-character field and prefixed with "*". It is then padded with
    /// NULs and cut to 36 characters, so the frame carries 37 text bytes.
    /// </summary>
    public override void PrintTextFiscal(string text, Warehouse.Business.Devices.DriverBase.TextAlign align)
    {
        text = GetAlignedString(text, 36, align);

        command(CommandCode.PrintFiscalText, defaultEnc.GetBytes("*" + text.PadRight(36, '\0').Substring(0, 36)));
    }

    /// <summary>
    /// A zero amount, or a printer that is not ready, sends nothing. Positive amounts go out as
    /// cash-in and negative ones as cash-out. Both send the absolute value as 5-byte BCD with 2
    /// decimals.
    /// </summary>
    public override void RegisterCash(double cash)
    {
        if (!isPrinterReadyForFiscalReceipt() || cash == 0)
        {
            return;
        }

        if (cash > 0)
        {
            command(CommandCode.InCashOperation, toBCD(Math.Abs(cash), 2, 5));
        }

        if (cash < 0)
        {
            command(CommandCode.OutCashOperation, toBCD(Math.Abs(cash), 2, 5));
        }
    }

    public void SendFiscalEnd() => command(CommandCode.EndFiscalReceipt, Array.Empty<byte>());

    /// <summary>
    /// A distance of 0 is raised to 1. The cast keeps only the low 8 bits of the distance, and the
    /// first payload byte is always 3.
    /// </summary>
    public override void PaperFeed(int distance)
    {
        if (distance == 0)
        {
            distance = 1;
        }

        command(CommandCode.PaperFeed, new byte[2] { 3, (byte)distance });
    }

    public override void PaperCut() => command(CommandCode.PaperCut, Array.Empty<byte>());

    /// <summary>
    /// When the readiness check fails, it returns without opening the document. The header text
    /// follows 30 NUL characters, and the thread pauses 200 before the next command is sent.
    /// </summary>
    public override void OpenNonFiscal(bool useSmallVersionFont)
    {
        if (!isPrinterReadyForFiscalReceipt())
        {
            return;
        }

        command(CommandCode.OpenNonFiscalReceipt, defaultEnc.GetBytes(string.Empty.PadRight(30, '\0') + "          НЕФИСКАЛНА"));
        Thread.Sleep(200);
    }

    /// <summary>
    /// Non-fiscal lines reuse the fiscal text frame, with the alignment value 0.
    /// </summary>
    public override void PrintTextNonFiscal(string text) => PrintTextFiscal(text, 0);

    /// <summary>
    /// Closing a non-fiscal document only feeds 4 lines and cuts. No closing command is sent to the
    /// printer.
    /// </summary>
    public override void CloseNonFiscal()
    {
        PaperFeed(4);
        PaperCut();
    }

    /// <summary>
    /// Needs a live connection, because it sends a status request and returns the serial number
    /// decoded from the reply.
    /// </summary>
    private string getFMNumber()
    {
        Update();
        return plbstatus.SerialNumber;
    }

    /// <summary>
    /// Sends a status request and decodes the reply that command left in LastResponse. That reply
    /// must be a status frame of at least 50 bytes for plbstatus to be filled.
    /// </summary>
    public void Update()
    {
        command(CommandCode.GetPrinterStatus, Array.Empty<byte>());
        dataConvertion(LastResponse);
    }

    /// <summary>
    /// The number comes from a fresh status request, not from any value cached during the receipt.
    /// </summary>
    public override void GetLastDocumentNumber(out string documentNumber)
    {
        Update();
        documentNumber = plbstatus.LastDocumentNumber.ToString();
    }

    /// <summary>
    /// Only triggers the report on the device. The report numbers come back empty and no per-group
    /// totals are read.
    /// </summary>
    public override void DailyZReport(bool silent, out string reportNums, out Dictionary<FiscalPrinterTaxGroup, double> taxGrProceeds)
    {
        command(CommandCode.DailyZReport, Array.Empty<byte>());
        reportNums = string.Empty;

        taxGrProceeds = new Dictionary<FiscalPrinterTaxGroup, double>();
    }

    public override void DailyXReport(bool silent, out string reportNums, out Dictionary<FiscalPrinterTaxGroup, double> taxGrProceeds)
    {
        command(CommandCode.DailyXReport, Array.Empty<byte>());
        reportNums = string.Empty;

        taxGrProceeds = new Dictionary<FiscalPrinterTaxGroup, double>();
    }

    /// <summary>
    /// Both bounds are clamped to 0..9999 so they fit four BCD digits, and they are swapped if
    /// given in reverse. For example, from 120 and to 15 are sent as 0x15, 0x00 then 0x20, 0x01.
    /// The leading byte 1 selects the detailed report.
    /// </summary>
    public override void DetailFMReportByNumbers(int from, int to)
    {
        var dataBytes = new List<byte>();

        from = Math.Min(from, 9999);
        from = Math.Max(from, 0);
        to = Math.Min(to, 9999);
        to = Math.Max(to, 0);

        var min = Math.Min(to, from);
        var max = Math.Max(to, from);

        dataBytes.Add(0x01);
        dataBytes.AddRange(toBCD(min, 2));
        dataBytes.AddRange(toBCD(max, 2));
        command(CommandCode.FiscalMemoryReportByNumbers, dataBytes);
    }

    /// <summary>
    /// Same as the detailed version, except that the leading byte 0 selects the short report.
    /// </summary>
    public override void ShortFMReportByNumbers(int from, int to)
    {
        var dataBytes = new List<byte>();

        from = Math.Min(from, 9999);
        from = Math.Max(from, 0);
        to = Math.Min(to, 9999);
        to = Math.Max(to, 0);

        var min = Math.Min(to, from);
        var max = Math.Max(to, from);

        dataBytes.Add(0x0);
        dataBytes.AddRange(toBCD(min, 2));
        dataBytes.AddRange(toBCD(max, 2));
        command(CommandCode.FiscalMemoryReportByNumbers, dataBytes);
    }

    /// <summary>
    /// Each date is sent as three one-byte BCD fields: day, month, and year minus 2000. For
    /// example, day 25 becomes 0x25. The leading byte 1 selects the detailed report.
    /// </summary>
    public override void DetailFMReportByDates(DateTime from, DateTime to)
    {
        var dataBytes = new List<byte>();

        dataBytes.Add(1);
        dataBytes.AddRange(toBCD(from.Day, 1));
        dataBytes.AddRange(toBCD(from.Month, 1));
        dataBytes.AddRange(toBCD(from.Year - 2000, 1));

        dataBytes.AddRange(toBCD(to.Day, 1));
        dataBytes.AddRange(toBCD(to.Month, 1));
        dataBytes.AddRange(toBCD(to.Year - 2000, 1));
        command(CommandCode.FiscalMemoryReportByDates, dataBytes);
    }

    /// <summary>
    /// Same layout as the detailed report by dates, with the leading byte 0 selecting the short
    /// report.
    /// </summary>
    public override void ShortFMReportByDates(DateTime from, DateTime to)
    {
        var dataBytes = new List<byte>();

        dataBytes.Add(0);
        dataBytes.AddRange(toBCD(from.Day, 1));
        dataBytes.AddRange(toBCD(from.Month, 1));
        dataBytes.AddRange(toBCD(from.Year - 2000, 1));

        dataBytes.AddRange(toBCD(to.Day, 1));
        dataBytes.AddRange(toBCD(to.Month, 1));
        dataBytes.AddRange(toBCD(to.Year - 2000, 1));

        command(CommandCode.FiscalMemoryReportByDates, dataBytes);
    }

    /// <summary>
    /// Frame layout: STX (0x02), the length byte from the table, the command code, the operator id
    /// as 4 BCD bytes, the payload, zero padding up to length + 2 bytes, and one XOR checksum byte.
    /// Padding only adds bytes; a payload longer than the table allows is sent in full. For
    /// example, PaperCut has length 6, so its 7 header bytes get one zero byte and then the
    /// checksum, giving 9 bytes.
    /// </summary>
    private byte[] makeMessage(byte txnCode, IEnumerable<byte> bytes)
    {
        var message = new List<byte>();
        var data = new List<byte>();
        var lenBySubCmd = getLenBySubCmd((CommandCode)txnCode);

        data.AddRange(bytes);

        message.Add(0x02);
        message.Add((byte)lenBySubCmd);
        message.Add(txnCode);
        message.AddRange(toBCD(Convert.ToDouble(opDoc.OperatorId), 4));

        if (data.Count != 0)
        {
            message.AddRange(bytes);
        }

        while (message.Count < (lenBySubCmd + 2))
        {
            message.Add(0x00);
        }

        // The checksum covers every byte after STX. Each byte equal to 44 is rewritten to 46
        // before it is XORed, so the checksum matches the bytes actually sent.
        var checkXOR = 0;
        for (var i = 1; i < message.Count; i++)
        {
            if (message[i] == 44)
            {
                message[i] = 46;
            }

            checkXOR = checkXOR ^ message[i];
        }

        message.Add((byte)checkXOR);
        return message.ToArray();
    }

    private void command(CommandCode txnCode, IEnumerable<byte> cmd) => command((byte)txnCode, cmd);

    /// <summary>
    /// Makes up to 10 attempts, each starting with an ENQ (0x05). If the printer answers NAK
    /// (0x15), the frame is sent. An ACK (0x06) to that frame is followed by reading the printer's
    /// reply frame into LastResponse, acknowledging it and returning. An ACK to the ENQ itself is
    /// only acknowledged, and the attempt starts over. Send timeouts and empty replies just lead to
    /// the next attempt. After 10 failed attempts it sets lastErrorState and throws.
    /// </summary>
    private void command(byte txnCode, IEnumerable<byte> cmd)
    {
        var data = new byte[1];
        var msg = makeMessage(txnCode, cmd);
        for (var i = 0; i < 10; i++)
        {
            try
            {
                data[0] = 0x05;
                Connector.SendMessage(data);
            }
            catch (TimeoutException)
            {
            }

            try
            {
                LastResponse = readResponse();
                if (LastResponse[0] == 0x15)
                {
                    try
                    {
                        Connector.SendMessage(msg);
                    }
                    catch (TimeoutException)
                    {
                    }

                    try
                    {
                        LastResponse = readResponse();
                        if (LastResponse[0] == 0x06)
                        {
                            LastResponse = readResponse();
                            try
                            {
                                data[0] = 0x06;
                                Connector.SendMessage(data);
                            }
                            catch (TimeoutException)
                            {
                            }

                            return;
                        }
                    }
                    catch (TimeoutException)
                    {
                    }
                }
                else if (LastResponse[0] == 0x06)
                {
                    try
                    {
                        data[0] = 0x06;
                        Connector.SendMessage(data);
                    }
                    catch (TimeoutException)
                    {
                    }
                }
            }
            catch (CommandNotAcknowledgedException)
            {
            }

            Thread.Sleep(50);
        }

        lastErrorState.SetError("Фискалния принтер не работи.Няма комуникация с него.");

        throw new HardwareErrorException(lastErrorState);
    }

    /// <summary>
    /// Skips bytes until an STX, ACK or NAK arrives. Once the second byte is in, the expected total
    /// is that byte plus 3, covering STX, the length byte and the checksum. A lone ACK or NAK ends
    /// the read at once. Each received byte resets the loop counter, so the 10-pass limit only caps
    /// consecutive access errors, each followed by a pause of 500. A read timeout ends collection
    /// with whatever has arrived, and an empty result throws CommandNotAcknowledgedException, which
    /// command treats as a failed attempt.
    /// </summary>
    private byte[] readResponse()
    {
        var data = new List<byte>();
        var len = 0;
        for (var i = 0; i < 10; i++)
        {
            try
            {
                var b = Connector.ReceiveByte();
                i = 0;
                if ((data.Count == 0 && (b == 0x02 || b == 0x06 || b == 21)) || data.Count != 0)
                {
                    data.Add(b);
                }

                if (data.Count == 2)
                {
                    len = Convert.ToInt16(data[1]) + 3;
                }

                if ((b == 0x15) & (len == 0))
                {
                    break;
                }

                if ((b == 0x06) & (len == 0))
                {
                    break;
                }

                if (data.Count == len)
                {
                    break;
                }
            }
            catch (TimeoutException)
            {
                break;
            }
            catch (UnauthorizedAccessException)
            {
                Thread.Sleep(500);
            }
        }

        if (data.Count == 0)
        {
            throw new CommandNotAcknowledgedException($"Фискалният принтер не върна отговор!");
        }

        return data.ToArray();
    }

    /// <summary>
    /// Reads the command code from byte 2 of the frame, so the reply must be at least 3 bytes long.
    /// A status reply is decoded into plbstatus and leaves ResponseData empty. Any other reply is
    /// copied whole into ResponseData.
    /// </summary>
    private void dataConvertion(byte[] data)
    {
        var fiscalParamsList = new List<byte>();
        LastCommand = (CommandCode)defaultEnc.GetChars(data, 2, 1)[0];
        if (LastCommand == CommandCode.GetPrinterStatus)
        {
            bytesToPrinterStatus(data);
        }
        else
        {
            for (var i = 0; i < data.Length; i++)
            {
                fiscalParamsList.Add(data[i]);
            }
        }

        ResponseData = fiscalParamsList.ToArray();
    }

    #region Implementation of ILicenseConsumer

    public string Name => "obrarixfp_bpo";

    public string Description => Translator.GetString("ПАЙБАЙТ ФП-БПО-ВЛАДСТЕР");

    public string LicenseType => Translator.GetString("Времеви", "Времеви");

    /// <summary>
    /// Valid only when the last Reinit found an active license. Initialize runs Reinit, so a
    /// license added later takes effect on the next Initialize or Reinit.
    /// </summary>
    public LicenseConsumerStatus Status => license != null ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid;

    public void Reinit() => license = new LicenseManager ().FindActiveLicense (false);

    #endregion

    #region Overrides of CashReceiptPrinterBase<SerialDeviceConnector>

    /// <inheritdoc />
    public override void Dispose()
    {
        BusinessDomain.UnregisterLicenseConsumer(this);
        base.Dispose();
    }

    #endregion

    #endregion

    #region Nested types

    /// <summary>
    /// Holds a command code and a payload, each set through the constructor or the setters.
    /// </summary>
    protected sealed class CommandFrame
    {
        private byte commandCode;
        private IEnumerable<byte> payload;

        public CommandFrame(byte commandCode, IEnumerable<byte> payload)
        {
            SetPayload(payload);
            SetCommandCode(commandCode);
        }

        public byte GetCommandCode() => commandCode;

        public void SetCommandCode(byte value) => commandCode = value;

        public IEnumerable<byte> GetPayload() => payload;

        public void SetPayload(IEnumerable<byte> value) => payload = value;
    }

    /// <summary>
    /// Filled field by field by bytesToPrinterStatus in the order the status reply carries them.
    /// Text fields hold numbers already formatted for display.
    /// </summary>
    private struct PrinterStatusInfo
    {
        public byte ModelCode;
        public int FirmwareVersion;
        public string ModelName;
        public string DocumentCounterText;
        public string DateText;
        public short StatusCode;
        public int LastDocumentNumber;
        public StatusFlags StatusFlags;
        public PrinterState State;
        public PrinterMode Mode;
        public int ErrorCode;
        public string VersionText;
        public string ReceiptCounterText;
        public string OpenTimeText;
        public string CloseTimeText;
        public string ServiceTimeText;
        public OptionFlags OptionFlags;
        public string SerialNumber;
        public int TaxRateA;
        public int TaxRateB;
        public int TotalCounter;
        public int FlagByte;
        public string ChecksumText;
    }

    private struct OptionFlags
    {
        public bool Option1;
        public bool Option2;
        public bool Option3;
        public bool Option4;
        public bool Option5;
        public bool Option6;
        public bool Option7;
        public bool Option8;
    }

    private struct StatusFlags
    {
        public bool StatusBit1;
        public bool StatusBit2;
        public bool StatusBit3;
        public bool StatusBit4;
        public bool StatusBit5;
        public bool StatusBit6;
        public bool StatusBit7;
        public bool StatusBit8;
        public bool StatusBit9;
        public bool StatusBit10;
        public bool StatusBit11;
        public bool StatusBit12;
    }

    /// <summary>
    /// Per-receipt state that initDocument replaces. OperatorId goes into every frame header, and
    /// the four totals are sent by CloseFiscal.
    /// </summary>
    private struct FiscalTotals
    {
        public string OperatorId;
        public char PaddingChar;
        /// <summary>
        /// initDocument sizes this for five entries.
        /// </summary>
        public bool[] TaxFlags;
        public double ItemsTotal;
        public double PaidTotal;
        public double SecondaryPayment;
        public double PendingPayment;
        public bool HasPayment;
    }

    #endregion
}
