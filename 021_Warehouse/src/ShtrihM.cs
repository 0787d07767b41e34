using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Component;
using Cairo;
using Warehouse.Component.Documenting;

#region WayForPos
/// <summary>
/// Интерфейс для взаимодействия с ККТ WayForPOS по последовательному порту.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
sealed class SerialPortDriver2 : EthernetDriverBase<SerialDeviceConnector>, IAddinDriver
{
	#region Конструкторы
	/// <summary>
	/// Конструктор.
	/// </summary>
	public SerialPortDriver2() : base()
	{
	}
	#endregion

	#region Методы
	/// <summary>
	/// Возвращает набор аттрибутов для описания драйвера.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();

		// указываем, что драйвер является ККТ
		attributes.Add("IS_CASH_RECEIPT_PRINTER", true);

		// указываем, что драйвер может использоваться для печати нефискальных чеков на ККТ
		attributes.Add("IS_NON_FISCAL_DOCUMENT_PRINTER", true);

		// указываем соединение по умолчанию
		attributes.Add("DEFAULT_CONNECTION_METHOD", "COM");

		// порт
		attributes.Add("COM_PORT", true);

		// скорость соединения
		attributes.Add("COM_BAUDRATE", 115200);

		// указываем, что драйвер поддерживает печать рисунком посредством команды $95 (печать графики 1 строки в 4-строчном формате)
		attributes.Add("SUPPORT_GRAPHIC_LOGO", true);

		// задаём кодировку
		attributes.Add("ENCODING", 1251);

		// указываем, что драйвер поддерживает установку пароля
		attributes.Add("SUPPORT_PASSWORD", true);

		// указываем, что драйвер поддерживает печать уголком
		attributes.Add("CAN_PRINT_NONFISCAL_CORNERWISE", true);

		// указываем, что драйвер поддерживает печать с правой стороны
		attributes.Add("CAN_PRINT_NONFISCAL_RIGHTWARDS", true);

		return attributes;
	}

	/// <summary>
	/// Возвращает информацию о поддерживаемых драйвером устройствах пользователю.
	/// </summary>
	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo("Shtrih-M Vyzov", "WayForPOS"),
			new DeviceInfo("Shtrih-M Vyzov", StringDecoder.GetString(442654554)),
			new DeviceInfo("Shtrih-M Vyzov", StringDecoder.GetString(442654537))
		};
	}

	/// <summary>
	/// Выполняет инициализацию экземпляра.
	/// </summary>
	public override void Initialize()
	{
		// Устанавливаем максимальное размер полей для печати названия товаров:
		itemNameCharsPerLine = 22;

		// Устанавливаем максимальное размер полей для режима печати:
		fiscalTextCharsPerLine = 36;
		nonFiscalTextCharsPerLine = 36;

		// Устанавливаем максимальную ширину логотипа
		graphicalLogoWidth = 432;

		// Устанавливаем максимальную высоту логотипа
		graphicalLogoHeight = 96;

		base.Initialize();
	}

	/// <summary>
	/// Устанавливает соединение с устройством.
	/// </summary>
	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			// 9600 is passed as the fallback baud rate, while the attributes advertise 115200 as
			// the default.
			Connector.SetBaudRate(parameters, 9600);

			// пароль администратора
			SetPassword(parameters);

			// кодировка
			SetEncoding(parameters);
		}

		base.Connect(parameters);
	}
	#endregion
}

/// <summary>
/// Сообщение с командой устройства.
/// </summary>
sealed class CommandMessage
{
	[Newtonsoft.Json.JsonProperty("id")]
	/// <summary>
	/// Логический адрес устройства.
	/// </summary>
	public int LogicalAddress { get; set; }

	[Newtonsoft.Json.JsonProperty("c")]
	/// <summary>
	/// Команда.
	/// </summary>
	public string Command { get; set; }

	[Newtonsoft.Json.JsonProperty("e")]
	/// <summary>
	/// Код ошибки.
	/// </summary>
	public int Error { get; set; }

	[Newtonsoft.Json.JsonProperty("d")]
	/// <summary>
	/// Данные.
	/// </summary>
	public string Data { get; set; }
}
#endregion

#region custom 3
/// <summary>
/// Интерфейс для взаимодействия с ВракулойШТРИХ, FPrintervkl, Rprint.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
sealed class SerialAnnulDriver : UsnUnsupportedDriver<SerialDeviceConnector>, IAddinDriver
{

	#region Методы
	/// <summary>
	/// Возвращает набор аттрибутов для описания драйвера.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();

		// указываем, что драйвер является ККТ
		attributes.Add("IS_CASH_RECEIPT_PRINTER", true);

