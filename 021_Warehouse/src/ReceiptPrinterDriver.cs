/*
 * Drives a receipt printer through a COM object inherited from OleCashReceiptPrinter. It gives
 * default attributes and one supported device. Before connecting, it passes the IP address and
 * port to the COM object through late-bound calls.
 */
using System.Reflection;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Business.Devices;

[Extension("/Warehouse/Business/Drivers")]
sealed class ReceiptPrinterDriver : OleCashReceiptPrinter, IAddinDriver
{
	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object> {
			{ StringDecoder.GetString(442647688), true },
			{ StringDecoder.GetString(442647715), StringDecoder.GetString(442653654) },
			{ StringDecoder.GetString(442647081), true },
			{ StringDecoder.GetString(442647233), 4999 },
			{ StringDecoder.GetString(442648881), true },
			{ StringDecoder.GetString(442649046), false }
		};
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442653634)) };
	}

	protected override void ApplyConnectParameters(ConnectParametersCollection cp)
	{
		// The IPAddress entry must be a string and the Port entry a boxed int, or these casts
		// throw.
		string ipAddress = (string) cp[ConnectParameters.IPAddress];
		int port = (int) cp[ConnectParameters.Port];

		// Calls a COM method by name through reflection with the argument 1, before the address is
		// set in the next call.
		comObject.GetType().InvokeMember(StringDecoder.GetString(442653691), BindingFlags.InvokeMethod, null, comObject, new object[] { 1 });
		// The port is passed as ushort. The cast is unchecked by default, so only values from 0 to
		// 65535 keep their meaning.
		comObject.GetType().InvokeMember(StringDecoder.GetString(442653587), BindingFlags.InvokeMethod, null, comObject, new object[] { ipAddress, (ushort) port });
	}
}
