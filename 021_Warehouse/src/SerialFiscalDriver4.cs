/*
 * Serial fiscal-printer add-in driver on FiscalPrinterDriver5 that publishes its attributes and
 * one supported device. Connect applies port, baud rate, password parameter, Cyrillic code page
 * and 46-character fiscal and non-fiscal line widths only while the connector is disconnected,
 * then always calls base.Connect.
 */
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class SerialFiscalDriver4 : FiscalPrinterDriver5<SerialDeviceConnector>, IAddinDriver
{
    /// <summary>
    /// Returns a new dictionary on each call, with five boolean entries and the integer 9600.
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        var args = new SerializableDictionary<string, object>();
        args.Add(StringDecoder.GetString(442650061), true);
        args.Add(StringDecoder.GetString(442650084), true);
        args.Add(StringDecoder.GetString(442650001), 9600);
        args.Add(StringDecoder.GetString(442656684), true);
        args.Add(StringDecoder.GetString(442648881), true);
        args.Add(StringDecoder.GetString(442649046), true);
        return args;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo(StringDecoder.GetString(442662373), StringDecoder.GetString(442662308))
        };
    }

    public override void Connect(ConnectParametersCollection args)
    {
        if (!this.Connector.IsConnected)
        {
            this.Connector.SetPortName(args);
            this.Connector.SetBaudRate(args, 9600);
            this.LoadPasswordParameter(args);
            this.SetEncoding(1251); // Windows-1251 Cyrillic (Windows)
            // The widths are set here and not in Initialize, so they are applied only when
            // connecting from the disconnected state, before base.Connect runs.
            this.fiscalTextCharsPerLine = 46;
            this.nonFiscalTextCharsPerLine = 46;
        }

        base.Connect(args);
    }
}
