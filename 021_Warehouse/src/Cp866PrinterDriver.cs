using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;

/// <summary>
/// Janis device.
/// </summary>
[Extension("/Warehouse/Business/Drivers")]
internal sealed class Cp866PrinterDriver : LineDisplayDriver, IAddinDriver
{
	/// <summary>
	/// Gets the attributes.
	/// </summary>
	/// <returns></returns>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		// Only the port is configurable; baud rate and encoding are fixed when connecting.
		var res = new SerializableDictionary<string, object>();
		res.Add(PortNameAttrName, true);
		return res;
	}

	/// <summary>
	/// Gets the supported devices.
	/// </summary>
	/// <returns></returns>
	public override DeviceInfo[] GetSupportedDevices()
	{
		// This lists the same models as the MK3 printer driver, so this driver attaches to the
		// display side of the same device.
		return new DeviceInfo[] { new DeviceInfo("Janis MK3", "Janis Classic MK3"), new DeviceInfo("Janis MK3", "Janis Mini MK3") };
	}

	/// <summary>
	/// Connects to the device using the defined connection parameters.
	/// </summary>
	/// <param name="parameters">The connection parameters.</param>
	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			Connector.BaudRate = 9600;
			this.SetEncoding(866);
			// Code page 866 is the base encoding, and the Latvian custom encoding is layered on
			// top of it.
			customEnc = DriverBase.CustomEncoding.Latvian;
		}
		base.Connect(parameters);
	}
}
