/*
 * Character display driver reached through a USB connector. It reports itself available only on
 * Windows, and Connect sets a fixed vendor id and a single product id before the base connect.
 */
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

sealed class UsbPrinterDriver : CharacterDisplayDriver<UsbDeviceConnector>, IAddinDriver
{
    public UsbPrinterDriver() : base() { }

    public override bool IsAvailable
    {
        get
        {
            // On any other platform the driver reports itself unavailable.
            return PlatformHelper.Platform == PlatformTypes.Windows;
        }
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new[]
        {
            new DeviceInfo(StringDecoder.GetString(442662206), StringDecoder.GetString(442662352))
        };
    }

    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> retVal = new SerializableDictionary<string, object>();

        retVal.Add(StringDecoder.GetString(442662390), true);
        retVal.Add(StringDecoder.GetString(442648881), true);

        return retVal;
    }

    public override void Connect(ConnectParametersCollection parameters)
    {
        if (!Connector.IsConnected)
        {
            Connector.SetVendorId(0x10C4);
            // Product ids are given as an array; this driver lists one.
            Connector.SetProductId(new[] { 60000 });
        }
        base.Connect(parameters);
    }
}
