/*
 * Customer display driver on a serial connector, registered as an add-in under the drivers
 * extension path. It lists three supported device revisions, returns fixed default attributes, and
 * sets port and 9600 baud before connecting.
 */
#region Using directives

using Mono.Addins;

using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

#endregion

[Extension("/Warehouse/Business/Drivers")]
sealed class ExtendedSerialDriver: CustomerDisplayBase<SerialDeviceConnector>, IAddinDriver
{
	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo("ЭАМп-03", "EAMp rev 2.07.11 and above"),
			new DeviceInfo("ЭАМп-03", "EAMp rev 3.03.03"),
			new DeviceInfo("ЭАМп-03", "EAMp rev 3.04.01 and above")
		};
	}
	public override SerializableDictionary<string,object> GetAttributes ()
	{
		// The defaults returned are drawer management, opening the drawer after payment, 9600 baud
		// and VAT group letters.
		var attributes = new SerializableDictionary<string, object> ();

		attributes.Add (ATTRIBUTE_CASH_DRAWER_MANAGEMENT, true);
		attributes.Add (ATTRIBUTE_OPEN_DRAWER_AFTER_PAYMENT, true);
		attributes.Add (ATTRIBUTE_BAUD_RATE, 9600);
		attributes.Add (ATTRIBUTE_USES_VAT_GROUP_LETTERS, true);

		return attributes;
	}
	public override void Connect (ConnectParametersCollection parameters)
	{
		// Port and baud rate are applied only on a fresh connection, so an existing connection
		// keeps its settings.
		if (!Connector.IsConnected)
		{
			Connector.SetPortName (parameters);
			Connector.SetBaudRate (parameters, 9600);
		}

		base.Connect (parameters);
	}
}
