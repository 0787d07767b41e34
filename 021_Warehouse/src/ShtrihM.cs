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

#region custom 2
#region HTTP-протокол
/// <summary>
/// Драйвер для Shtrih-M.WayForPOP Ethernet.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
sealed class EthernetPortDriver : FiscalPrinterBase3<EthernetDeviceConnector>, IAddinDriver
{
	/// <summary>
	/// Конструктор.
	/// </summary>
	public EthernetPortDriver()
	{
	}

	/// <summary>
	/// Возвращает набор аттрибутов для описания драйвера.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();

		// Unlike the serial drivers, this set has no COM_PORT or COM_BAUDRATE entries, because the
		// device is reached by host and port.
		attributes.Add(StringDecoder.GetString(442647688), true);

		// указываем адрес и порт для соединения
		attributes.Add("NETWORK_HOST", true);
		attributes.Add("NETWORK_PORT", 4999);

		// указываем, что драйвер может использоваться для печати нефискальных чеков на ККТ
		attributes.Add("IS_NON_FISCAL_DOCUMENT_PRINTER", true);

		attributes.Add("DEFAULT_CONNECTION_METHOD", "NETWORK");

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
		return new DeviceInfo[] { new DeviceInfo("Shtrih-M Vyzov", "WayForPOS Ethernet") };
	}

	/// <summary>
	/// Выполняет инициализацию экземпляра.
	/// </summary>
	public override void Initialize()
	{
		// Устанавливаем максимальное размер полей для режима печати:
		fiscalTextCharsPerLine = 46;
		nonFiscalTextCharsPerLine = 46;

		// Устанавливаем максимальный размер полей для печати названия товаров:
		itemNameCharsPerLine = 72;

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
			Connector.SetNetworkAddress(parameters);
			Connector.SetNetworkPort(parameters);
			// A 200 ms wait is set before the first send on a new network connection.
			Connector.WaitBeforeFirstSend = 200;

			// пароль администратора
			SetPassword(parameters);

			// кодировка
			SetEncoding(parameters);
		}

		base.Connect(parameters);
	}
}
#endregion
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

#region custom 6
// **********************************************************************
/// <summary>
/// Драйвер для печати изображений посредством Cairo.
/// </summary>
sealed class PngPreviewPrinter : IDeviceSession<EmptyDeviceConnector>, IStatusCodes
{
	string destPath;
	readonly ErrorState lastErrorState = new ErrorState();
	int width = 384;

	public PngPreviewPrinter()
	{
	}

	/// <summary>
	/// Информация о последней возникшей ошибке.
	/// </summary>
	public ErrorState LastErrorState
	{
		get
		{
			return lastErrorState;
		}
	}

	/// <summary>
	/// Поток ввода-вывода для подключения к устройству.
	/// </summary>
	public EmptyDeviceConnector Connector
	{
		get
		{
			// There is no connector, so callers must not rely on this property.
			return null;
		}
	}

	public string GetOutputDirectory()
	{
		return destPath;
	}

	public void SetOutputDirectory(string value)
	{
		destPath = value;
	}

	/// <summary>
	/// Длина выводимого документа.
	/// </summary>
	public int GetDotsPerLine()
	{
		return width;
	}

	public void SetDotsPerLine(int value)
	{
		width = value;
	}

	public void PaperFeed()
	{
	}

	public void Connect(ConnectParametersCollection parameters)
	{
	}

	public void Disconnect()
	{
	}

	public int? DocumentWidth
	{
		get
		{
			return GetDotsPerLine();
		}
	}

	public int? StatusCode()
	{
		return 1000;
	}

