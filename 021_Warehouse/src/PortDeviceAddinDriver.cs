using System;
using System.Collections.Generic;
using System.IO;

using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;

/// <summary>
/// Драйвер устройства "Obrarix".
/// </summary>
[Extension("/Warehouse/Business/Drivers")]
sealed class PortDeviceAddinDriver : ElectronicScaleDriver3, IAddinDriver
{
	/// <summary>
	/// The supported commands.
	/// </summary>
	HashSet<DeviceCommands> supportedCommands;

	/// <summary>
	/// Construct the instance.
	/// </summary>
	public PortDeviceAddinDriver()
	{
	}

	/// <summary>
	/// Возвращает поддерживаемые данным драйвером команды.
	/// </summary>
	/// <value>Поддерживаемые драйвером команды.</value>
	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// The set is built once on first access and the same instance is returned afterwards,
			// so callers that change it change it for all later reads.
			if (this.supportedCommands == null)
			{
				this.supportedCommands = new HashSet<DeviceCommands>();
				this.supportedCommands.Add(DeviceCommands.Initialize);
				this.supportedCommands.Add(DeviceCommands.Print);
				this.supportedCommands.Add(DeviceCommands.FeedPaper);
			}

			return this.supportedCommands;
		}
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
			new DeviceInfo("omni", "OBRARIX Omni"),
		};
	}

	/// <summary>
	/// Т.к. устройство поддерживает только COM-порт - его и открываем.
	/// </summary>
	public override void Connect(ConnectParametersCollection parameters)
	{
		// An already open connection is left as it is; the port and the fixed 9600 baud apply only
		// to a new connection.
		if (!this.Connector.IsConnected)
		{
			this.Connector.SetPortName(parameters);
			this.Connector.BaudRate = 9600;

			try
			{
				this.Connector.Connect();
			}
			catch (IOException ex)
			{
				throw new HardwareErrorException(new ErrorState("Device Not Found", HardwareErrorSeverity.Critical), ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new HardwareErrorException(new ErrorState("Device Not Found", HardwareErrorSeverity.Critical), ex);
			}
			catch (Exception ex)
			{
				this.Disconnect();
				throw;
			}
		}
	}
}
