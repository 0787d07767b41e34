/*
 * A serial printer driver registered as a Mono.Addins extension under the drivers path. The host
 * describes the driver through GetAttributes and GetSupportedDevices, and SupportedCommands
 * narrows the inherited command set. Connect sets the port, password and code page 1251, then
 * hands off to the base Connect, and ParseStatus ignores the status bytes it receives.
 */
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class Cp1251SerialDriver : LicensedPrinterDriver3<SerialDeviceConnector>
{
	/// <summary>
	/// Built on the first SupportedCommands read and reused after that; null means it has not been
	/// built yet.
	/// </summary>
	private HashSet<DeviceCommands> _supportedCommands;
	public Cp1251SerialDriver()
	{
	}

	/// <summary>
	/// Each call returns a new dictionary of seven entries under decoded keys: five true flags, one
	/// string value and the integer 115200.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> serializableDictionary = new SerializableDictionary<string, object>();
		serializableDictionary.Add(StringDecoder.GetString(442650061), true);
		serializableDictionary.Add(StringDecoder.GetString(442648955), true);
		serializableDictionary.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
		serializableDictionary.Add(StringDecoder.GetString(442650084), true);
		serializableDictionary.Add(StringDecoder.GetString(442650001), 115200);
		serializableDictionary.Add(StringDecoder.GetString(442648881), true);
		serializableDictionary.Add(StringDecoder.GetString(442649046), true);
		return serializableDictionary;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(StringDecoder.GetString(442661311), StringDecoder.GetString(442661293))
		};
	}

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// The base set is copied rather than edited, so removing SendDocument and
			// CheckDocumentStatus affects only this driver.
			if (this._supportedCommands == null)
			{
				this._supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				this._supportedCommands.Remove(DeviceCommands.SendDocument);
				this._supportedCommands.Remove(DeviceCommands.CheckDocumentStatus);
			}
			return this._supportedCommands;
		}
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		// Port settings are applied only when the connector is not yet connected; base.Connect
		// runs in either case.
		if (!base.Connector.IsConnected)
		{
			base.Connector.SetPortName(parameters);
			base.Connector.SetBaudRate(parameters, 9600);
			base.SetPassword(parameters);
			base.SetEncoding(1251);

		}
		base.Connect(parameters);
	}

	protected override void ParseStatus(byte[] status)
	{
	}
}
