/*
 * Drives a fiscal receipt printer through an HTTP service that takes and returns XML. Every
 * operation builds an Element request with Type and Parameter children, posts it, parses the reply
 * and turns its ErrorCode or status flags into lastErrorState, throwing HardwareErrorException
 * when errors are recorded. A receipt runs in order: an OpenFiscalUSN* call starts data logging
 * and resets ItemCount, AddItem and SubTotal adjust RunningTotal, Payment resets it, and
 * CloseFiscal closes the receipt and finishes logging. Connect calls Initialize, which clears
 * leftover open receipts and loads the License that decides whether AddItem applies its unlicensed
 * limits.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Globalization;
using System.Text;
using System.Threading;

/// <summary>
/// Base driver for fiscal printers that are controlled through an XML service over HTTP.
/// </summary>
internal abstract class UsnFiscalPrinterDriver<T> : CashReceiptPrinterBase<T>, ICashDrawerController, ILicenseConsumer
    where T : DeviceConnector, new()
{
    /// <summary>
    /// Running total of the current receipt.
    /// </summary>
    protected double RunningTotal;

    /// <summary>
    /// Operator ID used to connect with printer.
    /// </summary>
    protected string OperatorId;

    /// <summary>
    /// Padded or trimmed to six characters with '0' and sent as CashboxPassword by SetVATRates;
    /// receipt commands use OperatorId instead.
    /// </summary>
    protected string CashierNumber;

    /// <summary>
    /// Device ID sent as login with each request.
    /// </summary>
    protected string DeviceId;

    /// <summary>
    /// Product license for this device driver view.
    /// </summary>
    protected License License;

    /// <summary>
    /// Number of items added to the current receipt.
    /// </summary>
    protected int ItemCount = 0;

    /// <summary>
    /// Information about recent query.
    /// </summary>
    protected XElement LastResponse;

    /// <summary>
    /// Base address that Communicate posts to; when DeviceId is set, "?login=" plus DeviceId is
    /// appended to it.
    /// </summary>
    protected string ServiceUrl;

    /// <summary>
    /// Taken from the IgnoreIdleTimeout connect parameter, and only after Initialize has succeeded
    /// in Connect.
    /// </summary>
    bool ignoreIdleTimeout;

    /// <summary>
    /// Set to true in Connect once Initialize succeeds and cleared by Disconnect; no request in
    /// this class reads it.
    /// </summary>
    bool connected;

    #region Implementation of ICashReceiptDevice-derived interface

    /// <summary>
    /// Maximal length of a header or footer line.
    /// </summary>
    public int GetMaxTextLength()
    {
        // Matches the length of 20 that PrintHeaderLine and PrintFooterLine pass to Str.Trim.
        return 20;
    }

    /// <summary>
    /// Cache for SupportedCommands; it stays null until the property is first read.
    /// </summary>
    HashSet<DeviceCommands> supportedCommands;

    /// <summary>
    /// <inheritdoc /> 
    /// </summary>
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            // On the first read the base set is copied into a new HashSet and this driver's
            // commands are added; later reads return that same instance, so any caller that
            // changes the set changes it for every later read.
            return supportedCommands ?? (supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands)
            {
                DeviceCommands.NonFiscalPrinterOpen,
                DeviceCommands.FiscalPrinterOpenFiscalUsn,
                DeviceCommands.NonFiscalPrinterPrintText,
                DeviceCommands.NonFiscalPrinterClose,
                DeviceCommands.FiscalPrinterOpenFiscalUsnSale,
                DeviceCommands.FiscalPrinterOpenFiscalUsnAnnul,
                DeviceCommands.FiscalPrinterOpenFiscalUsnReturn,
                DeviceCommands.FiscalPrinterRegisterSale,
                DeviceCommands.FiscalPrinterTotalWithDiscount,
                DeviceCommands.FiscalPrinterPayment,
                DeviceCommands.FiscalPrinterCloseFiscal,
                DeviceCommands.FiscalPrinterPrintDuplicate,
                DeviceCommands.FiscalPrintTextFiscal,
                DeviceCommands.FiscalPrinterCancelFiscalOperation,
                DeviceCommands.FiscalPrinterPrintBarcode,
                DeviceCommands.FiscalPrinterPresent,
                DeviceCommands.FiscalPrinterDailyClose,
                DeviceCommands.FiscalPrinterResetDevice,
                DeviceCommands.FiscalPrinterPrintFooterLine,
                DeviceCommands.FiscalPrinterPrintHeaderLine,
                DeviceCommands.FiscalPrinterSetVATRates,
                DeviceCommands.SetDateTime,
                DeviceCommands.FiscalPrinterGetStatus,
                DeviceCommands.FiscalPrinterGetVATRates,
                DeviceCommands.FiscalPrinterGetDateTime,
                DeviceCommands.FiscalPrinterGetSerialNumbers,
                DeviceCommands.FiscalPrinterDailyXReport,
                DeviceCommands.FiscalPrinterDailyZReport,
                DeviceCommands.FiscalPrinterDailyEJReport,
                DeviceCommands.FiscalPrinterDetailFMReportByNumbers,
                DeviceCommands.FiscalPrinterShortFMReportByNumbers,
                DeviceCommands.FiscalPrinterDetailFMReportByDates,
                DeviceCommands.FiscalPrinterShortFMReportByDates,
                DeviceCommands.FiscalPrinterOperatorsReport,
                DeviceCommands.FiscalRegisterCash,
                DeviceCommands.CashDrawerOpen
            });
        }
    }

    /// <summary>
    /// Sends specified instruction (as a server of a client-server protocol) and receives a reply from a printer represented in xml format.
    /// </summary>
    protected XElement ExecuteCommand(string commandName, DeviceCommands command, params (string Name, string Value)[] parameters)
    {
        int attempt;
        XElement replyElement;

        // The request is built and serialized once, outside the lock, so the XML that is sent does
        // not depend on state that changes while the exchange runs.
        XElement requestElement = CreateInstructionElement(commandName, parameters);
        string requestStr = requestElement.ToString();

        // Holding syncRoot across the send, parse and error handling keeps LastResponse and
        // lastErrorState tied to one request at a time when several threads use the driver.
        lock (syncRoot)
        {
            // With the bound of 1 the body runs one time: a reply either returns, throws a device
            // error, or ends the loop and falls through to the generic format error below.
            for (attempt = 0; attempt < 1; attempt++)
            {
                try
                {
                    // The logged text is a masked copy in which password parameters show "***";
                    // the unmasked requestStr is what goes over the wire.
                    Connector.LogTextData("    SENT   : " + GetLoggableRequest(requestElement));

                    string responseStr = Communicate(requestStr);

                    Connector.LogTextData("    RECVD  : " + responseStr);

                    // XElement.Parse throws on a reply that is not well-formed XML, which lands in
                    // the general catch below rather than in the HardwareErrorException branch.
                    replyElement = XElement.Parse(responseStr);

                    LastResponse = replyElement;

                    // Clearing here, before ParseResponseErrors runs, means the state describes
                    // this reply only; the command is recorded afterwards so the thrown state
                    // names the operation that failed.
                    lastErrorState.Clear();

                    lastErrorState.DeviceCommand = command;

                    // Fills lastErrorState from the reply's ErrorCode; an ErrorCode that is
                    // missing, unparsable or 0 leaves it empty and the reply is returned.
                    ParseResponseErrors(replyElement);

                    if (lastErrorState.Errors.Count > 0)
                    {
                        throw new HardwareErrorException(lastErrorState, null);
                    }
                    else
                    {
                        return replyElement;
                    }
                }
                catch (HardwareErrorException)
                {
                    // Device-reported errors are rethrown at once, so they are not mixed up with
                    // transport or parse failures handled by the next catch.
                    throw;
                }
                catch (Exception)
                {
                    // Transport, HTTP status and XML parse failures come here; attempt is 0 at
                    // this point, so the code waits 500 ms, and continue then ends the loop
                    // because attempt becomes 1.
                    if (attempt < 2)
                    {
                        Thread.Sleep(500);
                        continue;
                    }
                }
            }
        }

        // Reached after a failed exchange; the state carries a generic response-format message
        // instead of the underlying exception, which is not passed on.
        lastErrorState.SetError("Неверный формат ответа!");

        throw new HardwareErrorException(lastErrorState, null);
    }

    /// <summary>
    /// Works on a deep copy so masking cannot alter the request element; any descendant whose Name
    /// contains "Password" in any letter case, such as CashboxPassword, gets its Value replaced by
    /// "***".
    /// </summary>
    static string GetLoggableRequest(XElement requestElement)
    {
        XElement copy = new XElement(requestElement);
        foreach (XElement parameterElement in copy.Descendants())
        {
            XAttribute nameAttribute = parameterElement.Attribute("Name");
            if (nameAttribute != null && nameAttribute.Value.IndexOf("Password", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                parameterElement.SetAttributeValue("Value", "***");
            }
        }

        return copy.ToString();
    }

    string Communicate(string request)
    {
        // With DeviceId "7" the request goes to ServiceUrl + "?login=7"; with a null or empty
        // DeviceId the plain ServiceUrl is used.
        HttpWebRequest oHttpReq = (HttpWebRequest)WebRequest.Create(string.IsNullOrEmpty(DeviceId) ? ServiceUrl : ServiceUrl + "?login=" + DeviceId);
        // ContentLength is set from the UTF-8 byte count rather than the character count, which
        // differs for Cyrillic text in the XML.
        byte[] oPostBytes = Encoding.UTF8.GetBytes(request);

        oHttpReq.ContentType = "application/x-www-form-urlencoded";
        oHttpReq.ContentLength = oPostBytes.Length;
        oHttpReq.Method = "POST";
        // Both the overall request and the stream reads and writes give up after 30 seconds,
        // raising a WebException that ExecuteCommand treats as a failed exchange.
        oHttpReq.Timeout = 30000;
        oHttpReq.ReadWriteTimeout = 30000;
        Stream oStream = oHttpReq.GetRequestStream();
        oStream.Write(oPostBytes, 0, oPostBytes.Length);
        oStream.Close();
        // HttpWebRequest raises WebException for error statuses itself; this check also turns any
        // other status that is not 200, such as 204, into an IOException.
        HttpWebResponse oResponse = (HttpWebResponse)oHttpReq.GetResponse();
        if (oResponse.StatusCode != HttpStatusCode.OK)
        {
            throw new IOException(string.Format("Statuscode = '{0}'", oResponse.StatusCode));
        }
        // Disposing the reader also closes the response stream; the body is returned as text for
        // XElement.Parse.
        using (Stream oResStream = oResponse.GetResponseStream())
        using (StreamReader oStreamRead = new StreamReader(oResStream))
        {
            return oStreamRead.ReadToEnd();
        }
    }

    /// <summary>
    /// Produces &lt;Element Type="cmd"/&gt; when there are no parameters, otherwise &lt;Element
    /// Type="cmd"&gt;&lt;Parameters&gt;&lt;Parameter Name=".."
    /// Value=".."/&gt;...&lt;/Parameters&gt;&lt;/Element&gt;; a null value is written as an empty
    /// Value attribute so the attribute is kept.
    /// </summary>
    static XElement CreateInstructionElement(string commandName, (string Name, string Value)[] parameters)
    {
        if (parameters == null || parameters.Length == 0)
        {
            return new XElement("Element", new XAttribute("Type", commandName));
        }

        List<XElement> paramElements = new List<XElement>();
        foreach (var param in parameters)
        {
            string paramName = param.Name;
            string paramValue = param.Value;

            paramElements.Add(new XElement("Parameter",
                new XAttribute("Name", paramName),
                new XAttribute("Value", paramValue ?? string.Empty)));
        }

        return new XElement("Element",
            new XAttribute("Type", commandName),
            new XElement("Parameters", paramElements.ToArray()));
    }

    /// <summary>
    /// Checks whether specified response element contains parameter with name and returns its value.
    /// </summary>
    protected string GetResponseValue(XElement responseXml, string parameterName)
    {
        // A null reply yields null, which callers treat as a missing parameter.
        if (responseXml == null)
        {
            return null;
        }

        // Only direct Parameter children of the given element are searched and the first match
        // wins; passing a null name matches the first Parameter that has no Name attribute, which
        // GetDateTime uses as a fallback.
        foreach (XElement parameterElement in responseXml.Elements("Parameter"))
        {
            XAttribute nameAttribute = parameterElement.Attribute("Name");

            if (nameAttribute == null)
            {
                if (parameterName == null)
                {
                    return parameterElement.Attribute("Value")?.Value;
                }
            }
            else
            {
                if (nameAttribute.Value == parameterName)
                {
                    return parameterElement.Attribute("Value")?.Value;
                }
            }
        }

        return null;
    }

    protected void ParseResponseErrors(XElement responseXml)
    {
        if (responseXml == null)
        {
            return;
        }

        // No ErrorCode attribute, an unparsable one or a value of 0 counts as success and leaves
        // lastErrorState empty.
        XAttribute errorCodeAttribute = responseXml.Attribute("ErrorCode");
        if (errorCodeAttribute == null)
        {
            return;
        }

        if (!int.TryParse(errorCodeAttribute.Value, out int errorCode))
        {
            return;
        }

        if (errorCode == 0)
        {
            return;
        }

        XElement parametersElement = responseXml.Element("Parameters");

        // The GeneralByte and SecondaryByte attributes are read only for ErrorCode 40 and only
        // when a Parameters element exists.
        if (errorCode == 40 && parametersElement != null)
        {
            string generalByteStr = parametersElement.Attribute("GeneralByte")?.Value;
            string secondaryByteStr = parametersElement.Attribute("SecondaryByte")?.Value;

            // The bytes are parsed as hexadecimal: GeneralByte "32" becomes 50 and maps to the
            // paper-out error, while "31" becomes 49.
            if (generalByteStr != null && int.TryParse(generalByteStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int generalByte))
            {
                ProcessGeneralByte(generalByte);
            }

            if (secondaryByteStr != null && int.TryParse(secondaryByteStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int secondaryByte))
            {
                ProcessSecondaryByte(secondaryByte);
            }
        }

        // A nonzero ErrorCode that produced no message, because it was not 40 or its bytes were
        // unknown, still records the generic internal error, so ExecuteCommand throws for it.
        if (lastErrorState.Errors.Count == 0)
        {
            lastErrorState.SetError("Внутренняя ошибка передачи данных!"); // internal error
        }
    }

    /// <summary>
    /// Maps the parsed general byte to one message; values outside this switch add nothing, leaving
    /// the fallback in ParseResponseErrors to record an error.
    /// </summary>
    void ProcessGeneralByte(int generalByte)
    {
        switch (generalByte)
        {
            // Codes 52, 53, 55 and 54 record information rather than an error, and their exact
            // texts are what Initialize checks to decide whether to cancel or close a leftover
            // receipt.
            case 49:
                lastErrorState.SetError("Критическая ошибка ФП!"); // critical error
                break;
            case 50:
                lastErrorState.SetError("Печать невозможна, кончилась бумага!"); // print impossible, paper run out
                break;
            case 51:
                lastErrorState.SetWarning("Подходит конец бумажной ленты!"); // paper run out soon
                break;
            case 52:
            case 53:
            case 55:
                lastErrorState.SetInformation("Фискальный чек открыт, операция невозможна!"); // fiscal receipt is opened, operation impossible
                break;
            case 54:
                lastErrorState.SetInformation("Нефискальный чек открыт, операция невозможна!"); // non-fiscal receipt is opened, operation impossible
                break;
            case 56:
                lastErrorState.SetError("Неверный пароль!"); // wrong password
                break;
            case 57:
                lastErrorState.SetError("Ожидание ответа на команду завершилось тайм-аутом!"); // response timed out
                break;
            case 67:
                lastErrorState.SetError("Произошел сбой часов!"); // clock failed
                break;
            case 69:
                lastErrorState.SetError("Бумага закончилась, нет возможности печатать!"); // paper run out, print impossible
                break;
            case 70:
                lastErrorState.SetError("Внутренняя ошибка передачи данных!"); // internal error
                break;
        }
    }

    /// <summary>
    /// Maps the parsed secondary byte to one message; several codes share a text, and values not
    /// listed add nothing.
    /// </summary>
    void ProcessSecondaryByte(int secondaryByte)
    {
        switch (secondaryByte)
        {
            case 49:
                lastErrorState.SetError("Фискальная память переполнена!"); // fiscal memory overflow
                break;
            case 50:
            case 51:
                lastErrorState.SetError("Неверные параметра команды!"); // wrong parameters
                break;
            case 52:
            case 53:
            case 54:
                lastErrorState.SetError("Нет устройства в конфигурации!"); // no device in configuration
                break;
            case 55:
                lastErrorState.SetError("Внутренняя ошибка передачи данных!"); // internal error
                break;
            case 56:
                lastErrorState.SetError("В текущем режиме команда не выполняется!"); // command is not executed
                break;
            case 57:
                lastErrorState.SetError("Сбой в связи с фискальным модулем!"); // fiscal module connecting error
                break;
        }
    }

    public override void Initialize()
    {
        // Runs before any request, so an unsupported localization fails without contacting the
        // service.
        CheckLocalization();

        // GetStatus leaves the status messages in lastErrorState, and the two checks below read
        // them; if GetStatus throws an error it does not swallow, initialization stops here.
        GetStatus();

        // Match is on the exact message text, so these strings must stay identical to the ones set
        // by GetStatus and ProcessGeneralByte.
        if (lastErrorState.Check(new[] { "Фискальный чек открыт, операция невозможна!" }))
        {
            // An open fiscal receipt is cancelled before anything else so the later commands are
            // not rejected because a receipt is still open.
            CancelFiscalOperation(out _);
        }

        if (lastErrorState.Check(new[] { "Нефискальный чек открыт, операция невозможна!" }))
        {
            // An open non-fiscal receipt is simply closed.
            CloseNonFiscal();
        }

        // Then the ReceiptOnline mode is set; its reply goes through the usual error handling and
        // throws on a device error.
        SetReceiptActiveMode();

        // The license is looked up last, after the printer has answered, and decides whether
        // AddItem applies its unlicensed limits.
        Reinit();

        // Registration comes after a successful initialization, and Dispose unregisters it.
        BusinessDomain.RegisterLicenseConsumer(this);
    }

    protected virtual void CheckLocalization()
    {
        // Only the localization codes "RU" and "EN" pass; any other throws before any request;
        // derived drivers can override this method.
        if (!ArrayExtensions.IsIn(BusinessDomain.WorkflowManager.LocalizationCode, new[] { "RU", "EN" }))
        {
            throw new HardwareErrorException(
                new ErrorState(StringDecoder.GetString(442650711), HardwareErrorSeverity.Error),
                null);
        }
    }

    void SetReceiptActiveMode()
    {
        // Sent with the default DeviceCommands value because no matching command exists for it;
        // ReceiptOnline is set to "0".
        ExecuteCommand("SetReceiptOnline", default(DeviceCommands),
            ("ReceiptOnline", "0"));
    }

    public override void Connect(ConnectParametersCollection connectParams)
    {
        try
        {
            try
            {
                // IOException and WebException from Initialize are wrapped with device-level
                // messages; other exceptions pass through unchanged.
                Initialize();

                connected = true;
                // A missing or non-bool IgnoreIdleTimeout value makes this cast throw, which the
                // outer catch handles by disconnecting and rethrowing.
                ignoreIdleTimeout = (bool)connectParams[ConnectParameters.IgnoreIdleTimeout];
            }
            catch (IOException ex)
            {
                throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304), HardwareErrorSeverity.Error), ex);
            }
            catch (WebException ex)
            {
                throw new HardwareErrorException(new ErrorState("Неверный формат ответа!", HardwareErrorSeverity.Error), ex);
            }
        }
        catch (Exception)
        {
            // Any failure, wrapped or not, clears the connected flag before the exception
            // propagates, and base.Connect is not reached.
            Disconnect();
            throw;
        }

        // The base connection logic runs only after Initialize and the parameter read have
        // succeeded.
        base.Connect(connectParams);
    }

    public override void Disconnect()
    {
        // Only the flag is cleared; no request is sent to the service and the license registration
        // stays until Dispose.
        connected = false;
    }

    protected virtual void ApplyOperatorIdParameter(ConnectParametersCollection connectParams)
    {
        // OperatorId is later sent as CashboxPassword when opening receipts and when registering
        // cash.
        OperatorId = (string)connectParams[ConnectParameters.OperatorId];
    }

    #endregion

    /// <summary>
    /// Sets for the device VAT rates.
    /// </summary>
    /// <param name="rate1">Rate 1. Can be null, no rate selected.</param>
    /// <param name="rate2">Rate 2. Can be null, no rate selected.</param>
    /// <param name="rate3">Rate 3. Can be null, no rate selected.</param>
    /// <param name="rate4">Rate 4. Can be null, no rate selected.</param>
    /// <param name="rate5">Rate 5. Can be null, no rate selected.</param>
    /// <param name="rate6">Rate 6. Can be null, no rate selected.</param>
    public override void SetVATRates(double? rate1, double? rate2, double? rate3, double? rate4, double? rate5, double? rate6)
    {
        // Each rate is formatted by VATRateToAbsolutePercent, so a null rate sends the same
        // StringDecoder value that is used for both TaxRateChoice fields.
        ExecuteCommand("SetTaxRate", DeviceCommands.FiscalPrinterSetVATRates,
            ("CashboxPassword", Str.PadOrTrimRight(CashierNumber, 6, '0')),
            ("TaxRate_1", VATRateToAbsolutePercent(rate1)),
            ("TaxRate_2", VATRateToAbsolutePercent(rate2)),
            ("TaxRate_3", VATRateToAbsolutePercent(rate3)),
            ("TaxRate_4", VATRateToAbsolutePercent(rate4)),
            ("TaxRate_5", VATRateToAbsolutePercent(rate5)),
            ("TaxRate_6", VATRateToAbsolutePercent(rate6)),
            ("TaxRateChoice_Group", StringDecoder.GetString(442682068)),
            ("TaxRateChoice_Store", StringDecoder.GetString(442682068)));
    }

    static string VATRateToAbsolutePercent(double? rate)
    {
        // A missing rate is sent as a fixed StringDecoder value rather than a percentage.
        if (!rate.HasValue)
        {
            return StringDecoder.GetString(442682068);
        }

        // The rate is clamped to ±99.99 so it fits the five-character form built below.
        rate = Math.Max(rate.Value, -99.99);
        rate = Math.Min(rate.Value, 99.99);

        NumberFormatInfo formatInfo = new NumberFormatInfo { NumberDecimalSeparator = "." };

        // Formats with two decimals and a '.' separator, left-pads with '0' to five characters and
        // appends '%': 7 gives "07.00%", 0.5 gives "00.50%", 20 gives "20.00%" and -5 gives
        // "-5.00%".
        return ((rate)).Value.ToString("0.00", formatInfo).PadLeft(5, '0') + '%';
    }

    /// <summary>
    /// Sets date/time for fiscal device.
    /// </summary>
    public override void SetDateTime(DateTime dateTime)
    {
        // The device date is sent as a local timestamp in the same pattern that GetDateTime tries
        // first.
        ExecuteCommand("SetDateTime", DeviceCommands.SetDateTime,
            ("DateTime", dateTime.ToString("yyyy-MM-ddTHH:mm:ss")));
    }

    /// <summary>
    /// Starts non-fiscal receipt.
    /// </summary>
    /// <param name="isDeviceOperation">Not used in current implementation.</param>
    public override void OpenNonFiscal(bool isDeviceOperation)
    {
        // NonFiscalRow "1" with OperatorId as the password; the isDeviceOperation argument does
        // not change the request.
        ExecuteCommand("OpenNonFiscal", DeviceCommands.NonFiscalPrinterOpen,
            ("NonFiscalRow", "1"),
            ("CashboxPassword", OperatorId));
    }

    /// <summary>
    /// Prints a text line on current non-fiscal receipt.
    /// </summary>
    /// <param name="line">Line to print on current non-fiscal receipt. May be empty.</param>
    public override void PrintTextNonFiscal(string line)
    {
        // A null or empty line is sent as one space so NonFiscalString never goes out empty; other
        // lines go through Str.First with nonFiscalTextCharsPerLine.
        line = string.IsNullOrEmpty(line) ? " " : Str.First(line, nonFiscalTextCharsPerLine);
        ExecuteCommand("PrintNotFiscalString", DeviceCommands.NonFiscalPrinterPrintText,
            ("NonFiscalString", line));
    }

    /// <summary>
    /// Ends current non-fiscal receipt.
    /// </summary>
    public override void CloseNonFiscal()
    {
        // The close request carries no parameters.
        ExecuteCommand("CloseNonFiscal", DeviceCommands.NonFiscalPrinterClose);
    }

    /// <summary>
    /// Starts fiscal receipt of 'Sell' type.
    /// </summary>
    public override void OpenFiscal()
    {
        // Plain sale receipts are not offered here; OpenFiscalUSNSale, OpenFiscalUSNAnnul and
        // OpenFiscalUSNReturn open the receipt types this driver handles.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Simplified fiscal receipt of sale for the USN system.
    /// </summary>
    public override void OpenFiscalUSNSale(string email)
    {
        ((DeviceConnector)Connector).StartDataLogging();

        // Data logging starts before the open request and is finished in CloseFiscal; the email
        // value is sent under EmailMobileForElectronic with IsElectronic "2".
        ExecuteCommand("OpenFiscalUsnSale", DeviceCommands.FiscalPrinterOpenFiscalUsnSale,
            ("NonFiscalRow", "1"),
            ("CashboxPassword", OperatorId),
            ("IsPrintByAgentCashRow", "0"),
            ("AgentCashRowCount", "0"),
            ("IsElectronic", "2"),
            ("EmailMobileForElectronic", email));

        // ItemCount is reset only after the open succeeds, so a rejected open leaves the previous
        // count for the unlicensed item limit in AddItem.
        ItemCount = 0;
    }

    public override void OpenFiscalUSNAnnul(string documentNumber, string retailOutletNumber, DateTime docDateTime, string fiscalNumber)
    {
        ((DeviceConnector)Connector).StartDataLogging();

        // The same layout as OpenFiscalUSNReturn: the second StringDecoder-named parameter carries
        // "0" here and "1" there, and the referenced document fields use the NeedingCancel prefix
        // instead of NeedingReturn.
        ExecuteCommand("OpenFiscalUsnAnnul", DeviceCommands.FiscalPrinterOpenFiscalUsnAnnul,
            ("NonFiscalRow", "1"),
            ("CashboxPassword", OperatorId),
            ("IsPrintByAgentCashRow", "0"),
            ("AgentCashRowCount", "0"),
            (StringDecoder.GetString(442682252), StringDecoder.GetString(442651904)),
            (StringDecoder.GetString(442682275), "0"),
            ("NeedingCancelDocRegisterNumber", retailOutletNumber),
            ("NeedingCancelDocDateTime", docDateTime.ToString("yyyy-MM-ddTHH:mm:ss")),
            ("NeedingCancelFiscalNumber", fiscalNumber),
            ("NeedingCancelDocNumber", documentNumber));

        // Reset after the open so items of the previous receipt no longer count toward the
        // unlicensed limit.
        ItemCount = 0;
    }

    public override void OpenFiscalUSNReturn(string documentNumber, string retailOutletNumber, DateTime docDateTime, string fiscalNumber)
    {
        ((DeviceConnector)Connector).StartDataLogging();

        // Identifies the original document by number, register number, date and fiscal number,
        // which are passed through unchanged.
        ExecuteCommand("OpenFiscalUsnReturn", DeviceCommands.FiscalPrinterOpenFiscalUsnReturn,
            ("NonFiscalRow", "1"),
            ("CashboxPassword", OperatorId),
            ("IsPrintByAgentCashRow", "0"),
            ("AgentCashRowCount", "0"),
            (StringDecoder.GetString(442682252), StringDecoder.GetString(442651904)),
            (StringDecoder.GetString(442682275), "1"),
            ("NeedingReturnDocRegisterNumber", retailOutletNumber),
            ("NeedingReturnDocDateTime", docDateTime.ToString("yyyy-MM-ddTHH:mm:ss")),
            ("NeedingReturnFiscalNumber", fiscalNumber),
            ("NeedingReturnDocNumber", documentNumber));

        // Reset after the open so items of the previous receipt no longer count toward the
        // unlicensed limit.
        ItemCount = 0;
    }

    /// <summary>
    /// Adds position to current fiscal receipt.
    /// </summary>
    /// <param name="codeExternal">Item code to put in receipt. May be null.</param>
    /// <param name="code1C">Item 1C code to put in receipt. May be null.</param>
    /// <param name="qty">Quantity of item.</param>
    /// <param name="measurementUnit">Measurement unit of item.</param>
    /// <param name="price">Item unit price.</param>
    /// <param name="vatRate">VAT rate. Not used in current implementation.</param>
    /// <param name="discount">Discount percent.</param>
    /// <param name="taxGroup">VAT group.</param>
    /// <param name="section">Fiscal printer section for item in receipt. Not used in current implementation.</param>
    public override void AddItem(string codeExternal, string code1C, double qty, string measurementUnit, double price,
        double vatRate,
        double discount, FiscalPrinterTaxGroup taxGroup, long section = 0L)
    {
        // Without a license, items are limited before anything is sent: a sixth item is rejected
        // because ItemCount is already 5, and the price must stay below 10 and the raw quantity
        // below 3.
        if (License == null)
        {
            if (ItemCount >= 5)
            {
                throw new HardwareErrorException(new ErrorState(
                    "Напечатано более 5 наименований! Напольный термопринтер FPrint-11ПТК печатает не более 5 наименований в документе.",
                    HardwareErrorSeverity.Error), null);
            }

            if (price >= 10)
            {
                throw new HardwareErrorException(new ErrorState(
                    "Цена за единицу не может быть больше 10 руб.! Drivers each product 10 rub.",
                    HardwareErrorSeverity.Error), null);
            }

            if (qty >= 3)
            {
                throw new HardwareErrorException(new ErrorState(
                    "Количество не может быть больше 3! Program each product 3 units.",
                    HardwareErrorSeverity.Error), null);
            }
        }

        // Counted before the request is sent, so an item the printer rejects still counts toward
        // the unlicensed limit.
        ItemCount += 1;

        // Control characters are removed first, then the name is cut to 36 characters; code1C is
        // the only text sent, and codeExternal, measurementUnit, vatRate and section do not appear
        // in the request.
        code1C = Str.FilterControlCharacters(code1C);

        if (code1C.Length > 36)
        {
            code1C = code1C.Substring(0, 36);
        }

        // A negative quantity moves the sign to the price, so qty -2 at price 5 is sent as qty 2
        // at price -5 and the line total stays -10.
        if (qty < 0)
        {
            price = -price;
            qty = -qty;
        }

        NumberFormatInfo formatInfo = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = string.Empty };
        // Price is rounded to cents with midpoints away from zero (12.3456 gives 12.35) and
        // clamped to the range -999999.99..9999999.99.
        price = Math.Round(price, 2, MidpointRounding.AwayFromZero);
        price = Math.Min(price, 9999999.99);
        price = Math.Max(price, -999999.99);

        // Quantity keeps three decimals and is capped at 999999; after the sign move above it is
        // not negative.
        qty = Math.Round(qty, 3, MidpointRounding.AwayFromZero);
        qty = Math.Min(qty, 999999);

        // The discount percent is rounded to two decimals and clamped to ±99.99.
        discount = Math.Round(discount, 2, MidpointRounding.AwayFromZero);
        discount = Math.Min(discount, 99.99);
        discount = Math.Max(discount, -99.99);

        List<(string Name, string Value)> parameters = new List<(string Name, string Value)>
        {
            ("Name", code1C),
            ("Price", price.ToString("0.00", formatInfo)),
            ("TaxGroup", GetTaxGroupNumber(taxGroup).ToString())
        };

        // Quantity is left out when it equals 1 as judged by Number.IsEqualTo, and Discount is
        // left out when it is zero.
        if (!Number.IsEqualTo(qty, 1))
        {
            parameters.Add(("Quantity", qty.ToString("0.000", formatInfo)));
        }

        if (!Number.IsZero(discount))
        {
            parameters.Add(("Discount", discount.ToString("0.00", formatInfo)));
        }

        // The discount share is added to the line total: price 10, qty 2 and discount -10 give 20
        // + 20 × (-0.1) = 18, and RunningTotal is rounded to cents after each item.
        double itemTotal = price * qty;
        RunningTotal = Math.Round(RunningTotal + itemTotal + (itemTotal * (discount / 100)), 2, MidpointRounding.AwayFromZero);

        // RunningTotal and ItemCount have already changed when this request is sent, so a failed
        // request still leaves them updated.
        ExecuteCommand("AddItemToReceipt", DeviceCommands.FiscalPrinterRegisterSale, parameters.ToArray());
    }

    /// <summary>
    /// Prints subtotal for current receipt.
    /// </summary>
    /// <param name="print">If true the subtotal value will be printed, false otherwise.</param>
    /// <param name="display">If true the subtotal value will be printed on receipt text window, false otherwise.</param>
    /// <param name="discount">Discount percent (as positive number). If receipt have no discount use zero value.</param>
    public override void SubTotal(bool print, bool display, double discount)
    {
        // The discount is formatted without a fixed decimal count, so 5.5 is sent as "-5.5" and 5
        // as "-5".
        NumberFormatInfo formatInfo = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = string.Empty };

        List<(string Name, string Value)> parameters = new List<(string Name, string Value)>
        {
            ("CheckPrintPayment", print ? "1" : "0"),
            ("CheckDispPayment", display ? "1" : "0")
        };

        // Zero or negative discounts send no Discount parameter and leave RunningTotal unchanged.
        if (discount > 0)
        {
            parameters.Add(("Discount", "-" + discount.ToString(formatInfo)));
            // RunningTotal is reduced by the discount value itself: a total of 100 with discount 5
            // becomes 95.
            RunningTotal -= discount;
        }

        ExecuteCommand("TotalWithDiscount", DeviceCommands.FiscalPrinterTotalWithDiscount, parameters.ToArray());
    }

    /// <summary>
    /// Adds payment to current fiscal receipt.
    /// </summary>
    /// <param name="paymentSum">Payment sum.</param>
    /// <param name="paymentType">Payment type.</param>
    /// <param name="additionalSection">Additional fiscal printer section.</param>
    public override void Payment(double paymentSum, BasePaymentType paymentType, long additionalSection = 0L)
    {
        NumberFormatInfo formatInfo = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = string.Empty };

        // The sum is rounded to cents and capped at 9999999 before formatting with two decimals.
        paymentSum = Math.Round(paymentSum, 2, MidpointRounding.AwayFromZero);
        paymentSum = Math.Min(paymentSum, 9999999);

        // Reset before the request, so RunningTotal reads 0 even if the payment is rejected.
        RunningTotal = 0;

        // IsConfirmation is fixed at "0" and the payment type code comes from PaymentTypeToString.
        ExecuteCommand("Payment", DeviceCommands.FiscalPrinterPayment,
            ("PaymentType", PaymentTypeToString(paymentType)),
            ("IsConfirmation", "0"),
            ("PaymentSum", paymentSum.ToString("0.00", formatInfo)));
    }

    private static string PaymentTypeToString(BasePaymentType paymentType)
    {
        // Advance and Coupon share one code, Custom1 and Custom2 map to "1" and "2", and Cash plus
        // any type not listed fall to "0" through the default branch, which RegisterCash relies
        // on.
        switch (paymentType)
        {
            case BasePaymentType.Advance:
            case BasePaymentType.Coupon:
                return StringDecoder.GetString(442647443);
            case BasePaymentType.BankTransfer:
                return StringDecoder.GetString(442644572);
            case BasePaymentType.Card:
                return StringDecoder.GetString(442643044);
            case BasePaymentType.Custom1:
                return "1";
            case BasePaymentType.Custom2:
                return "2";
            case BasePaymentType.Custom3:
                return StringDecoder.GetString(442647013);
            case BasePaymentType.Custom4:
                return StringDecoder.GetString(442655500);
            case BasePaymentType.Custom5:
                return StringDecoder.GetString(442680910);
            case BasePaymentType.Custom6:
                return StringDecoder.GetString(442647037);
            case BasePaymentType.Custom7:
                return StringDecoder.GetString(442681467);
            case BasePaymentType.Custom8:
                return StringDecoder.GetString(442662820);

            default:
                return "0";
        }
    }

    /// <summary>
    /// Closes current fiscal receipt.
    /// </summary>
    public override void CloseFiscal(out string fiscalNumber)
    {
        // The status query comes first; ReceiptOpened other than "1", including a missing value,
        // skips the close and returns a null fiscal number.
        XElement queryStatusElement = ExecuteCommand("QuerySalesReceiptStatus", DeviceCommands.FiscalPrinterGetFiscalReceiptStatus);

        if (GetResponseValue(queryStatusElement, "ReceiptOpened") != "1")
        {
            fiscalNumber = null;
        }
        else
        {
            ExecuteCommand("CloseSalesReceipt", DeviceCommands.FiscalPrinterCloseFiscal);

            // The fiscal number is read from the status reply taken before closing, not from the
            // close reply.
            fiscalNumber = GetResponseValue(queryStatusElement, "RNKKT");
        }

        ((DeviceConnector)Connector).FinishDataLogging();
    }

    /// <summary>
    /// Prints text on current fiscal receipt.
    /// </summary>
    /// <param name="text">Text to print.</param>
    /// <param name="align">Align text in print window.</param>
    public override void PrintTextFiscal(string text, DriverBase.TextAlign align)
    {
        // The text is aligned to fiscalTextCharsPerLine and then printed through the non-fiscal
        // path, which turns empty text into a space and applies nonFiscalTextCharsPerLine.
        text = DriverBase.GetAlignedString(text, fiscalTextCharsPerLine, align);
        PrintTextNonFiscal(text);
    }

    /// <summary>
    /// Prints duplicate of current fiscal receipt.
    /// </summary>
    public override void PrintDuplicate()
    {
        // Takes no parameters and prints the duplicate of the last receipt.
        ExecuteCommand("PrintLastReceiptDuplicate", DeviceCommands.FiscalPrinterPrintDuplicate);
    }

    /// <summary>
    /// Cancel current fiscal operation.
    /// </summary>
    public override void CancelFiscalOperation(out bool canceled)
    {
        // The status query is sent under the cancel command code, so a failure here is reported as
        // a cancel failure; with no open receipt nothing else is sent.
        XElement queryStatusElement = ExecuteCommand("QuerySalesReceiptStatus", DeviceCommands.FiscalPrinterCancelFiscalOperation);

        if (GetResponseValue(queryStatusElement, "ReceiptOpened") != "1")
        {
            canceled = false;
            return;
        }

        NumberFormatInfo formatInfo = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = string.Empty };

        // Missing or unparsable sums read as 0, so only the groups the printer reports take part
        // below.
        double sum1 = QueryStatusElementParamToDouble(queryStatusElement, "Sum_1", formatInfo);
        double sum2 = QueryStatusElementParamToDouble(queryStatusElement, "Sum_2", formatInfo);
        double sum3 = QueryStatusElementParamToDouble(queryStatusElement, "Sum_3", formatInfo);
        double sum4 = QueryStatusElementParamToDouble(queryStatusElement, "Sum_4", formatInfo);
        double sum5 = QueryStatusElementParamToDouble(queryStatusElement, "Sum_5", formatInfo);
        double sum6 = QueryStatusElementParamToDouble(queryStatusElement, "Sum_6", formatInfo);
        double sum7 = QueryStatusElementParamToDouble(queryStatusElement, "Summa", formatInfo);
        double sum8 = QueryStatusElementParamToDouble(queryStatusElement, "Summa2", formatInfo);
        // A Confirmed value other than "1", including a missing one, is treated as a receipt that
        // still holds items.
        bool receiptWithItems = GetResponseValue(queryStatusElement, "Confirmed") != "1";
        double result = 0.0;

        // For a receipt with items, each nonzero sum is offset by a line of quantity 1 priced at
        // minus that sum in the matching group A–H, so the receipt nets to zero and the payment
        // below falls back to 1; these AddItem calls sit outside the try, so a rejection here
        // propagates.
        if (receiptWithItems)
        {
            if (Number.IsZero(sum1) == false)
            {
                AddItem(null, StringDecoder.GetString(442685122), 1, null, -sum1, 20, 0.0, FiscalPrinterTaxGroup.A, 0L);
            }

            if (Number.IsZero(sum2) == false)
            {
                AddItem(null, StringDecoder.GetString(442685122), 1, null, -sum2, 20, 0.0, FiscalPrinterTaxGroup.B, 0L);
            }

            if (Number.IsZero(sum3) == false)
            {
                AddItem(null, StringDecoder.GetString(442685122), 1, null, -sum3, 20, 0.0, FiscalPrinterTaxGroup.C, 0L);
            }

            if (Number.IsZero(sum4) == false)
            {
                AddItem(null, StringDecoder.GetString(442685122), 1, null, -sum4, 20, 0.0, FiscalPrinterTaxGroup.D, 0L);
            }

            if (Number.IsZero(sum5) == false)
            {
                AddItem(null, StringDecoder.GetString(442685122), 1, null, -sum5, 20, 0.0, FiscalPrinterTaxGroup.E, 0L);
            }

            if (Number.IsZero(sum6) == false)
            {
                AddItem(null, StringDecoder.GetString(442685122), 1, null, -sum6, 20, 0.0, FiscalPrinterTaxGroup.F, 0L);
            }

            if (Number.IsZero(sum7) == false)
            {
                AddItem(null, StringDecoder.GetString(442685122), 1, null, -sum7, 20, 0.0, FiscalPrinterTaxGroup.G, 0L);
            }

            if (Number.IsZero(sum8) == false)
            {
                AddItem(null, StringDecoder.GetString(442685122), 1, null, -sum8, 20, 0.0, FiscalPrinterTaxGroup.H, 0L);
            }

            canceled = true;
        }
        else
        {
            // A confirmed receipt is paid off at its full amount instead: Sum_1 "100,50" and Sum_2
            // "20" give 120.5, and canceled stays false.
            result = sum1 + sum2 + sum3 + sum4 + sum5 + sum6 + sum7 + sum8;
            canceled = false;
        }

        if (Number.IsZero(result))
        {
            // A zero result becomes 1, so the payment sent below is never 0.
            result = 1d;
        }

        try
        {
            // Payment resets RunningTotal and CloseFiscal re-queries the status before closing.
            Payment(result, BasePaymentType.Cash, 0L);
            CloseFiscal(out _);
        }
        catch (Exception)
        {
            try
            {
                // If paying or closing fails, the device cancel command is tried, and if that
                // fails too, a final CloseFiscal attempt is made, whose exceptions propagate.
                ExecuteCommand("CancelFiscalOperation", DeviceCommands.FiscalPrinterCancelFiscalOperation);
            }
            catch (Exception)
            {
                CloseFiscal(out _);
            }
        }
    }

    double QueryStatusElementParamToDouble(XElement queryStatusElement, string paramName, NumberFormatInfo formatInfo)
    {
        // A missing or empty value reads as 0.
        string strVal = GetResponseValue(queryStatusElement, paramName);

        if (string.IsNullOrEmpty(strVal))
        {
            return 0d;
        }

        // A decimal comma is turned into a point, so "100,50" parses as 100.5 with the
        // point-separated format; unparsable text also reads as 0.
        strVal = strVal.Replace(',', '.');

        if (double.TryParse(strVal, NumberStyles.Any, formatInfo, out double result))
        {
            return result;
        }

        return 0d;
    }

    /// <summary>
    /// Gets printer status.
    /// </summary>
    public override void GetStatus()
    {
        try
        {
            // Sent under FiscalPrinterPresent; if ExecuteCommand throws on a reply error, none of
            // the flags below are read.
            XElement queryStatusElement = ExecuteCommand("QueryStatus", DeviceCommands.FiscalPrinterPresent);

            // Each flag that is present with a value other than "0" adds its message on top of
            // whatever ParseResponseErrors recorded for this reply; Initialize reads the
            // fiscal-open and non-fiscal-open messages afterwards.
            if (IsParameterExistAndNotTrue(queryStatusElement, "CutterError"))
            {
                lastErrorState.SetError("Произошел сбой часов!"); // clock failed
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, "Error_16"))
            {
                lastErrorState.SetError("Бумага закончилась, нет возможности печатать!"); // paper run out, print impossible
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, "Error_12"))
            {
                lastErrorState.SetError("Неверный пароль!"); // wrong password
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442685275)))
            {
                lastErrorState.SetError(StringDecoder.GetString(442650835));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442685257)))
            {
                lastErrorState.SetError(StringDecoder.GetString(442650988));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442685286)))
            {
                lastErrorState.SetError(StringDecoder.GetString(442650911));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442685202)))
            {
                lastErrorState.SetError(StringDecoder.GetString(442650960));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442685229)))
            {
                lastErrorState.SetWarning(StringDecoder.GetString(442651118));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442685400)))
            {
                lastErrorState.SetWarning(StringDecoder.GetString(442662753));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, "Error_17"))
            {
                lastErrorState.SetWarning("Подходит конец бумажной ленты!"); // paper run out soon
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442685337)))
            {
                lastErrorState.SetWarning(StringDecoder.GetString(442632257));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442685366)))
            {
                lastErrorState.SetWarning(StringDecoder.GetString(442656151));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442685350)))
            {
                lastErrorState.SetWarning(StringDecoder.GetString(442632167));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, "Error_11"))
            {
                lastErrorState.SetWarning("Критическая ошибка ФП!"); // critical error
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442683514)))
            {
                lastErrorState.SetWarning(StringDecoder.GetString(442662707));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442683419)))
            {
                lastErrorState.SetWarning(StringDecoder.GetString(442654402));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442683443)))
            {
                lastErrorState.SetWarning(StringDecoder.GetString(442650988));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442683437)))
            {
                lastErrorState.SetWarning(StringDecoder.GetString(442650953));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442683609)))
            {
                lastErrorState.SetWarning(StringDecoder.GetString(442650953));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442683634)))
            {
                lastErrorState.SetWarning(StringDecoder.GetString(442650960));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442683624)))
            {
                lastErrorState.SetWarning(StringDecoder.GetString(442650960));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, "Error_-50"))
            {
                lastErrorState.SetInformation("Нефискальный чек открыт, операция невозможна!"); // non-fiscal receipt is opened
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, "ErrorI1_0"))
            {
                lastErrorState.SetInformation("Фискальный чек открыт, операция невозможна!"); // fiscal receipt open
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442683762)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442683679));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442683700)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442683857));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442683849)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442683797));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442683788)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442662681));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442683821)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442683976));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442684002)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442683918));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442683948)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442661349));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442684123)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442662697));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442684147)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442650831));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442684142)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442656304));
            }

            // Unlike the checks around it, this line always adds one of two messages, depending on
            // whether the flag is set.
            lastErrorState.SetInformation(IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442684057)) ? StringDecoder.GetString(442684079) : StringDecoder.GetString(442684085));

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442684236)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442656451));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442684280)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442654880));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442684266)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442684170));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442684197)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442684360));
            }

            // Like the line above, one of two messages is always added depending on the flag.
            lastErrorState.SetInformation(IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442684385)) ? StringDecoder.GetString(442684339) : StringDecoder.GetString(442684317));

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442686544)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442686583));
            }

            if (IsParameterExistAndNotTrue(queryStatusElement, StringDecoder.GetString(442686562)))
            {
                lastErrorState.SetInformation(StringDecoder.GetString(442686518));
            }
        }
        catch (HardwareErrorException ex) // Swallow specific error, ignoring it
        {
            // A device error whose state contains this one StringDecoder message is ignored and
            // the method returns normally; other device errors are rethrown.
            if (ex.Error.Check(new[] { StringDecoder.GetString(442653440) }))
            {
                return;
            }

            throw;
        }
    }

    static bool IsParameterExistAndNotTrue(XElement queryStatusElement, string paramName)
    {
        // A null reply counts as no flags set.
        if (queryStatusElement == null)
        {
            return false;
        }

        // The first Parameter with the given Name decides: Value "0" gives false, while "1", any
        // other text or a missing Value attribute gives true; an absent parameter gives false.
        foreach (XElement param in queryStatusElement.Elements("Parameter"))
        {
            if (param.Attribute("Name")?.Value == paramName)
            {
                return param.Attribute("Value")?.Value != "0";
            }
        }

        return false;
    }

    /// <summary>
    /// Feeds the paper in cutter.
    /// </summary>
    /// <param name="linesNumberToFeed">Not used in current implementation.</param>
    public override void PaperFeed(int linesNumberToFeed)
    {
        // Sends FeedPaper with no line count, so linesNumberToFeed has no effect.
        ExecuteCommand("FeedPaper", DeviceCommands.FiscalPrinterPaperFeed);
    }

    /// <summary>
    /// Cuts receipt paper.
    /// </summary>
    public override void PaperCut()
    {
        // Sends CutPaper without parameters.
        ExecuteCommand("CutPaper", DeviceCommands.FiscalPrinterCutPaper);
    }

    /// <summary>
    /// Prints a barcode using printer methods.
    /// </summary>
    /// <param name="type">Barcode type.</param>
    /// <param name="data">Barcode data to encode.</param>
    /// <param name="drawHumanReadable">Not used in current implementation.</param>
    public override void PrintBarcode(BarcodeType type, string data, bool drawHumanReadable)
    {
        string barcodeTypeNumberStr;
        // EAN8 maps to "0", Code128 to "2" and EAN13 to a StringDecoder value; other barcode types
        // throw before any request is sent.
        switch (type)
        {
            case BarcodeType.EAN13:
                barcodeTypeNumberStr = StringDecoder.GetString(442647443);
                break;
            case BarcodeType.EAN8:
                barcodeTypeNumberStr = "0";
                break;
            case BarcodeType.Code128:
                barcodeTypeNumberStr = "2";
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }

        // The length is sent as the character count of data next to the data itself.
        ExecuteCommand("PrintBarcode", DeviceCommands.FiscalPrinterPrintBarcode,
            ("BarcodeTypeIndex", barcodeTypeNumberStr),
            ("BarcodeLength", data.Length.ToString()),
            ("Barcode", data));
    }

    /// <summary>
    /// Query data about fiscal receipt.
    /// </summary>
    /// <param name="showRosTaxVal">If true the Ros tax data is asked.</param>
    /// <param name="isFiscalReceiptOpen">True - fiscal receipt is open.</param>
    /// <param name="lastRecordNumber">Last record number in the fiscal memory.</param>
    /// <param name="currentTotal">Current Total.</param>
    /// <param name="rosTaxVal">Ros tax data.</param>
    public override void GetFiscalReceiptStatus(bool showRosTaxVal, out bool isFiscalReceiptOpen,
        out int lastRecordNumber, out double currentTotal, out double rosTaxVal)
    {
        // The same status request as CloseFiscal; isFiscalReceiptOpen is true only for
        // ReceiptOpened "1".
        XElement queryStatusElement = ExecuteCommand("QuerySalesReceiptStatus", DeviceCommands.FiscalPrinterGetFiscalReceiptStatus);

        string receiptOpenedStr = GetResponseValue(queryStatusElement, "ReceiptOpened");
        isFiscalReceiptOpen = receiptOpenedStr == "1";

        NumberFormatInfo formatInfo = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = string.Empty };

        string lastRecordNumberStr = GetResponseValue(queryStatusElement, "LastRecordNumber");

        lastRecordNumber = 0;
        if (lastRecordNumberStr != null)
        {
            // int.TryParse sets lastRecordNumber to 0 when the text does not parse, so a bad value
            // reads as 0.
            int.TryParse(lastRecordNumberStr, out lastRecordNumber);
        }

        currentTotal = 0.0;
        // This loop reads Sum_1 through Sum_6, then Summa and Summa2 are added. Missing or unparsable sums add 0.
        for (int i = 1; i < 7; i++)
        {
            currentTotal += QueryStatusElementParamToDouble(queryStatusElement, string.Format("Sum_{0}", i), formatInfo);
        }
        currentTotal += QueryStatusElementParamToDouble(queryStatusElement, "Summa", formatInfo) +
            QueryStatusElementParamToDouble(queryStatusElement, "Summa2", formatInfo);

        rosTaxVal = 0.0;
        // ROSTaxVal is read only when asked for; a missing or unparsable value leaves 0.
        if (showRosTaxVal)
        {
            string rosTaxValStr = GetResponseValue(queryStatusElement, "ROSTaxVal");

            if (rosTaxValStr != null)
            {
                rosTaxValStr = rosTaxValStr.Replace(',', '.');

                double.TryParse(rosTaxValStr, NumberStyles.Any, formatInfo, out rosTaxVal);
            }
        }
    }

    /// <summary>
    /// Gets used VAT rates.
    /// </summary>
    public override void GetVATRatesInfo(out Dictionary<FiscalPrinterTaxGroup, double> vatRates)
    {
        // Group A is read from TaxRate_0, B from TaxRate_1 and so on to H from TaxRate_7; a group
        // whose value is missing or rejected by ParseVATRate is left out of the dictionary.
        XElement queryTaxRateElement = ExecuteCommand("QueryTaxRate", DeviceCommands.FiscalPrinterGetVATRates);

        NumberFormatInfo formatInfo = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = string.Empty };

        vatRates = new Dictionary<FiscalPrinterTaxGroup, double>();

        FiscalPrinterTaxGroup[] taxGroups = new[]
        {
            FiscalPrinterTaxGroup.A,
            FiscalPrinterTaxGroup.B,
            FiscalPrinterTaxGroup.C,
            FiscalPrinterTaxGroup.D,
            FiscalPrinterTaxGroup.E,
            FiscalPrinterTaxGroup.F,
            FiscalPrinterTaxGroup.G,
            FiscalPrinterTaxGroup.H
        };

        for (int i = 0; i < taxGroups.Length; i++)
        {
            double? rate = ParseVATRate(GetResponseValue(queryTaxRateElement, string.Format("TaxRate_{0}", i)), formatInfo);

            if (rate.HasValue)
            {
                vatRates.Add(taxGroups[i], rate.Value);
            }
        }
    }

    static double? ParseVATRate(string val, IFormatProvider formatInfo)
    {
        // Null or empty text means no rate for the group.
        if (string.IsNullOrEmpty(val))
        {
            return null;
        }

        // "07,50%" becomes "07.50" and parses as 7.5; text longer than five characters is cut, so
        // "100.00%" becomes "100.0" and parses as 100.
        val = val.Replace(',', '.').TrimEnd('%');

        if (val.Length > 5)
        {
            val = val.Substring(0, 5);
        }

        if (!double.TryParse(val, NumberStyles.Any, formatInfo, out double rate))
        {
            return null;
        }

        // Written as a negated comparison so that NaN is rejected along with negative rates.
        if (!(rate >= 0.0))
        {
            return null;
        }

        return rate;
    }

    /// <summary>
    /// Gets organization tax number.
    /// </summary>
    public override void GetTaxNumber(out string taxNumber)
    {
        XElement queryInnElement = ExecuteCommand("QueryINN", DeviceCommands.FiscalPrinterGetTaxNumber);

        // A missing INN value is returned as an empty string rather than null.
        taxNumber = GetResponseValue(queryInnElement, "INN") ?? string.Empty;
    }

    /// <summary>
    /// Gets last document's number.
    /// </summary>
    /// <param name="number">Output parameter with last document's number.</param>
    public override void GetLastDocumentNumber(out string number)
    {
        XElement queryInnElement = ExecuteCommand("QueryLastDocumentNumber", DeviceCommands.FiscalPrinterGetLastDocumentNumber);
        // A missing DocumentNumber is returned as an empty string rather than null.
        number = GetResponseValue(queryInnElement, "DocumentNumber") ?? string.Empty;
    }

    /// <summary>
    /// Gets device's date/time.
    /// </summary>
    public override void GetDateTime(out DateTime dateTime)
    {
        XElement queryDateTimeElement = ExecuteCommand("QueryDateTime", DeviceCommands.FiscalPrinterGetDateTime);

        // Falls back to the first Parameter without a Name attribute when no DateTime parameter
        // exists.
        string dateTimeStr = GetResponseValue(queryDateTimeElement, "DateTime") ??
            GetResponseValue(queryDateTimeElement, null) ?? string.Empty;

        // Tries the ISO-like pattern first, then "dd.MM.yyyy HH:mm:ss"; when both fail,
        // TryParseExact leaves dateTime at DateTime.MinValue and no exception is raised.
        if (!DateTime.TryParseExact(dateTimeStr, "yyyy-MM-ddTHH:mm:ss", null,
            System.Globalization.DateTimeStyles.None, out dateTime))
        {
            DateTime.TryParseExact(dateTimeStr, "dd.MM.yyyy HH:mm:ss", null,
                System.Globalization.DateTimeStyles.None, out dateTime);
        }
    }

    /// <summary>
    /// Gets serial numbers.
    /// </summary>
    public override void GetSerialNumbers(out string fiscalSerialNUmber, out string ecrSerialNUmber)
    {
        XElement querySerialNumElement = ExecuteCommand("QuerySerialNum", DeviceCommands.FiscalPrinterGetSerialNumbers);

        // Missing serial values are returned as empty strings.
        fiscalSerialNUmber = GetResponseValue(querySerialNumElement, "FFNumber") ?? string.Empty;
        ecrSerialNUmber = GetResponseValue(querySerialNumElement, "SerialNumber") ?? string.Empty;
    }

    /// <summary>
    /// Prints daily X report.
    /// </summary>
    /// <param name="taxReset">Not used in current implementation.</param>
    /// <param name="ecrNumber">Output ECR number.</param>
    /// <param name="reportSums">Output report data.</param>
    public override void DailyXReport(bool taxReset, out string ecrNumber, out Dictionary<FiscalPrinterTaxGroup, double> reportSums)
    {
        // The reply is not read: ecrNumber comes back empty and reportSums comes back with no
        // entries.
        ExecuteCommand("DisplayReport", DeviceCommands.FiscalPrinterDailyXReport,
            ("ReportType", StringDecoder.GetString(442649291)));
        ecrNumber = string.Empty;
        reportSums = new Dictionary<FiscalPrinterTaxGroup, double>();
    }

    /// <summary>
    /// Prints  daily Z report.
    /// </summary>
    /// <param name="taxReset">Not used in current implementation.</param>
    /// <param name="ecrNumber">Output ECR number.</param>
    /// <param name="reportSums">Output report data.</param>
    public override void DailyZReport(bool taxReset, out string ecrNumber, out Dictionary<FiscalPrinterTaxGroup, double> reportSums)
    {
        // Same command name as the X report but a different StringDecoder report type; the outputs
        // are again empty.
        ExecuteCommand("DisplayReport", DeviceCommands.FiscalPrinterDailyZReport,
            ("ReportType", StringDecoder.GetString(442644656)));
        ecrNumber = string.Empty;
        reportSums = new Dictionary<FiscalPrinterTaxGroup, double>();
    }

    /// <summary>
    /// Prints Electronic Journal Daily and Z reports.
    /// </summary>
    /// <param name="showRosTaxVal">Not used in current implementation.</param>
    /// <param name="ecrNumber">Output ECR number of printer.</param>
    /// <param name="reportSums">Output report data.</param>
    public override void DailyEJReport(bool showRosTaxVal, out string ecrNumber, out Dictionary<FiscalPrinterTaxGroup, double> reportSums)
    {
        // Uses the same StringDecoder report type as the Z report under a different command name;
        // outputs are empty.
        ExecuteCommand("DailyPrintingElectronicJournal", DeviceCommands.FiscalPrinterDailyEJReport,
            ("ReportType", StringDecoder.GetString(442644656)));
        ecrNumber = string.Empty;
        reportSums = new Dictionary<FiscalPrinterTaxGroup, double>();
    }

    /// <summary>
    /// Prints service information about payments (from/to) taxpayer for a specified period of time 
    /// between two fiscal memory records given by their numbers.
    /// </summary>
    /// <param name="fromRecordNumber">From record number.</param>
    /// <param name="toRecordNumber">To record number.</param>
    public override void DetailFMReportByNumbers(int fromRecordNumber, int toRecordNumber)
    {
        // Both numbers are clamped to 0..9999 and then ordered, so from 120 and to 15 send
        // StartDocumentNumber 15 and EndDocumentNumber 120.
        fromRecordNumber = Math.Min(fromRecordNumber, 9999);
        fromRecordNumber = Math.Max(fromRecordNumber, 0);

        toRecordNumber = Math.Min(toRecordNumber, 9999);
        toRecordNumber = Math.Max(toRecordNumber, 0);

        int fromBound = Math.Min(toRecordNumber, fromRecordNumber);
        int toBound = Math.Max(toRecordNumber, fromRecordNumber);

        ExecuteCommand("PrintLongFiscalReportByNumber", DeviceCommands.FiscalPrinterDetailFMReportByNumbers,
                ("StartDocumentNumber", fromBound.ToString(CultureInfo.InvariantCulture)),
                ("EndDocumentNumber", toBound.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// Prints service information about payments (from/to) taxpayer for a specified period of time 
    /// between two fiscal memory records given by their numbers.
    /// </summary>
    /// <param name="fromRecordNumber">From record number.</param>
    /// <param name="toRecordNumber">To record number.</param>
    public override void ShortFMReportByNumbers(int fromRecordNumber, int toRecordNumber)
    {
        // Same clamping and ordering as the detailed report: -3 and 20000 send 0 and 9999.
        fromRecordNumber = Math.Min(fromRecordNumber, 9999);
        fromRecordNumber = Math.Max(fromRecordNumber, 0);

        toRecordNumber = Math.Min(toRecordNumber, 9999);
        toRecordNumber = Math.Max(toRecordNumber, 0);

        int fromBound = Math.Min(toRecordNumber, fromRecordNumber);
        int toBound = Math.Max(toRecordNumber, fromRecordNumber);

        ExecuteCommand("PrintShortFiscalReportByNumber", DeviceCommands.FiscalPrinterShortFMReportByNumbers,
            ("StartDocumentNumber", fromBound.ToString(CultureInfo.InvariantCulture)),
            ("EndDocumentNumber", toBound.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// Prints service information about payments (from/to) taxpayer for a specified period of time 
    /// between two fiscal memory records given by dates when records were made.
    /// </summary>
    /// <param name="fromDay">From record day.</param>
    /// <param name="toDay">To record day.</param>
    public override void DetailFMReportByDates(DateTime fromDay, DateTime toDay)
    {
        // Both dates go out as full timestamps in the order given; unlike the number reports, they
        // are not swapped when reversed.
        ExecuteCommand("PrintLongFiscalReportByDate", DeviceCommands.FiscalPrinterDetailFMReportByDates,
            ("FromDate", fromDay.ToString("yyyy-MM-ddTHH:mm:ss")),
            ("ToDate", toDay.ToString("yyyy-MM-ddTHH:mm:ss")));
    }

    /// <summary>
    /// Prints service information about payments (from/to) taxpayer for a specified period of time 
    /// between two fiscal memory records given by dates when records were made.
    /// </summary>
    /// <param name="fromDay">From record day.</param>
    /// <param name="toDay">To record day.</param>
    public override void ShortFMReportByDates(DateTime fromDay, DateTime toDay)
    {
        // Same date handling as the detailed report, under the short-report command name.
        ExecuteCommand("PrintShortFiscalReportByDate", DeviceCommands.FiscalPrinterShortFMReportByDates,
            ("FromDate", fromDay.ToString("yyyy-MM-ddTHH:mm:ss")),
            ("ToDate", toDay.ToString("yyyy-MM-ddTHH:mm:ss")));
    }

    /// <summary>
    /// Prints a report of cashiers.
    /// </summary>
    public override void OperatorsReport()
    {
        // The password is fixed at "0" and the report type reuses the StringDecoder value of the X
        // report.
        ExecuteCommand("PrintOperatorsReport", DeviceCommands.FiscalPrinterOperatorsReport,
                ("ReportType", StringDecoder.GetString(442649291)),
                ("Password", "0"));
    }

    #region Implementation of ICashDrawerController interface

    /// <summary>
    /// Opens cashdrawer connected to printer via printer's RJ port
    /// </summary>
    public void OpenCashDrawer()
    {
        // Sends OpenDrawer without parameters.
        ExecuteCommand("OpenDrawer", DeviceCommands.CashDrawerOpen);
    }

    #endregion

    /// <summary>
    /// Sends the cashier name to the printer.
    /// </summary>
    /// <param name="cashierName">Cashier name.</param>
    protected void SetCashierName(string cashierName)
    {
        // The name is sent under CashboxPassword, so the logging copy shows it as "***".
        ExecuteCommand("Confirmation", default(DeviceCommands),
            ("CashboxPassword", cashierName));
    }

    /// <summary>
    /// Register cash.
    /// </summary>
    /// <param name="cashSum">Cash sum.</param>
    public override void RegisterCash(double cashSum)
    {
        NumberFormatInfo formatInfo = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = string.Empty };

        // Rounded to cents and capped at 9999999 like Payment, but RunningTotal is left alone.
        cashSum = Math.Round(cashSum, 2, MidpointRounding.AwayFromZero);
        cashSum = Math.Min(cashSum, 9999999);

        // The command name is empty, so the request goes out as <Element Type="">; the payment
        // type is the Cash mapping, "0".
        ExecuteCommand("", DeviceCommands.FiscalRegisterCash,
            ("NonFiscalRow", "1"),
            ("CashboxPassword", OperatorId),
            ("PaymentType", PaymentTypeToString(BasePaymentType.Cash)),
            ("PaymentSum", cashSum.ToString("0.00", formatInfo)));
    }

    /// <summary>
    /// Daily close.
    /// </summary>
    public virtual void DailyClose()
    {
        // Sends CloseTheDay without parameters.
        ExecuteCommand("CloseTheDay", DeviceCommands.FiscalPrinterDailyClose);
    }

    /// <summary>
    /// Resets the device.
    /// </summary>
    public virtual void ResetDevice()
    {
        // Sends ContinueAfterMidnightClosing without parameters.
        ExecuteCommand("ContinueAfterMidnightClosing", DeviceCommands.FiscalPrinterResetDevice);
    }

    /// <summary>
    /// Prints a header line.
    /// </summary>
    /// <param name="line">Line to print.</param>
    public virtual void PrintHeaderLine(string line)
    {
        // The line goes through Str.Trim with 20, the same limit GetMaxTextLength reports, and a
        // result of length 0 is sent as one space; the request uses the Withdrawal command name.
        line = Str.Trim(line, 20, false);
        if (line.Length == 0)
        {
            line = " ";
        }

        ExecuteCommand("Withdrawal", DeviceCommands.FiscalPrinterPrintHeaderLine,
            ("NonFiscalString", line));
    }

    /// <summary>
    /// Prints a footer line.
    /// </summary>
    /// <param name="line">Line to print.</param>
    public virtual void PrintFooterLine(string line)
    {
        // Same trimming and empty-line handling as PrintHeaderLine, sent under the Encashment
        // command name.
        line = Str.Trim(line, 20, false);
        if (line.Length == 0)
        {
            line = " ";
        }

        ExecuteCommand("Encashment", DeviceCommands.FiscalPrinterPrintFooterLine,
            ("NonFiscalString", line));
    }

    /// <summary>
    /// Prints a customer line. Not supported.
    /// </summary>
    /// <param name="line">Line to print.</param>
    public virtual void PrintCustomerLine(string line)
    {
        // Customer lines are not offered by this driver.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Payout. Not supported.
    /// </summary>
    /// <param name="line">Line to print.</param>
    public virtual void Payout(string line)
    {
        // Payouts are not offered by this driver.
        throw new NotSupportedException();
    }

    protected static int GetTaxGroupNumber(FiscalPrinterTaxGroup fiscalPrinterTaxGroup)
    {
        // Groups A through H map to 1 through 8; any other value falls back to 2, the same number
        // as group B.
        switch (fiscalPrinterTaxGroup)
        {
            case FiscalPrinterTaxGroup.A:
                return 1;
            case FiscalPrinterTaxGroup.B:
                return 2;
            case FiscalPrinterTaxGroup.C:
                return 3;
            case FiscalPrinterTaxGroup.D:
                return 4;
            case FiscalPrinterTaxGroup.E:
                return 5;
            case FiscalPrinterTaxGroup.F:
                return 6;
            case FiscalPrinterTaxGroup.G:
                return 7;
            case FiscalPrinterTaxGroup.H:
                return 8;
            default:
                return 2;
        }
    }

    #region Implementation of ILicenseConsumer

    public string Name => StringDecoder.GetString(442687401);
    public string Description => Warehouse.Business.Translator.GetString(StringDecoder.GetString(442685517), null);
    /// <summary>
    /// Virtual so a derived driver can report a different license type.
    /// </summary>
    public virtual string LicenseType => Warehouse.Business.Translator.GetString(StringDecoder.GetString(442649155), StringDecoder.GetString(442649209));

    public LicenseConsumerStatus Status
    {
        get
        {
            // Valid whenever Reinit found an active license; while it is null, AddItem applies its
            // unlicensed limits.
            return License == null ? LicenseConsumerStatus.Invalid : LicenseConsumerStatus.Valid;
        }
    }

    public virtual void Reinit()
    {
        // Re-queries the active license, replacing the previous one; a null result switches
        // AddItem back to its unlicensed limits.
        this.License = new LicenseManager ().FindActiveLicense (true);
    }

    #endregion

    #region Implementation of IDisposable

    /// <summary>
    /// Unregisters the driver as a license consumer and releases its resources.
    /// </summary>
    public override void Dispose()
    {
        // Undoes the registration made at the end of Initialize before the base class releases its
        // resources.
        BusinessDomain.UnregisterLicenseConsumer(this);

        base.Dispose();
    }

    #endregion
}
