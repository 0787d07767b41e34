/*
 * Scale add-in driver on TimedSerialDriverBase that publishes two boolean attributes, the integer
 * 9600 and one supported device. Through the base's overridable hooks it supplies frame start byte
 * 2, frame end byte 3 and a decoded weight pattern, which the base uses to cut and read frames.
 */
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;

[Extension("/Warehouse/Business/Drivers")]
sealed class CompactPrinterDriver : TimedSerialDriverBase, IAddinDriver
{
    public override SerializableDictionary<string, object> GetAttributes()
    {
        var args = new SerializableDictionary<string, object>();
        args.Add(StringDecoder.GetString(442650061), true);
        args.Add(StringDecoder.GetString(442650084), true);
        args.Add(StringDecoder.GetString(442650001), 9600);
        return args;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo(StringDecoder.GetString(442659043), StringDecoder.GetString(442658966))
        };
    }

    /// <summary>
    /// Frames start at byte 2 and end at byte 3; the weight is taken from the bytes in between.
    /// </summary>
    protected override byte GetFrameStartByte()
    {
        return 2;
    }

    protected override byte? GetFrameEndByte()
    {
        return 3;
    }

    /// <summary>
    /// The pattern is decoded again on every call rather than kept in a field.
    /// </summary>
    protected override string GetWeightPattern()
    {
        return StringDecoder.GetString(442658970);
    }
}