		// указываем, что драйвер может использоваться для печати нефискальных чеков на ККТ
		attributes.Add("IS_NON_FISCAL_DOCUMENT_PRINTER", true);

		// указываем соединение по умолчанию
		attributes.Add("DEFAULT_CONNECTION_METHOD", "NETWORK");

		// порт
		attributes.Add("COM_PORT", true);

		// скорость соединения
		attributes.Add("COM_BAUDRATE", 115200);

		// указываем, что драйвер поддерживает печать рисунком посредством команды $95 (печать графики 1 строки в 4-строчном формате)
		attributes.Add("SUPPORT_GRAPHIC_LOGO", true);

		// задаём кодировку
		attributes.Add("ENCODING", 1251);

		// указываем, что драйвер поддерживает установку пароля
		attributes.Add("SUPPORT_PASSWORD", true);

		// указываем, что драйвер поддерживает печать уголком
		attributes.Add("CAN_PRINT_NONFISCAL_CORNERWISE", true);

		// указываем, что драйвер поддерживает печать с правой стороны
		attributes.Add("CAN_PRINT_NONFISCAL_RIGHTWARDS", true);

		return attributes;
	}

	/// <summary>
	/// Возвращает информацию о поддерживаемых драйвером устройствах пользователю.
	/// </summary>
	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo("Shtrih-M Vyzov", "TFFD-1.0") };
	}

	/// <summary>
	/// Устанавливает соединение с устройством.
	/// </summary>
	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			Connector.SetBaudRate(parameters, 9600);

			// пароль администратора
			SetPassword(parameters);

			// кодировка
			SetEncoding(parameters);

			// Устанавливаем максимальное размер полей для печати названия товаров:
			itemNameCharsPerLine = 42;

			// Устанавливаем максимальное размер полей для режима печати:
			fiscalTextCharsPerLine = 46;
			nonFiscalTextCharsPerLine = 46;
		}

		base.Connect(parameters);
	}

	/// <summary>
	/// Аннулирует чек, если это возможно.
	/// </summary>
	public override void CancelFiscalOperation(out bool isLogicalOp)
	{
		// Cancelling uses the annul variant from the base class, not a plain cancel.
		CancelFiscalOperationWithAnnul(out isLogicalOp);
	}
	#endregion
}
#endregion
#region custom 7
/// <summary>
/// Базовый драйвер ККТ с последовательным подключением.
/// </summary>
abstract class SerialFiscalPrinterDriver3 : ClPrinterDriver<SerialDeviceConnector>, IAddinDriver
{
	protected SerialFiscalPrinterDriver3()
	{
	}

	/// <summary>
	/// Возвращает набор аттрибутов для описания драйвера.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = base.GetAttributes();

		// указываем, что драйвер поддерживает печать с правой стороны
		attributes["CAN_PRINT_NONFISCAL_RIGHTWARDS"] = true;

