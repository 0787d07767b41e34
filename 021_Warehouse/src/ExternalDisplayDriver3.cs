/*
 * Add-in driver on UsnFiscalDriver over a serial connector that also acts as an external display
 * controller. Initialize sets all three text widths to 52. Connect sets port, baud rate, password
 * and code page only while the connector is disconnected, then calls base.Connect.
 */
using System;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class ExternalDisplayDriver3 : UsnFiscalDriver<SerialDeviceConnector>, IExternalDisplayController, IConnectableDevice, IDisposable
{
    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo(StringDecoder.GetString(442661311), StringDecoder.GetString(442661814))
        };
    }

    public override void Initialize()
    {
        base.Initialize();
        // Runs after base.Initialize, so the 52-character widths replace whatever the base
        // assigned.
        this.nonFiscalTextCharsPerLine = this.fiscalTextCharsPerLine = 52;
        this.itemNameCharsPerLine = 52;
    }

    public override void Connect(ConnectParametersCollection args)
    {
        if (!this.Connector.IsConnected)
        {
            this.Connector.SetPortName(args);
            this.Connector.SetBaudRate(args, 9600);
            this.SetPassword(args);
            this.SetEncoding(1251); // Windows-1251 Cyrillic (Windows)
        }

        base.Connect(args);
    }

    /// <summary>
    /// Explicit interface member: it reports the base DisplayCharsPerLine, not the 52-character
    /// widths set in Initialize.
    /// </summary>
    int IExternalDisplayController.DisplayCharsPerLine
    {
        get { return base.DisplayCharsPerLine; }
    }
}
