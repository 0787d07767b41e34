/*
 * Provides another serial fiscal printer add-in with the same connect steps as the 1251 init
 * driver but a narrower receipt layout. GetAttributes returns ten entries. Nine match that driver,
 * and the string-valued entry is different. GetSupportedDevices lists three models from one vendor
 * string. Initialize sets the widths and then calls the base. Connect configures the port,
 * password and encoding only when the connector is not yet connected.
 */
using Warehouse.Business.Devices;
using Warehouse.Data;
using Mono.Addins;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class Cp1251ThreePortDriver : FiscalPrinterBase3<SerialDeviceConnector>, IAddinDriver
{
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> data = new SerializableDictionary<string, object>();
        
        data.Add(StringDecoder.GetString(442650061), true);
        data.Add(StringDecoder.GetString(442648955), true);
        // This entry takes a different decoded value from the init driver, and every other key and
        // value here is the same.
        data.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442649926));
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
            new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442654470)),
            new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442654501)),
            new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442654656)),
        };
    }

    /// <summary>
    /// Item names wrap at 22 characters while fiscal and non-fiscal text use 36. These are set
    /// before base.Initialize so the base sees them.
    /// </summary>
    public override void Initialize()
    {
        itemNameCharsPerLine = 22;
        fiscalTextCharsPerLine = 36;
        nonFiscalTextCharsPerLine = 36;
        graphicalLogoWidth = 432;
        graphicalLogoHeight = 96;
        base.Initialize();
    }

    public override void Connect(ConnectParametersCollection _params)
    {
        // An already open connector keeps its port, baud rate, password and encoding. Only
        // base.Connect runs in that case.
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(_params);
            Connector.SetBaudRate(_params, 9600);
            SetPassword(_params);
            SetEncoding(_params);
        }
        base.Connect(_params);
    }
}
