/*
 * Registers a customer display driver with Mono.Addins under the drivers path. It reports one
 * device and one attribute, and configures the serial port on connect.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;

namespace Warehouse.Hardware.Obrarix
{
[Extension("/Warehouse/Business/Drivers")]
public sealed class VFD600DGE : VFDDisplayBase, IAddinDriver
{
	#region Constructors

	public VFD600DGE()
	{
	}

	#endregion

	#region Public methods
	
	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object>
		{
			{StringDecoder.GetString(901873687), true}
		};
	}
	
	public override DeviceInfo[] GetSupportedDevices()
	{
return new DeviceInfo[]{ new DeviceInfo(StringDecoder.GetString(901877041)) };
	}
	
	/// <summary>
	/// The port name, 9600 baud and code page 866 are set only when the connector is not yet
	/// connected. base.Connect runs in either case.
	/// </summary>
	public override void Connect(ConnectParametersCollection parameters)
	{
if (!base.Connector.IsConnected)
{
base.Connector.SetPortName(parameters);
base.Connector.BaudRate = 9600;
SetEncoding(866);
customEnc = CustomEncoding.CyrillicCP866;
}
base.Connect(parameters);
	}

	#endregion
}
}