		return attributes;
	}

	/// <summary>
	/// Аннулирует чек, если это возможно.
	/// </summary>
	public override void CancelFiscalOperation(out bool isLogicalOp)
	{
		string documentNumber;
		// The current document number is compared with the number stored after the last cancel. If
		// they differ, no cancel command is sent; only the stored number is updated and a logical
		// operation is not reported.
		GetLastDocumentNumber(out documentNumber);
		if (documentNumber != lastFiscalReceiptNumber)
		{
			isLogicalOp = false;
			lastFiscalReceiptNumber = documentNumber;
			return;
		}

		SendMessage((byte)0x82, DeviceCommands.CancelFiscalReceipt, new byte[0]);
		isLogicalOp = true;
		// The document number is read again after the cancel so that a second call for the same
		// receipt sends nothing.
		GetLastDocumentNumber(out lastFiscalReceiptNumber);
	}

	public override void GetFiscalReceiptStatus(bool includePaid, out bool isOpen, out int itemsCount, out double total, out double paid)
	{
		byte[] arguments = includePaid ? defaultEnc.GetBytes(StringDecoder.GetString(442652646)) : new byte[0];
		base.SendMessage(76, DeviceCommands.GetFiscalReceiptStatus, arguments);

		string response = defaultEnc.GetString(receivedArguments);
		string[] parts = response.Split(',');
		// The reply is a comma-separated list: open flag, item count, total and, only when
		// includePaid is set, the paid amount in the fourth field.
		isOpen = parts[0] == StringDecoder.GetString(442649926);
		itemsCount = int.Parse(parts[1]);

		NumberFormatInfo format = new NumberFormatInfo();
		format.NumberDecimalSeparator = StringDecoder.GetString(442646989);
		format.NumberGroupSeparator = string.Empty;

		total = double.Parse(parts[2], format);
		// When includePaid is false, the fourth field is never read, so a shorter reply is
		// accepted.
		paid = includePaid ? double.Parse(parts[3], format) : 0;
	}

	protected override string TaxGroupToString(FiscalPrinterTaxGroup taxGroup)
	{
		switch (taxGroup)
		{
			case FiscalPrinterTaxGroup.Default:
				return StringDecoder.GetString(442652654);
			case FiscalPrinterTaxGroup.A:
				return StringDecoder.GetString(442652567);
			case FiscalPrinterTaxGroup.B:
				return StringDecoder.GetString(442652568);
			case FiscalPrinterTaxGroup.C:
				return StringDecoder.GetString(442648947);
			default:
				return StringDecoder.GetString(442652654);
		}
	}

	public override void AddItem(string code, string name, double quantity, string measUnit, double price, double vatRate, double discount, FiscalPrinterTaxGroup taxGroup, long lineNumber = 0)
	{
		CheckLicenseLimit(quantity, price);

		name = Str.FilterControlCharacters(name);
		// The item name is wrapped to itemNameCharsPerLine characters per line, with at most 2
		// lines.
		name = Str.Wrap(name, itemNameCharsPerLine, 2, true, null);

		StringBuilder data = new StringBuilder(name);
		data.Append('\t');
		data.Append(TaxGroupToString(taxGroup));

		NumberFormatInfo format = new NumberFormatInfo { NumberDecimalSeparator = priceDecimalSeparator, NumberGroupSeparator = string.Empty };

		// The price is rounded to a whole number, away from zero, and capped at 99999999, so
		// fractional input is sent in whole units.
		price = Math.Round(price, MidpointRounding.AwayFromZero);
		price = Math.Min(price, 99999999);
		data.Append(price.ToString(StringDecoder.GetString(442651935), format));

		quantity = Math.Round(quantity, 3, MidpointRounding.AwayFromZero);
		quantity = Math.Min(quantity, 99999999);
		// Zero and negative quantities are sent as 0.
		if (quantity <= 0)
			quantity = 0;

		// A quantity equal to 1 is left out of the command.
		if (!Number.IsEqualTo(quantity, 1))
		{
			format.NumberDecimalSeparator = quantityDecimalSeparator;
			data.AppendFormat(StringDecoder.GetString(442652545), quantity.ToString(StringDecoder.GetString(442652596), format));
		}

		discount = Math.Round(discount, 2, MidpointRounding.AwayFromZero);
		discount = Math.Min(discount, 99.99);
		// The discount is kept between -99.99 and 99.99, and a zero discount is left out of the
		// command.
		discount = Math.Max(discount, -99.99);
		if (!Number.IsZero(discount))
		{
			format.NumberDecimalSeparator = priceDecimalSeparator;
			data.AppendFormat(StringDecoder.GetString(442649224), discount.ToString(StringDecoder.GetString(442651935), format));
		}

		// The running balance is updated before the command is sent, so it already includes the
		// item even if sending fails.
		ICLPrinter<SerialDeviceConnector>.IncrementBalance(quantity, price, discount, ref balance);
		base.SendMessage(49, DeviceCommands.AddItem, base.GetTextBytes(data.ToString(), null));
	}

	protected override string PaymentTypeToString(BasePaymentType paymentType)
	{
		switch (paymentType)
		{
			case BasePaymentType.Advance:
			// Advance and coupon payments share one code. Any type not listed here, such as cash,
			// falls through to the default code.
			case BasePaymentType.Coupon:
				return StringDecoder.GetString(442651912);
			case BasePaymentType.BankTransfer:
				return StringDecoder.GetString(442651952);
			case BasePaymentType.Card:
				return StringDecoder.GetString(442651904);
		}

		return StringDecoder.GetString(442651960);
	}

	public override void Payment(double amount, BasePaymentType paymentType, long paymentTypeId = 0)
	{
		StringBuilder data = new StringBuilder();
		data.Append('\t');
		data.Append(PaymentTypeToString(paymentType));

		amount = Math.Round(amount, MidpointRounding.AwayFromZero);
		NumberFormatInfo format = new NumberFormatInfo { NumberDecimalSeparator = priceDecimalSeparator, NumberGroupSeparator = string.Empty };
		data.Append(amount.ToString(StringDecoder.GetString(442651935), format));

		base.SendMessage(53, DeviceCommands.Payment, defaultEnc.GetBytes(data.ToString()));
		// The balance is reduced by the rounded amount, the same value that was sent to the
		// device.
		balance -= amount;
	}
}
#endregion
