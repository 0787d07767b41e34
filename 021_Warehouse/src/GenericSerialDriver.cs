/*
 * Registers through Mono.Addins as a driver extension on the timed serial base and supplies only
 * fixed device-specific values: attributes for a serial port at 19200 baud, one supported device
 * entry, a frame end byte of 3 and a weight pattern string.
 */
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class GenericSerialDriver : TimedSerialDriverBase, IAddinDriver
{
    public GenericSerialDriver()
    {
    }

    /// <summary>
    /// A fresh dictionary is built on every call, so callers may change it without affecting later
    /// calls.
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add("has-serial-port", true);
        attributes.Add("fiscal-has-serial-port", true);
        attributes.Add("fiscal-serial-baud", 19200);
        return attributes;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[1]
        {
            new DeviceInfo("Slovak Electronic Cash Register", "Obrarix")
        };
    }

    protected override byte? GetFrameEndByte()
    {
        return 3;
    }

    protected override string GetWeightPattern()
    {
        return "Slovakia";
    }
}
