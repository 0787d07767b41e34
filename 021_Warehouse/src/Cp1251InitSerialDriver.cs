/*
 * Registers a serial fiscal printer driver as an add-in and tells the host what it can do.
 * GetAttributes and GetSupportedDevices report fixed capability data. Initialize sets the receipt
 * layout widths before the base class starts. Connect sets up the serial port, password and
 * encoding only while no link is open, and then passes control to the base class.
 */
using Warehouse.Business.Devices;
using Warehouse.Data;
using Mono.Addins;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class Cp1251InitSerialDriver : FiscalPrinterBase3<SerialDeviceConnector>, IAddinDriver
{
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> data = new SerializableDictionary<string, object>();
        // Each call builds a new dictionary. Most entries are boolean flags, one entry carries a
        // string, and two carry the integers 115200 and 1251.
        data.Add(StringDecoder.GetString(442650061), true);
        data.Add(StringDecoder.GetString(442648955), true);
        data.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
        data.Add(StringDecoder.GetString(442650084), true);
        data.Add(StringDecoder.GetString(442650001), 115200);
        data.Add(StringDecoder.GetString(442647933), true);
        data.Add(StringDecoder.GetString(442647913), 1251);
        data.Add(StringDecoder.GetString(442648881), true);
        data.Add(StringDecoder.GetString(442651936), true);
        data.Add(StringDecoder.GetString(442649046), true);
        return data;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[] {
            new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442656522)),
            new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442656555)),
        };
    }
    /// <summary>
    /// The width fields are assigned before base.Initialize runs, so any use of them inside the
    /// base sees 46, 46 and 72 and the 432 by 96 logo size.
    /// </summary>
    public override void Initialize()
    {
        this.fiscalTextCharsPerLine = 46;
        this.nonFiscalTextCharsPerLine = 46;
        this.itemNameCharsPerLine = 72;
        graphicalLogoWidth = 432;
        graphicalLogoHeight = 96;
        base.Initialize();
    }

    public override void Connect(ConnectParametersCollection _params)
    {
        // The port settings are applied only while the connector is closed, so calling Connect
        // again on an open link keeps its current settings. base.Connect still runs in both cases.
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(_params);
            // SetBaudRate receives 9600 together with the connect parameters.
            Connector.SetBaudRate(_params, 9600);
            SetPassword(_params);
            SetEncoding(_params);
        }
        base.Connect(_params);
    }
}
