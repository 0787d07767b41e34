
/*
 * Serial-port fiscal printer driver, registered as an add-in and built on
 * RestrictedFiscalPrinterDriver with a SerialDeviceConnector. It lists its default settings and
 * its one supported device, and applies connection settings before the base Connect.
 */
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

using Mono.Addins;

using Newtonsoft.Json;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialReceiptPrinterDriver4 : RestrictedFiscalPrinterDriver<SerialDeviceConnector>, Warehouse.Business.Devices.IAddinDriver
{
	public SerialReceiptPrinterDriver4 ()
	{
	}

	/// <summary>
	/// The defaults listed are COM1, 115200 baud and 1251 as the Ethernet port. The other
	/// attributes are flagged true.
	/// </summary>
	public override Warehouse.Data.SerializableDictionary<string, object> GetAttributes ()
	{
		var attributes = new Warehouse.Data.SerializableDictionary<string, object> ();

		attributes.Add (GuidStore.AttributeManufacturer, true);
		attributes.Add (GuidStore.AttributeModelCode, true);
		attributes.Add (GuidStore.AttributePortName, "COM1");
		attributes.Add (GuidStore.AttributeTextEncoding, true);
		attributes.Add (GuidStore.AttributeBaudRate, 115200);
		attributes.Add (GuidStore.AttributeEthernetAddress, true);
		attributes.Add (GuidStore.AttributeEthernetPort, 1251);
		attributes.Add (GuidStore.AttributeUsesCommand, true);
		attributes.Add (GuidStore.AttributeNotActive, true);
		attributes.Add (GuidStore.AttributeExpiringTime, true);

		return attributes;
	}

	public override Warehouse.Business.Devices.DeviceInfo[] GetSupportedDevices ()
	{
		return new Warehouse.Business.Devices.DeviceInfo[] {
			new Warehouse.Business.Devices.DeviceInfo(GuidStore.DeviceNameQuantumObrarix, GuidStore.AddInOwner)
		};
	}

	/// <summary>
	/// The port, baud rate, password, encoding from the parameters and line widths are applied only
	/// while disconnected. base.Connect runs in either case.
	/// </summary>
	public override void Connect (Warehouse.Business.Devices.ConnectParametersCollection parameters)
	{
		if (!Connector.IsConnected) {
			Connector.SetPortName (parameters);
			// 115200 is the fallback baud rate passed to the connector when the parameters give
			// none.
			Connector.SetBaudRate (parameters, 115200);

			SetPassword (parameters);
			SetEncoding (parameters);

			itemNameCharsPerLine = 42;
			fiscalTextCharsPerLine = 46;
			nonFiscalTextCharsPerLine = 46;
		}

		base.Connect (parameters);
	}
}
