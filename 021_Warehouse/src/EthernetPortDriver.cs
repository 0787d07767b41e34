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