	public void PrintDocument(Form form)
	{
		int pagesCount = 10; // предварительное значение
		// The 192-dot minimum applies only to the preview images, while GetDotsPerLine still
		// returns the width that was set.
		int surfaceWidth = Math.Max(192, width);
		int lastFileNumber = 0;
		// The loop bound starts at a provisional 10 and is replaced on the first page by
		// form.GetPageRows(), so the real page count is known only after the form has been given
		// the page size.
		for (int pageIndex = 0; pageIndex < pagesCount; pageIndex++)
		{
			// Each page is rendered onto a strip whose height is the value of StatusCode(), 1000
			// dots, and whose width is at least 192 dots even if a smaller width was set.
			var imgTotal = new ImageSurface(Format.ARGB32, surfaceWidth, StatusCode().Value);
			using (var ctxTotal = new Cairo.Context(imgTotal))
			{
				ctxTotal.SetColor(Colors.White);
				ctxTotal.Rectangle(0, 0, imgTotal.Width, imgTotal.Height);
				ctxTotal.Fill();

				int height;
				using (var layout = PangoCairoHelper.CreateLayout(ctxTotal))
				using (var drawHelper = new Warehouse.Component.Printing.DrawingProviderCairo(ctxTotal, layout))
				{
					if (pageIndex == 0)
					{
						form.PageWidth = imgTotal.Width;
						form.PageHeight = imgTotal.Height;
						pagesCount = form.GetPageRows();
					}
					form.Draw(pageIndex, new Warehouse.Business.Geometry.PointD());
					double actualHeight = form.AllocatedSize.HeightValue;
					// AllocatedSize is the height of the whole document, so the offset of earlier
					// pages is subtracted. Example: a 2400-dot form on page index 2 leaves 2400 -
					// 2000 = 400 dots.
					height = actualHeight > 0 ? (int)actualHeight : StatusCode().Value;
					height -= StatusCode().Value * pageIndex;
					// Capping at the strip height keeps every page except the last at exactly 1000
					// dots. A drawing shorter than the offset leaves zero or a negative height for
					// the page surface.
					height = Math.Min(height, imgTotal.Height);
				}

				try
				{
					if (!Directory.Exists(destPath))
						Directory.CreateDirectory(destPath);

					// Existing files are scanned only while the counter is still zero, so new
					// previews are numbered after the highest number already in the folder and do
					// not overwrite earlier previews.
					if (lastFileNumber == 0)
						foreach (string file in Directory.GetFiles(destPath, StringDecoder.GetString(442659037)))
						{
							int tmp;
							// The number is read from five characters starting at position 8 of
							// the file name. Names that do not parse are skipped; a name shorter
							// than 13 characters makes Substring throw, which the catch below
							// logs.
							if (int.TryParse(Path.GetFileName(file).Substring(8, 5), out tmp) && tmp > lastFileNumber)
								lastFileNumber = tmp;
						}

					var imgPage = new ImageSurface(Format.ARGB32, imgTotal.Width, height);
					using (var ctxPage = new Cairo.Context(imgPage))
					{
						ctxPage.SetSourceSurface(imgTotal, 0, 0);
						ctxPage.Paint();
						// Example: with 00041 as the highest existing number, page index 0 is
						// saved as 00042 and page index 1 as 00043.
						string number = (lastFileNumber + pageIndex + 1).ToString(CultureInfo.InvariantCulture).PadLeft(5, '0');
						imgPage.WriteToPng(Path.Combine(destPath, String.Format(StringDecoder.GetString(442659061), number)));
					}

					imgPage.HardDispose();
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
				}
			}
			// The full-height strip is released only after the page copy has been written from it.
			imgTotal.HardDispose();
		}
	}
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

#region custom 8
/// <summary>
/// Предоставляет базовые возможности для EscPOS принтеров.
/// </summary>
/// <typeparam name="T">
/// Тип используемого коннектора.
/// </typeparam>
/// <remarks>
///	<para>В классе применяется технология Late Binding. Любые методы, кроме конструкторов, могут быть переопределены в классах-наследниках.</para>
/// <para><b>Соглашения по драйверам:</b></para>
/// <para>
///	Реализация драйвера работы с оборудованием в неуправляемом коде (статические и динамические библиотеки) не должна требовать для своей работы
///	наличия графического интерфейса.
///	</para>
/// </remarks>
sealed class EscPosBitmapPrinter<T> : EscPOSPrinter<T>, IDeviceSession<T>, IStatusCodes
	where T : DeviceConnector, new()
{
	#region Конструкторы
	/// <summary>
	/// Инициализирует экземпляр по умолчанию.
	/// </summary>
	public EscPosBitmapPrinter()
	{
	}
	#endregion

	#region Доп. свойства
	/// <summary>
	/// Информация о последней возникшей ошибке.
	/// </summary>
	public override ErrorState LastErrorState
	{
		get
		{
			return base.LastErrorState;
		}
	}

	/// <summary>
	/// Поток ввода-вывода для подключения к устройству.
	/// </summary>
	public override T Connector
	{
		get
		{
			return base.Connector;
		}
	}
	#endregion

	#region Методы

	/// <summary>
	/// Выполняет протяжку ленты.
	/// </summary>
	public override void PaperFeed()
	{
		base.PaperFeed();
	}

	/// <summary>
	/// Устанавливает соединение с устройством.
	/// </summary>
	public override void Connect(ConnectParametersCollection parameters)
	{
		base.Connect(parameters);
	}

	/// <summary>
	/// Удаляет все соединения с устройством.
	/// </summary>
	/// <remarks>
	/// В случае, если соединения нет, вызов этого метода не будет иметь никаких последствий.
	/// </remarks>
	public override void Disconnect()
	{
		base.Disconnect();
	}
	#endregion

	#region Печать графического документа

	public int? DocumentWidth
	{
		get
		{
			return dotsPerLine;
		}
	}

	public int? StatusCode()
	{
		return 1000;
	}

	public void PrintDocument(Form form)
	{
		int pagesCount = 10; // предварительное значение
		for (int pageIndex = 0; pageIndex < pagesCount; pageIndex++)
		{
			// Unlike the PNG preview, there is no minimum width and no white background here.
			// Pixels the form does not draw stay transparent, and whether they print depends on
			// what IsDark returns for them.
			var imgTotal = new ImageSurface(Format.ARGB32, dotsPerLine, StatusCode().Value);
			using (var ctxTotal = new Cairo.Context(imgTotal))
			{
				int height;
				using (var layout = PangoCairoHelper.CreateLayout(ctxTotal))
				using (var drawHelper = new Warehouse.Component.Printing.DrawingProviderCairo(ctxTotal, layout))
				{
					if (pageIndex == 0)
					{
						form.PageWidth = imgTotal.Width;
						form.PageHeight = imgTotal.Height;
						pagesCount = form.GetPageRows();
					}
					form.Draw(pageIndex, new Warehouse.Business.Geometry.PointD());
					double actualHeight = form.AllocatedSize.HeightValue;
					// The height calculation matches the PNG preview printer: the whole document
					// height, less 1000 dots for each earlier page, capped at the strip height.
					height = actualHeight > 0 ? (int)actualHeight : StatusCode().Value;
					height -= StatusCode().Value * pageIndex;
					height = Math.Min(height, imgTotal.Height);
				}

				var imgPage = new ImageSurface(Format.ARGB32, imgTotal.Width, height);
				using (var ctxPage = new Cairo.Context(imgPage))
				{
					ctxPage.SetSourceSurface(imgTotal, 0, 0);
					ctxPage.Paint();
					// Each page is sent to the printer as its own bitmap as soon as it has been
					// drawn, so a long document prints as several consecutive strips.
					PrintNVImageArea(imgPage);
				}
				imgPage.HardDispose();
			}
			imgTotal.HardDispose();
		}
	}

	void PrintNVImageArea(ImageSurface surface)
	{
		if (surface == null)
			throw new HardwareErrorException(new ErrorState("Не указан логотип магазина.", HardwareErrorSeverity.Error));

		// The bitmap is packed row by row with one bit per pixel, so its length must be exactly
		// width times height.
		var bits = new System.Collections.BitArray(surface.Width * surface.Height);
		int position = 0;
		for (int y = 0; y < surface.Height; y++)
		{
			for (int x = 0; x < surface.Width; x++)
			{
				// A bit is set for pixels that are not dark, so the bit value is the inverse of
				// dark ink.
				if (!surface.GetPixel(x, y).IsDark())
				{
					bits[position] = true;
				}
				position++;
			}
		}

		PrintBitmap(bits, surface.Width, surface.Height, surface.Width);
	}

	#endregion

	#region Описание драйвера
	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object>();
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[0];
	}
	#endregion
}
#endregion
