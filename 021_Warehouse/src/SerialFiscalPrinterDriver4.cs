/*
 * Registers a driver for four device models that runs on a serial connector and also serves as an
 * external display controller. Connect sets port name, baud rate, password and encoding only while
 * disconnected, then hands over to the base connect; Initialize widens the text and item-name
 * widths after the base setup.
 */
using Mono.Addins;
using Warehouse.Hardware;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Business.Licensing;

/// <summary>
/// FISCAL PRINTER - 5200 FP
/// </summary>
[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialFiscalPrinterDriver4
	: UsnFiscalDriver<SerialDeviceConnector>, IExternalDisplayController
{
	#region Constructors

	public SerialFiscalPrinterDriver4()
	{
	}

	#endregion

	#region IConnectableDevice implementation

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] {
			new DeviceInfo("HardwareManufacturer",
				"HardwareModelFP5200"),
			new DeviceInfo("HardwareManufacturer",
				"HardwareModelFP5200F"),
			new DeviceInfo("HardwareManufacturer",
				"HardwareModelFP5200BT"),
			new DeviceInfo("HardwareManufacturer",
				"HardwareModelFP5200FBT")
		};
	}

	public override void Initialize()
	{
		base.Initialize();

		// Set after base.Initialize, so these widths replace whatever it or the constructor set.
		nonFiscalTextCharsPerLine = 34;
		fiscalTextCharsPerLine = 34;
		itemNameCharsPerLine = 34;
	}

	public override void Connect(ConnectParametersCollection connectParameters)
	{
		// On an already open connector, the port settings are skipped and Connect goes straight to
		// the base.
		if (!this.Connector.IsConnected)
		{
			((SerialDeviceConnector)this.Connector).SetPortName(connectParameters);
			((SerialDeviceConnector)this.Connector).SetBaudRate(connectParameters,
				9600);
			SetPassword(connectParameters);
			SetEncoding(1251);
		}

		// Finally
		base.Connect(connectParameters);
	}

	/// <summary>
	/// Explicit interface implementation that returns the base class's DisplayCharsPerLine.
	/// </summary>
	int IExternalDisplayController.DisplayCharsPerLine
	{
		get { return base.DisplayCharsPerLine; }
	}

	#endregion
}
