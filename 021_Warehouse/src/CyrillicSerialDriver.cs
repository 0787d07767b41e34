using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

/// <summary>
/// Represents class for a serial fiscal printer driver using the 1251 code page
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class CyrillicSerialDriver : ExtendedFiscalPrinterBase<SerialDeviceConnector>, IAddinDriver
{
    #region Constructors & Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CyrillicSerialDriver"/> class.
    /// </summary>
    public CyrillicSerialDriver()
    {
    }

    #endregion


    #region Overrides

    /// <summary>
    /// Gets collection of supported devices.
    /// </summary>
    /// <returns>array of supported devices</returns>
    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo("Mini-FPT","Mini-FPT-GL")
        };
    }
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add("Serial", true);
        attributes.Add(StringDecoder.GetString(442650084), true);
        attributes.Add(StringDecoder.GetString(442650001), 9600);
        attributes.Add(StringDecoder.GetString(442656684), true);
        attributes.Add(StringDecoder.GetString(442649046), true);
        return attributes;
    }

    public override void Connect(ConnectParametersCollection connectParameters)
    {
        // Port, speed, password, encoding and line widths are set only on first connect. An
        // already open connector keeps its settings.
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(connectParameters);
            Connector.SetBaudRate(connectParameters, 9600);
            LoadPasswordParameter(connectParameters);
            // Text is encoded with code page 1251, and both fiscal and non-fiscal lines hold 46
            // characters.
            SetEncoding(1251);
            fiscalTextCharsPerLine = 46;
            nonFiscalTextCharsPerLine = 46;
        }
        base.Connect(connectParameters);
    }
    #endregion
}
