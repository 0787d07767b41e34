/*
 * Registers a wide-text serial printer driver. After base initialization it sets fiscal,
 * non-fiscal and item-name lines to 52 characters. While disconnected it configures port, baud
 * rate, password and encoding 1251 before the base connect.
 */
using Warehouse.Business.Devices;
using Mono.Addins;
using Warehouse.Hardware;

[Extension(Path = "/Warehouse/Business/Drivers")]
internal sealed class WideTextPrinterDriver : ConnectorFiscalPrinter<SerialDeviceConnector>, IExternalDisplayController
{
    public WideTextPrinterDriver()
    {
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new[] { new DeviceInfo("Obrarix-ECR", "Obrarix wide printer") };
    }

    public override void Initialize()
    {
        base.Initialize();
        nonFiscalTextCharsPerLine = 52;
        fiscalTextCharsPerLine = 52;
        itemNameCharsPerLine = 52;
    }

    public override void Connect(ConnectParametersCollection connectParams)
    {
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(connectParams);
            Connector.SetBaudRate(connectParams, 9600);
            SetPassword(connectParams);
            SetEncoding(1251);
        }

        base.Connect(connectParams);
    }

    /// <summary>
    /// Exposes the inherited display width through the external display interface.
    /// </summary>
    int IExternalDisplayController.DisplayCharsPerLine { get { return DisplayCharsPerLine; } }
}
