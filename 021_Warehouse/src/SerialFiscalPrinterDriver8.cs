/*
 * Configures a ClPrinterDriver over a serial connector. It reports its attributes and one
 * supported device, and sets 24-character text widths, with 19 for item names. On first connect it
 * applies the port, baud rate, password and encoding before the base Connect.
 */
using Warehouse.Business.Devices;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class SerialFiscalPrinterDriver8 : ClPrinterDriver<SerialDeviceConnector>, IAddinDriver
{
    public override SerializableDictionary<string, object> GetAttributes()
    {
        var attributes = new SerializableDictionary<string, object>();

        attributes.Add(StringDecoder.GetString(442650061), true);
        attributes.Add(StringDecoder.GetString(442648955), true);
        attributes.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
        attributes.Add(StringDecoder.GetString(442650084), true);
        attributes.Add(StringDecoder.GetString(442650001), 9600);
        attributes.Add(StringDecoder.GetString(442648881), true);
        attributes.Add(StringDecoder.GetString(442649046), true);

        return attributes;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442652370)),
        };
    }

    public override void Initialize()
    {
        // Widths are set before base.Initialize, the reverse of CodePageFiscalPrinterDriver. The
        // base initialization therefore sees these values, and anything it assigns afterwards
        // wins.
        fiscalTextCharsPerLine = 24;
        nonFiscalTextCharsPerLine = 24;
        itemNameCharsPerLine = 19;
        base.Initialize();
    }

    public override void Connect(ConnectParametersCollection connectParameters)
    {
        // Skipped on an open connector, so reconnecting keeps the current port, baud rate,
        // password and encoding.
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(connectParameters);
            Connector.SetBaudRate(connectParameters, 9600);
            SetPassword(connectParameters);
            SetEncoding(866);
        }
        base.Connect(connectParameters);
    }
}
