/*
 * Drives a fiscal receipt printer through a late-bound COM object. Connect attaches to a running
 * driver instance or creates one, lets the subclass apply its parameters, then calls InitDll and
 * marks the device ready. Every public operation first checks that flag and the COM object. Most
 * operations then send a numeric command with delimited parameter text through FiscalCommand,
 * which turns a nonzero return code or a COMException into a critical HardwareErrorException.
 * Disconnect closes the port and releases the COM object, so later calls fail the readiness check
 * until Connect runs again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using static Warehouse.Business.Devices.DriverBase;
using ErrorState = Warehouse.Business.Devices.ErrorState;

internal abstract class
    OleCashReceiptPrinter : CashReceiptPrinterBase<EmptyDeviceConnector>, ICashDrawerController
{
    /// <summary>
    /// Uses a '.' decimal separator with no grouping, so amounts format the same under any thread
    /// culture: 1234.5 with "0.00" always gives "1234.50".
    /// </summary>
    private readonly NumberFormatInfo _numberFormatVat = new NumberFormatInfo {NumberDecimalSeparator = ".", NumberGroupSeparator = string.Empty};
    protected dynamic comObject;
    /// <summary>
    /// Set only after InitDll returns 0 and cleared after ClosePort, so it tracks a live connection
    /// rather than an open receipt, and CheckReceiptOpening gates every command on it.
    /// </summary>
    private bool _fiscalReceiptOpened;
    /// <summary>
    /// Built on first access and cached, so every later read returns the same set instance.
    /// </summary>
    private HashSet<DeviceCommands> _supportedCommands;

    /// <summary>
    /// Called after comObject is assigned and before InitDll, so implementations can configure the
    /// COM object before it initialises; any exception it throws aborts Connect.
    /// </summary>
    protected abstract void ApplyConnectParameters(ConnectParametersCollection connectParams);

    public override HashSet<DeviceCommands> SupportedCommands =>
        _supportedCommands ?? (_supportedCommands = new HashSet<DeviceCommands>
        {
            DeviceCommands.FiscalReceiptStart,
            DeviceCommands.FiscalReceiptPrint,
            DeviceCommands.FiscalReceiptStop,
            DeviceCommands.PaperCut,
            DeviceCommands.GetDateTime,
            DeviceCommands.SetDateTime,
            DeviceCommands.FiscalPrinterDailyReport,
            DeviceCommands.FiscalPrinterPrintText,
            DeviceCommands.FiscalPrinterRegisterCash,
            DeviceCommands.NonFiscalReceiptPrint,
            DeviceCommands.NonFiscalReceiptStart,
            DeviceCommands.NonFiscalReceiptStop,
            DeviceCommands.GetStatus,
            DeviceCommands.GetInfo,
            DeviceCommands.PrintDuplicate,
            DeviceCommands.Feed,
            DeviceCommands.OpenCashDrawer,
            DeviceCommands.FiscalReceiptSubTotal,
            DeviceCommands.FiscalReceiptPayment
        });

    public override void Initialize()
    {
        // Set before base.Initialize runs; PrintTextFiscal aligns text to fiscalTextCharsPerLine.
        fiscalTextCharsPerLine = 42;
        nonFiscalTextCharsPerLine = 42;

        base.Initialize();
    }

    public override void Connect(ConnectParametersCollection connectParams)
    {
        int result;
        try
        {
            try
            {
                // Reuses an already running driver instance first; any failure falls through to
                // creating a new one from the same ProgID.
                comObject = Marshal.GetActiveObject("HasarFiscalDriver.HasarFiscal");
            }
            catch
            {
                var type = Type.GetTypeFromProgID("HasarFiscalDriver.HasarFiscal");
                // GetTypeFromProgID returns null when the ProgID is not registered, which is
                // reported as a missing driver connection.
                if (type == null)
                    throw new HardwareErrorException(new ErrorState("Немає з'єднання з драйвером", HardwareErrorSeverity.Critical));

                comObject = Activator.CreateInstance(type);
            }

            ApplyConnectParameters(connectParams);

            result = comObject.InitDll();
        }
        catch (Exception exception)
        {
            // Every failure in the block is rewrapped as critical with only its message kept,
            // including the HardwareErrorException thrown above and exceptions from
            // ApplyConnectParameters or InitDll.
            throw new HardwareErrorException(new ErrorState(exception.Message, HardwareErrorSeverity.Critical));
        }

        // A nonzero InitDll code is translated through GetError, and the ready flag stays false.
        if (result != 0)
            throw new HardwareErrorException(new ErrorState(GetError(result), HardwareErrorSeverity.Critical));

        _fiscalReceiptOpened = true;

        base.Connect(connectParams);
    }

    public override void Disconnect()
    {
        try
        {
            // ClosePort is only attempted on a connected object; its errors are swallowed so the
            // release below and base.Disconnect still run.
            if (comObject != null && _fiscalReceiptOpened)
            {
                comObject.ClosePort();
                _fiscalReceiptOpened = false;
            }
        }
        catch
        {
        }
        finally
        {
            if (comObject != null)
            {
                // Releases the runtime wrapper, and nulling the field makes CheckReceiptOpening
                // reject further commands.
                Marshal.ReleaseComObject(comObject);
                comObject = null;
            }
            base.Disconnect();
        }
    }

    public override void OpenFiscal()
    {
        CheckReceiptOpening();

        FiscalCommand(48, "");
    }

    public override void AddItem(string name, string code, double quantity, string unit, double price,
        double discount, double vat, FiscalPrinterTaxGroup vatGroup, long ean = default(long))
    {
        CheckReceiptOpening();

        // The price is treated as net and grossed up by the VAT percent: price 100 with vat 21 is
        // sent as 121.00; with vat 0 the price is sent unchanged.
        var cost = price;
        if (vat != 0)
            cost = price * (1 + (vat / 100));

        var vatInGroup = GetTaxGroupNumber(vatGroup);
        // Fields are tab-separated: code, quantity with three decimals (2 becomes "2.000"), gross
        // cost with two decimals, tax group number, then at most the first six characters of the
        // unit.
        FiscalCommand(49, $"{code}\t{quantity.ToString("0.000", _numberFormatVat)}\t{cost.ToString("0.00", _numberFormatVat)}\t{vatInGroup}\t{unit.First(6)}");
    }

    public override void Payment(double sum, BasePaymentType type, long description = default(long))
    {
        CheckReceiptOpening();

        var paymentType = GetPaymentTypeNumber(type);
        // Sends the mapped payment type, then the amount: a Bank payment of 50 becomes "1\t50.00".
        FiscalCommand(53, $"{paymentType}\t{sum.ToString("0.00", _numberFormatVat)}");
    }

    public override void CloseFiscal(out string responseError)
    {
        CheckReceiptOpening();

        FiscalCommand(56, "");
        // Always empty here, because a failed command has already thrown.
        responseError = string.Empty;
    }

    public override void OpenNonFiscal(bool isPrefix)
    {
        CheckReceiptOpening();

        FiscalCommand(38, "");
    }

    public override void CloseNonFiscal()
    {
        CheckReceiptOpening();

        FiscalCommand(39, "");
    }

    public override void PrintTextNonFiscal(string text)
    {
        CheckReceiptOpening();

        // Text is framed by a leading quote and a trailing backslash. Unlike PrintTextFiscal, it
        // is not aligned to the line width first.
        FiscalCommand(42, "\"" + text + "\\");
    }

    public override void PrintTextFiscal(string text, TextAlign align)
    {
        CheckReceiptOpening();
        text = GetAlignedString(text, fiscalTextCharsPerLine, align);
        var commandParams = "\"" + text + "\\";

        FiscalCommand(54, commandParams);
    }

    public override void RegisterCash(double sum)
    {
        CheckReceiptOpening();

        // The amount follows an "N" prefix inside the same quote and backslash framing used for
        // text.
        FiscalCommand(70, "\"N" + sum.ToString("0.00", _numberFormatVat) + "\\");
    }

    public override void DailyXReport(bool silent, out string responseError,
        out Dictionary<FiscalPrinterTaxGroup, double> taxGroupSales)
    {
        CheckReceiptOpening();
        // The X and Z reports share a command and differ only in the parameter letter; the tax
        // group totals are returned empty.
        FiscalCommand(69, "P");
        responseError = string.Empty;
        taxGroupSales = new Dictionary<FiscalPrinterTaxGroup, double>();
    }

    public override void DailyZReport(bool silent, out string responseError,
        out Dictionary<FiscalPrinterTaxGroup, double> taxGroupSales)
    {
        CheckReceiptOpening();
        FiscalCommand(69, "O");
        responseError = string.Empty;
        taxGroupSales = new Dictionary<FiscalPrinterTaxGroup, double>();
    }

    public override void SubTotal(bool print, bool display, double discount)
    {
        CheckReceiptOpening();

        var printConst = print ? 1 : 0;
        var displayConst = display ? 1 : 0;
        // The discount flag is 2 only for a nonzero discount: discount 5, print true, display
        // false gives "2\t1\t0\t5.00".
        var discountConst = discount != 0 ? 2 : 0;
        FiscalCommand(51, $"{discountConst}\t{printConst}\t{displayConst}\t{discount.ToString("0.00", _numberFormatVat)}");
    }

    public void OpenCashDrawer()
    {
        CheckReceiptOpening();

        FiscalCommand(106, "N2005");
    }

    public override void SetDateTime(DateTime dateTime)
    {
        CheckReceiptOpening();

        // Invariant "T" yields HH:mm:ss and "d" yields MM/dd/yyyy; each part is followed by a
        // backslash after the "N" prefix.
        var time = dateTime.ToString("T", CultureInfo.InvariantCulture);
        var date = dateTime.ToString("d", CultureInfo.InvariantCulture);
        FiscalCommand(61, $"N{time}\\{date}\\");
    }

    public override void PrintDuplicate()
    {
        CheckReceiptOpening();

        FiscalCommand(109, "");
    }

    public override void PaperFeed(int lineCount)
    {
        CheckReceiptOpening();

        FiscalCommand(44, $"N{lineCount}");
    }

    public override void PaperCut()
    {
        CheckReceiptOpening();

        FiscalCommand(45, "");
    }

    public override void GetStatus()
    {
        CheckReceiptOpening();

        // Cleared first, so a successful status check leaves no stale error behind.
        lastErrorState.Clear();

        try
        { 
             var reportText = string.Empty;
             // Sent directly rather than through FiscalCommand, so a nonzero code is recorded in
             // lastErrorState and that same object is thrown; only COMException is rewrapped
             // below.
             int result = comObject.SendCmd(74, "", ref reportText);

             if (result == 0)
                 return;

             lastErrorState.SetError(GetError(result));

             throw new HardwareErrorException(lastErrorState);
          }
         catch (COMException e)
        {
            throw new HardwareErrorException(new ErrorState("HasarFiscalDriver: " + e.Message, HardwareErrorSeverity.Critical));
        }

    }

    public void GetDiagnosticInfo(bool full, out string serialNo, out DateTime dateTime,
        out string fiscalMemoryNo, out int receiptNumber, out string fwVersion, out string delimeter)
    {
        CheckReceiptOpening();

        var invoiceParams = string.Empty;
        try
        {
            int result = comObject.SendCmd(90, "", ref invoiceParams);
            if (result != 0)
                throw new HardwareErrorException(new ErrorState(GetError(result),
                    HardwareErrorSeverity.Critical));
        }
        catch (COMException e)
        {
            throw new HardwareErrorException(new ErrorState("HasarFiscalDriver: " + e.Message,
                HardwareErrorSeverity.Critical));
        }

        // The reply is expected as a serial made of S or digits, a date-time, a word, then X, Z
        // and F numbers and a dotted version. The Z number becomes receiptNumber and the X number
        // is not used.
        var regex = new Regex("([S\\d]+) (\\d+-\\d+-\\d+ \\d+:\\d+:\\d+), (\\w+), X(\\d+), Z(\\d+), F(\\d+), ([.\\d]+)");
        var match = regex.Match(invoiceParams);
        if (match.Success)
        {
            serialNo = match.Groups[1].Value;
            // The TryParseExact result is not checked; on a parse failure dateTime is
            // DateTime.MinValue.
            DateTime.TryParseExact(match.Groups[2].Value, "yyyy-M-d H:m:s", null,DateTimeStyles.None, out dateTime);
            fiscalMemoryNo = match.Groups[3].Value;
            receiptNumber = int.Parse(match.Groups[5].Value);
            fwVersion = match.Groups[6].Value;
            delimeter = match.Groups[7].Value;
        }
        else
        {
            // Fallback parsing: the serial is the text before the first space, and the remainder
            // is split on commas. A leading space or no space at all gives an empty serial and
            // keeps the whole text.
            var firstInSpaceIndex = invoiceParams.IndexOf(' ');
            if (firstInSpaceIndex > 0)
            {
                serialNo = invoiceParams.Substring(0, firstInSpaceIndex);
                invoiceParams = invoiceParams.Substring(Math.Min(firstInSpaceIndex + 1, invoiceParams.Length));
            }
            else
            {
                serialNo = string.Empty;
            }

            var dataParams = invoiceParams.Split(',');
            // Underscores in the date field are turned into dashes to match the same exact format.
            // int.Parse throws if the fourth field is not numeric, and indexing throws if fewer
            // than five fields exist.
            DateTime.TryParseExact(dataParams[0].Replace("_", "-"), "yyyy-M-d H:m:s", null, DateTimeStyles.None,
                out dateTime);
            fiscalMemoryNo = dataParams[1];
            receiptNumber = int.Parse(dataParams[3]);
            fwVersion = dataParams[4];
            delimeter = dataParams.Length > 5 ? dataParams[5] : string.Empty;
        }
    }

    private void FiscalCommand(int command, string commandParams)
    {
        try
        {
            var invoiceParams = string.Empty;
            // The reply text is discarded; only the return code matters here.
            int result = comObject.SendCmd(command, commandParams, ref invoiceParams);
            if (result != 0)
                throw new HardwareErrorException(new ErrorState(GetError(result), HardwareErrorSeverity.Critical));
        }
        catch (COMException e)
        {
            throw new HardwareErrorException(new ErrorState("HasarFiscalDriver: " + e.Message, HardwareErrorSeverity.Critical));
        }
    }

    private void CheckReceiptOpening()
    {
        if (!_fiscalReceiptOpened || comObject == null)
            throw new HardwareErrorException(new ErrorState("Не підключено драйвер", HardwareErrorSeverity.Critical));
    }

    /// <summary>
    /// Maps tax groups A through D to 1 through 4; any other group falls back to 1.
    /// </summary>
    private static int GetTaxGroupNumber(FiscalPrinterTaxGroup taxGroup)
    {
        switch (taxGroup)
        {
            case FiscalPrinterTaxGroup.A:
                return 1;

            case FiscalPrinterTaxGroup.B:
                return 2;

            case FiscalPrinterTaxGroup.C:
                return 3;

            case FiscalPrinterTaxGroup.D:
                return 4;
        }

        return 1;
    }

    /// <summary>
    /// Maps Cash, Bank, Credit and Other to 0 through 3; any other type falls back to 0, the cash
    /// number.
    /// </summary>
    private static int GetPaymentTypeNumber(BasePaymentType type)
    {
        switch (type)
        {
            case BasePaymentType.Cash:
                return 0;

            case BasePaymentType.Bank:
                return 1;

            case BasePaymentType.Credit:
                return 2;

            case BasePaymentType.Other:
                return 3;
        }

        return 0;
    }

    /// <summary>
    /// Translates known driver return codes to messages, and codes 1 and 6 share the same text. An
    /// unlisted code such as 9 yields "Код помилки 9".
    /// </summary>
    private static string GetError(int errorCode)
    {
        switch (errorCode)
        {
            case 1:
                return "Друк не завершено";

            case 2:
                return "Помилка даних";

            case 3:
                return "Помилка описувача POS-термінала";

            case 4:
                return "Помилка приймача POS-термінала";

            case 5:
                return "Відсутній папір";

            case 6:
                return "Друк не завершено";

            case 7:
                return "Відкритий фіскальний чек";

            case 8:
                return "Помилка виконання команди";

            case 20:
                return "Помилка картки пам'яті";

            case 21:
                return "Порт зайнято";

            case 22:
                return "Помилка виконання QueryReply";
        }

        return $"Код помилки {errorCode}";
    }
}
