using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;

/// <summary>
/// Драйвер устройства "Post Kassa".
/// </summary>
[Extension("/Warehouse/Business/Drivers")]
sealed class Cp866DeviceAddinDriver : LicensedPrinter
{
	/// <summary>
	/// Construct the instance.
	/// </summary>
	public Cp866DeviceAddinDriver()
	{
	}

	/// <summary>
	/// Дополнительные атрибуты драйвера устройства.
	/// </summary>
	/// <returns>
	/// Словарь пар атрибут-значение.
	/// </returns>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
		attributes.Add(AttributeKeys.IsPrinter, true);
		attributes.Add(PortNameAttrName, true);
		attributes.Add(BaudRateAttrName, 9600);
		attributes.Add("PasswordUsed", true);
		return attributes;
	}

	/// <summary>
	/// Получает список поддерживаемых устройств.
	/// </summary>
	/// <returns>Коллекция описаний поддерживаемых устройств.</returns>
	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo("post", "Частный принтер «ПОСТ*КАССА-55-РК»")
		};
	}

	/// <summary>
	/// Устройство поддерживает только COM-порт - к нему и подключаемся.
	/// </summary>
	public override void Connect(ConnectParametersCollection parameters)
	{
		// Port, baud rate, password and encoding are applied only when not yet connected; the base
		// Connect always runs.
		if (!this.Connector.IsConnected)
		{
			this.Connector.SetPortName(parameters);
			this.Connector.SetBaudRate(parameters, 9600);
			this.SetPassword(parameters);
			this.SetEncoding(866);
		}

		base.Connect(parameters);
	}
}
