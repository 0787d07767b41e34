/*
 * Supplies fiscal printer drivers that build text commands and send them through a connector
 * inherited from generic base classes. SerialFiscalDriver2 is listed as a Mono.Addins extension
 * and sets up its serial connection in Connect. The other three classes narrow or widen the base
 * set of supported commands and override individual receipt operations. Each SupportedCommands
 * property builds its set on first read and then returns that cached instance. In
 * UsnFiscalPrinter2 a receipt is opened with a USN open method, which resets ItemCount and starts
 * connector data logging, before AddItem calls; CloseFiscal finishes that logging.
 */
#pragma warning disable 1591 // IntelliSense: Missing XML comment on exported type or member
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using Mono.Addins;
using Warehouse.Hardware;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;

/// <summary>
/// The Extension attribute lists this class under the drivers extension path, where Mono.Addins can
/// find it and create it through the public parameterless constructor.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialFiscalDriver2 : ClPrinterDriver<SerialDeviceConnector>, IAddinDriver
{
	public SerialFiscalDriver2() : base()
	{
	}
	/// <summary>
    /// GetAttributes
    /// </summary>
    /// <returns>Атрибуты драйвера</returns>
    public override SerializableDictionary<string, object> GetAttributes()
	{
		// Builds a new dictionary on each call with seven entries: five flags set to true, one
		// string value and the number 9600.
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
		attributes.Add(StringDecoder.GetString(442650061), true);
		attributes.Add(StringDecoder.GetString(442648955), true);
		attributes.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
		attributes.Add(StringDecoder.GetString(442650084), true);
		attributes.Add(StringDecoder.GetString(442650001), 9600);
		attributes.Add(StringDecoder.GetString(442648881), true);
		attributes.Add(StringDecoder.GetString(442649046), true);
		return attributes;
	}
	/// <summary>
    /// GetSupportedDevices
    /// </summary>
    /// <returns>Поддерживаемые оборудование</returns>
    public override DeviceInfo[] GetSupportedDevices()
	{
		// Returns a one-element array, so this driver reports a single device model.
		return new DeviceInfo[1]{new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442652478))};
	}
	/// <summary>
    /// Connect
    /// </summary>
    /// <param name="parameters">Параметры соединения</param>
    public override void Connect(ConnectParametersCollection parameters)
	{
		// Port, baud rate, password and encoding are set only while disconnected, so calling
		// Connect on an open connection leaves them unchanged; base.Connect runs in both cases.
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			// 9600 is the same number that GetAttributes reports for this driver.
			Connector.SetBaudRate(parameters, 9600);
			SetPassword(parameters);
			this.SetEncoding(1251);
		}
		base.Connect(parameters);
	}
	/// <summary>
    /// Payment
    /// </summary>
    /// <param name="amount">Сумма</param>
    /// <param name="paymentType">Тип расчета</param>
    /// <param name="longValue">Длинный параметр</param>
    public override void Payment(double amount, BasePaymentType paymentType, long longValue = 0L)
	{
		StringBuilder text = new StringBuilder();
		text.Append(PaymentTypeToString(paymentType));
		// The decimal separator comes from priceDecimalSeparator and the group separator is empty,
		// so no thousands grouping is inserted into the amount.
		NumberFormatInfo format = new NumberFormatInfo() { NumberDecimalSeparator = this.priceDecimalSeparator, NumberGroupSeparator = String.Empty };
		text.Append(amount.ToString(StringDecoder.GetString(442651935), (IFormatProvider)format));
		SendMessage(53, DeviceCommands.Payment, GetTextBytes(text.ToString(), null));
		// balance is lowered only after SendMessage returns, so if sending throws, the tracked
		// balance stays as it was.
		balance -= amount;
	}
}
internal class SerialFiscalPrinter : FiscalPrinterDriver6<SerialDeviceConnector>
{
	/// <summary>
	/// Команды, поддерживаемые оборудованием
	/// </summary>
	private HashSet<DeviceCommands> supportedCommands;
	/// <summary>
	/// Команды, поддерживаемые оборудованием
	/// </summary>
	public override HashSet<DeviceCommands> SupportedCommands
		{
			get
			{
				// On the first read this copies base.SupportedCommands and adds the listed
				// commands. Later reads return that same set, so changes to the base set after the
				// first read are not picked up. Listing a command already in the base set is
				// harmless because HashSet ignores duplicates.
				HashSet<DeviceCommands> result = supportedCommands;
				if (result == null)
				{
					SerialFiscalPrinter owner = this;
					HashSet<DeviceCommands> created = new HashSet<DeviceCommands>(base.SupportedCommands) { DeviceCommands.OpenNonfiscal, DeviceCommands.CloseNonfiscal, DeviceCommands.PrintNonfiscalText, DeviceCommands.CloseReceipt, DeviceCommands.OpenFiscal, DeviceCommands.AddItem, DeviceCommands.Subtotal, DeviceCommands.Payment, DeviceCommands.CloseFiscal, DeviceCommands.CancelFiscal, DeviceCommands.VoidItem, DeviceCommands.PrintFiscalText, DeviceCommands.PrintBarcode, DeviceCommands.PrintQRCode, DeviceCommands.PeriodicReport, DeviceCommands.PeriodicReportShort, DeviceCommands.PaperFeed, DeviceCommands.OpenCashDrawer, DeviceCommands.XReport, DeviceCommands.ZReport, DeviceCommands.PrintDuplicate, DeviceCommands.SetDateTime, DeviceCommands.GetDateTime, DeviceCommands.GetStatus, DeviceCommands.GetSerialNumber, DeviceCommands.GetFiscalNumber, DeviceCommands.GetReceiptNumber, DeviceCommands.GetLastDocumentNumber, DeviceCommands.GetShiftNumber, DeviceCommands.GetDailyTotal, DeviceCommands.GetCashAmount, DeviceCommands.GetTaxRates, DeviceCommands.RegisterCash };
					HashSet<DeviceCommands> assigned = created;
					owner.supportedCommands = created;
					result = assigned;
				}
				return result;
			}
		}
	/// <summary>
    /// Открыть нефискальный чек
    /// </summary>
    /// <param name="printHeader">Печатать заголовок чека</param>
    public override void OpenNonFiscal(bool printHeader)
	{
		// The current timeout is saved so the finally block can restore it even if
		// base.OpenNonFiscal throws; the 300 ms pause afterwards runs on both success and failure.
		int oldTimeout = Connector.ReadTimeout;
		try
		{
			Connector.ReadTimeout = 2000;
			base.OpenNonFiscal(printHeader);
		}
		finally
		{
			Connector.ReadTimeout = oldTimeout;
			Thread.Sleep(300);
		}
	}
	/// <summary>
    /// OpenFiscal
    /// </summary>
    public override void OpenFiscal()
	{
		// Same pattern as OpenNonFiscal: the 2000 read timeout applies only during the base call,
		// followed by the restore and a 300 ms pause.
		int oldTimeout = Connector.ReadTimeout;
		try
		{
			Connector.ReadTimeout = 2000;
			base.OpenFiscal();
		}
		finally
		{
			Connector.ReadTimeout = oldTimeout;
			Thread.Sleep(300);
		}
	}
	/// <summary>
	/// Загрузить идентификатор оператора
	/// </summary>
	/// <param name="parameters">Параметры</param>
	protected override void LoadOperatorId(ConnectParametersCollection parameters)
	{
		base.LoadOperatorId(parameters);
		// PadRight only lengthens a string, so an ID of "7" becomes "7" plus three spaces, while
		// an ID longer than four characters is kept whole.
		OperatorId = OperatorId.PadRight(4);
	}
	/// <summary>
    /// Закрыть фискального чека
    /// </summary>
    /// <param name="cashReceiptDocument">Номер чека</param>
    public override void CloseFiscal(out string cashReceiptDocument)
	{
		// Sends the close command with an empty payload and never reads a receipt number back, so
		// callers always get null.
		SendCommand(CommandCode.CloseFiscalReceipt, DeviceCommands.CloseFiscal, Array.Empty<byte>());
		cashReceiptDocument = null;
	}
}
internal class LocalizedFiscalPrinter<T0> : FiscalPrinterBase5<T0> where T0 : DeviceConnector, new ()
{
	/// <summary>
	/// Команды, поддерживаемые оборудованием
	/// </summary>
	private HashSet<DeviceCommands> supportedCommands;
	/// <summary>
	/// Команды, поддерживаемые оборудованием
	/// </summary>
	public override HashSet<DeviceCommands> SupportedCommands
		{
			get
			{
				// Copies the base set and removes OpenFiscal, which matches OpenFiscal below
				// throwing NotSupportedException. The set is built once, then cached.
				if (supportedCommands == null)
				{
					supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
					supportedCommands.Remove(DeviceCommands.OpenFiscal);
				}
				return supportedCommands;
			}
		}
	/// <summary>
	/// OpenFiscal
	/// </summary>
	public override void OpenFiscal()
	{
		throw new NotSupportedException();
	}
	/// <summary>
	/// Инициализация
	/// </summary>
	public override void Initialize()
	{
		// The localization check runs before base.Initialize. If the localization code is outside
		// the two accepted values, a critical HardwareErrorException is thrown and the device is
		// never initialized.
		if (!BusinessDomain.WorkflowManager.LocalizationCode.IsIn(StringDecoder.GetString(442652605), StringDecoder.GetString(442652582)))
		{
			throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442650711), HardwareErrorSeverity.Critical), null);
		}
		base.Initialize();
	}
}
internal class UsnFiscalPrinter2<T0> : FiscalPrinterDriver6<T0> where T0 : DeviceConnector, new ()
{
	/// <summary>
	/// Команды, поддерживаемые оборудованием
	/// </summary>
	private HashSet<DeviceCommands> supportedCommands;
	/// <summary>
	/// Команды, поддерживаемые оборудованием
	/// </summary>
	public override HashSet<DeviceCommands> SupportedCommands
		{
			get
			{
				HashSet<DeviceCommands> result = supportedCommands;
				if (result == null)
				{
					UsnFiscalPrinter2<T0> owner = this;
					HashSet<DeviceCommands> created = new HashSet<DeviceCommands>(base.SupportedCommands) { DeviceCommands.OpenNonfiscal, DeviceCommands.CloseNonfiscal, DeviceCommands.PrintNonfiscalText, DeviceCommands.CloseReceipt, DeviceCommands.OpenUSNSale, DeviceCommands.OpenUSNAnnul, DeviceCommands.OpenUSNReturn, DeviceCommands.AddItem, DeviceCommands.Subtotal, DeviceCommands.Payment, DeviceCommands.CloseFiscal, DeviceCommands.CancelFiscal, DeviceCommands.VoidItem, DeviceCommands.PrintFiscalText, DeviceCommands.UsnCorrection, DeviceCommands.PrintBarcode, DeviceCommands.PeriodicReport, DeviceCommands.PeriodicReportShort, DeviceCommands.PaperFeed, DeviceCommands.OpenCashDrawer, DeviceCommands.XReport, DeviceCommands.ZReport, DeviceCommands.PrintDuplicate, DeviceCommands.SetDateTime, DeviceCommands.GetDateTime, DeviceCommands.GetStatus, DeviceCommands.GetSerialNumber, DeviceCommands.GetFiscalNumber, DeviceCommands.GetReceiptNumber, DeviceCommands.GetLastDocumentNumber, DeviceCommands.GetShiftNumber, DeviceCommands.GetDailyTotal, DeviceCommands.GetCashAmount, DeviceCommands.GetTaxRates, DeviceCommands.RegisterCash, DeviceCommands.GetUsnStatus };
					HashSet<DeviceCommands> assigned = created;
					owner.supportedCommands = created;
					result = assigned;
				}
				return result;
			}
		}
	/// <summary>
	/// Инициализация
	/// </summary>
	public override void Initialize()
	{
		// Localization is checked first. Because CheckLocalization is virtual, a derived class can
		// change which localizations pass without overriding Initialize.
		CheckLocalization();
		base.Initialize();
	}
	/// <summary>
	/// Проверка локализации
	/// </summary>
	protected virtual void CheckLocalization()
	{
		if (!BusinessDomain.WorkflowManager.LocalizationCode.IsIn(StringDecoder.GetString(442652605), StringDecoder.GetString(442652582)))
		{
			throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442650711), HardwareErrorSeverity.Critical), null);
		}
	}
	/// <summary>
	/// OpenFiscal
	/// </summary>
	public override void OpenFiscal()
	{
		// Regular fiscal receipts are refused; sales, annulments and returns are opened through
		// the USN methods below.
		throw new NotSupportedException();
	}
	/// <summary>
    /// Открыть УСН чек на продажу
    /// </summary>
    /// <param name="documentNumber">Дополнительный текст в шапке чека</param>
    public override void OpenFiscalUSNSale(string documentNumber)
	{
		// Uses the 2000 timeout and 300 ms pause pattern. Data logging starts here and is finished
		// only in CloseFiscal. ItemCount is reset only after SendCommand returns, so a failed open
		// keeps the previous count.
		int oldTimeout = Connector.ReadTimeout;
		try
		{
			Connector.ReadTimeout = 2000;
			Connector.StartDataLogging();
			// The payload is a fixed prefix, the padded OperatorId, a separator and
			// documentNumber, joined in that order.
			SendCommand(CommandCode.OpenUsnReceipt, DeviceCommands.OpenUSNSale, GetTextBytes(StringDecoder.GetString(442683354) + OperatorId + StringDecoder.GetString(442683376) + documentNumber, null));
			ItemCount = 0;
		}
		finally
		{
			Connector.ReadTimeout = oldTimeout;
			Thread.Sleep(300);
		}
	}
	/// <summary>
    /// Открыть УСН чек на аннулирование
    /// </summary>
    /// <param name="originalDocumentNumber">Первичный фискальный номер</param>
    /// <param name="originalFNNumber">Первичный серийный номер ФН</param>
    /// <param name="originalDateTime">Первичная дата и время</param>
    /// <param name="originalCashRegisterNumber">РНН/ИИН первичного чека</param>
    public override void OpenFiscalUSNAnnul(string originalDocumentNumber, string originalFNNumber, DateTime originalDateTime, string originalCashRegisterNumber)
	{
		int oldTimeout = Connector.ReadTimeout;
		try
		{
			Connector.ReadTimeout = 2000;
			Connector.StartDataLogging();
			// The format string receives OperatorId, originalFNNumber, originalDateTime,
			// originalCashRegisterNumber and originalDocumentNumber as placeholders 0 to 4 in that
			// order.
			SendCommand(CommandCode.OpenUsnReceipt, DeviceCommands.OpenUSNAnnul, GetTextBytes(String.Format(StringDecoder.GetString(442683366), OperatorId, originalFNNumber, originalDateTime, originalCashRegisterNumber, originalDocumentNumber), null));
			ItemCount = 0;
		}
		finally
		{
			Connector.ReadTimeout = oldTimeout;
			Thread.Sleep(300);
		}
	}
	/// <summary>
    /// Открыть УСН чек на возврат
    /// </summary>
    /// <param name="originalDocumentNumber">Первичный фискальный номер</param>
    /// <param name="originalFNNumber">Первичный серийный номер ФН</param>
    /// <param name="originalDateTime">Первичная дата и время</param>
    /// <param name="originalCashRegisterNumber">РНН/ИИН первичного чека</param>
    public override void OpenFiscalUSNReturn(string originalDocumentNumber, string originalFNNumber, DateTime originalDateTime, string originalCashRegisterNumber)
	{
		int oldTimeout = Connector.ReadTimeout;
		try
		{
			Connector.ReadTimeout = 2000;
			Connector.StartDataLogging();
			// Uses the same argument order as the annulment; only the format string and the
			// DeviceCommands value differ.
			SendCommand(CommandCode.OpenUsnReceipt, DeviceCommands.OpenUSNReturn, GetTextBytes(String.Format(StringDecoder.GetString(442683313), OperatorId, originalFNNumber, originalDateTime, originalCashRegisterNumber, originalDocumentNumber), null));
			ItemCount = 0;
		}
		finally
		{
			Connector.ReadTimeout = oldTimeout;
			Thread.Sleep(300);
		}
	}
	/// <summary>
    /// Напечатать позицию в чеке
    /// </summary>
    /// <param name="vatGroupName">Группа налоговых ставок</param>
    /// <param name="goodName">Описание товара</param>
    /// <param name="quantity">Количество</param>
    /// <param name="measureUnit">Единица измерения</param>
    /// <param name="price">Цена</param>
    /// <param name="summ">Итоговая сумма</param>
    /// <param name="discountPercent">Величина скидки или наценки, в процентах</param>
    /// <param name="taxGroup">Налоговая группа</param>
    /// <param name="longValue">Длинный параметр</param>
    public override void AddItem(string vatGroupName, string goodName, double quantity, string measureUnit, double price, double summ, double discountPercent, FiscalPrinterTaxGroup taxGroup, long longValue = 0L)
	{
		// Without an active license, limits are checked against the arguments as passed: a sixth
		// item (ItemCount already 5), a price of 10.0 or more, or a quantity of 3.0 or more each
		// throws a critical error before anything is sent.
		if (ActiveLicense == null)
		{
			if (ItemCount >= 5)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649199), HardwareErrorSeverity.Critical), null);
			}
			if (price >= 10.0)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649089), HardwareErrorSeverity.Critical), null);
			}
			if (quantity >= 3.0)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649147), HardwareErrorSeverity.Critical), null);
			}
		}
		// ItemCount is incremented before formatting and sending, so it counts attempted items
		// even if SendCommand later fails.
		ItemCount++;
		goodName = goodName.FilterControlCharacters();
		// The name field is fixed at 36 characters: "Tea" becomes "Tea" plus 33 spaces, and a
		// longer name is cut to its first 36.
		if (goodName.Length > 36)
		{
			goodName = goodName.Substring(0, 36);
		}
		else if (goodName.Length < 36)
		{
			goodName = goodName.PadRight(36);
		}
		StringBuilder text = new StringBuilder(goodName);
		text.Append(';');
		text.Append(GetTaxGroupCode(taxGroup));
		// A negative quantity becomes a positive quantity with a negative price. For example,
		// quantity -2 at price 5 becomes quantity 2 at price -5, so the sign travels in the price
		// field.
		if (quantity < 0.0)
		{
			price = -price;
			quantity = -quantity;
		}
		text.Append(';');
		// Price is rounded to cents away from zero and clamped to the range -999999.99 to
		// 9999999.99; 12.345 becomes 12.35, and 20000000 becomes 9999999.99.
		price = Math.Round(price, 2, MidpointRounding.AwayFromZero);
		price = Math.Min(price, 9999999.99);
		price = Math.Max(price, -999999.99);
		NumberFormatInfo format = new NumberFormatInfo() { NumberDecimalSeparator = StringDecoder.GetString(442646989), NumberGroupSeparator = String.Empty };
		// Only the absolute value is formatted; a negative price is then written through a
		// separate format string that wraps this text.
		String priceText = Math.Abs(price).ToString(StringDecoder.GetString(442651935), (IFormatProvider)format);
		if (price < 0.0)
		{
			text.AppendFormat(StringDecoder.GetString(442681420), (Object)priceText);
		}
		else
		{
			text.Append(priceText);
		}
		// Quantity is rounded to three decimals and capped at 999999. It is appended only when it
		// differs from 1, left-padded with zeros to at least ten characters.
		quantity = Math.Round(quantity, 3, MidpointRounding.AwayFromZero);
		quantity = Math.Min(quantity, 999999.0);
		if (!quantity.IsEqualTo(1.0))
		{
			format.NumberDecimalSeparator = StringDecoder.GetString(442646989);
			text.AppendFormat(StringDecoder.GetString(442652545), (Object)quantity.ToString(StringDecoder.GetString(442652596), (IFormatProvider)format).PadLeft(10, '0'));
		}
		// Discount is rounded to two decimals, clamped to the range -99.99 to 99.99, and appended
		// only when nonzero.
		discountPercent = Math.Round(discountPercent, 2, MidpointRounding.AwayFromZero);
		discountPercent = Math.Min(discountPercent, 99.99);
		discountPercent = Math.Max(discountPercent, -99.99);
		if (!discountPercent.IsZero())
		{
			format.NumberDecimalSeparator = StringDecoder.GetString(442646989);
			text.AppendFormat(StringDecoder.GetString(442681463), (Object)discountPercent.ToString(StringDecoder.GetString(442651935), (IFormatProvider)format));
		}
		// RunningTotal uses the clamped, signed values. For example, price 10, quantity 2 and
		// discount -10 give itemSumm 20, which adds 20 + 20 × -0.1 = 18, rounded to cents. It is
		// updated before SendCommand, so a failed send still changes it.
		double itemSumm = price * quantity;
		RunningTotal = Math.Round(RunningTotal + itemSumm + itemSumm * (discountPercent / 100), 2, MidpointRounding.AwayFromZero);
		SendCommand(CommandCode.RegisterSale, DeviceCommands.AddItem, GetTextBytes(text.ToString(), null));
	}
	/// <summary>
	/// Получить фискальную строку типа оплаты
	/// </summary>
	/// <param name="paymentType">Тип расчета</param>
	/// <returns>Фискальная строка типа расчета</returns>
	protected override String GetPaymentTypeCode(BasePaymentType paymentType)
	{
		// Advance and Credit share one code. Any value not listed, such as Cash, falls through to
		// the default string after the switch.
		switch (paymentType)
		{
		case BasePaymentType.Advance:
		case BasePaymentType.Credit:
			return StringDecoder.GetString(442647443);
		case BasePaymentType.BankTransfer:
			return StringDecoder.GetString(442644572);
		case BasePaymentType.Card:
			return StringDecoder.GetString(442643044);
		case BasePaymentType.Voucher:
			return StringDecoder.GetString(442649926);
		case BasePaymentType.Coupon:
			return StringDecoder.GetString(442649316);
		case BasePaymentType.Cheque:
			return StringDecoder.GetString(442647013);
		case BasePaymentType.Certificate:
			return StringDecoder.GetString(442655500);
		case BasePaymentType.Barter:
			return StringDecoder.GetString(442680910);
		case BasePaymentType.Mobile:
			return StringDecoder.GetString(442647037);
		case BasePaymentType.Bonus:
			return StringDecoder.GetString(442681467);
		case BasePaymentType.Other:
			return StringDecoder.GetString(442662820);
		}
		return StringDecoder.GetString(442647029);
	}
	/// <summary>
    /// Закрыть фискального чека
    /// </summary>
    /// <param name="cashReceiptDocument">Номер чека</param>
    public override void CloseFiscal(out string cashReceiptDocument)
	{
		// Reads the last document info first, decodes the response with defaultEnc and splits it
		// on ';'. The close command is sent only when the first field equals the expected value;
		// otherwise nothing is closed and the number is null.
		SendCommand(CommandCode.GetReceiptInfo, DeviceCommands.GetLastDocumentInfo, Array.Empty<byte>());
		String[] fields = defaultEnc.GetString(ResponseData).Split(new char[1]{';'});
		if (fields[0] != StringDecoder.GetString(442649926))
		{
			cashReceiptDocument = null;
		}
		else
		{
			SendCommand(CommandCode.CloseUsnReceipt, DeviceCommands.CloseFiscal, Array.Empty<byte>());
			// Field 19 holds the returned document number; a response with 19 or fewer fields
			// yields null.
			cashReceiptDocument = fields.Length > 19 ? fields[19] : null;
		}
		// Finishes the data logging started by the USN open methods, whether or not the close was
		// sent, but this line is not reached if an earlier SendCommand throws.
		Connector.FinishDataLogging();
	}
	/// <summary>
    /// Зарегистрировать сумму наличных
    /// </summary>
    /// <param name="amount">Сумма</param>
    public override void RegisterCash(double amount)
	{
		StringBuilder text = new StringBuilder();
		// The payload starts with the same prefix and OperatorId as a sale, then the Cash payment
		// code between two copies of one separator, then the amount.
		text.Append(StringDecoder.GetString(442683354) + OperatorId + StringDecoder.GetString(442657849) + GetPaymentTypeCode(BasePaymentType.Cash) + StringDecoder.GetString(442657849));
		// The amount is rounded to cents and capped at 9999999.0, a lower cap than the price limit
		// in AddItem. There is no lower bound, so negative amounts are sent as given.
		amount = Math.Round(amount, 2, MidpointRounding.AwayFromZero);
		amount = Math.Min(amount, 9999999.0);
		NumberFormatInfo format = new NumberFormatInfo() { NumberDecimalSeparator = StringDecoder.GetString(442646989), NumberGroupSeparator = String.Empty };
		text.Append(amount.ToString(StringDecoder.GetString(442651935), (IFormatProvider)format));
		SendCommand(CommandCode.CashOperation, DeviceCommands.RegisterCash, GetTextBytes(text.ToString(), null));
	}
	/// <summary>
    /// Напечатать нефискальный текст
    /// </summary>
    /// <param name="text">Текст</param>
    public override void PrintTextNonFiscal(string text)
	{
		// Null or empty text is replaced with a fixed string, so a command is still sent; other
		// text goes through First with nonFiscalTextCharsPerLine.
		text = String.IsNullOrEmpty(text) ? StringDecoder.GetString(442648947) : text.First(nonFiscalTextCharsPerLine);
		SendCommand(CommandCode.PrintText, DeviceCommands.PrintNonfiscalText, GetTextBytes(text, null));
	}
	/// <summary>
    /// Сбросить устройство в чистое состояние (переинициализация)
    /// </summary>
    public override void Reinit()
	{
		// Reinit only refreshes ActiveLicense, passing true to FindActiveLicense; the AddItem
		// limits apply while ActiveLicense is null.
		ActiveLicense = new LicenseManager ().FindActiveLicense (true);
	}
	/// <summary>
	/// Загрузить идентификатор оператора
	/// </summary>
	/// <param name="parameters">Параметры</param>
	protected override void LoadOperatorId(ConnectParametersCollection parameters)
	{
		base.LoadOperatorId(parameters);
		// Pads to six characters here, unlike four in SerialFiscalPrinter; longer IDs are kept
		// whole.
		OperatorId = OperatorId.PadRight(6);
	}
}
