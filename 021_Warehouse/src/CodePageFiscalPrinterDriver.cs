/*
 * Configures a SerialFiscalPrinterDriver3 variant. It reports its attribute set and a single
 * supported device, and fixes all three line widths at 32 characters. On first connect it sets the
 * port, baud rate, password and encodings before the base Connect runs.
 */
using Warehouse.Business.Devices;
using Mono.Addins;
using Warehouse.Data;

[Extension("/Warehouse/Business/Drivers")]
sealed class CodePageFiscalPrinterDriver : SerialFiscalPrinterDriver3
{
    public override SerializableDictionary<string, object> GetAttributes()
    {
        var attributes = new SerializableDictionary<string, object>();

        attributes.Add(StringDecoder.GetString(442650061), true);
        attributes.Add(StringDecoder.GetString(442648955), true);
        attributes.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442649926));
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
            new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442651263)),
        };
    }

    public override void Initialize()
    {
        base.Initialize();
        // Set after base.Initialize, so these 32-character widths replace whatever the base
        // assigned.
        nonFiscalTextCharsPerLine = 32;
        fiscalTextCharsPerLine = 32;
        itemNameCharsPerLine = 32;
    }

    public override void Connect(ConnectParametersCollection connectParameters)
    {
        // Port, baud rate, password and encoding are applied only while disconnected. customEnc is
        // assigned in the same step as SetEncoding.
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(connectParameters);
            Connector.SetBaudRate(connectParameters, 9600);
            SetPassword(connectParameters);
            SetEncoding(1251);
            customEnc = CustomEncoding.WINDOWS1251;
        }
        base.Connect(connectParameters);
    }
}
