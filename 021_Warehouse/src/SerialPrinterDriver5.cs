/*
 * Add-in precheck printer driver for two serial models. It relies on the timed serial base and
 * supplies only its attributes and two framing values.
 */
using Warehouse.Data;
using Warehouse.Business.Devices;
using Mono.Addins;
using System;

[Extension( "/Warehouse/Business/Drivers" )]
internal sealed class SerialPrinterDriver5 : TimedSerialDriverBase, IAddinDriver {
    public SerialPrinterDriver5 ( )
    {
    }
    public override Warehouse.Data.SerializableDictionary<string, object> GetAttributes ( )
    {
        // The offered port speed is 9600, and the port name is marked as a needed setting.
        return new Warehouse.Data.SerializableDictionary<string, object>() {
            {
                "PrecheckPrinterDriver", true
            }, {
                "DevicePortName", true
            }, {
                "DevicePortSpeed", 9600
            }
        };
    }
    public override Warehouse.Business.Devices.DeviceInfo[] GetSupportedDevices ( )
    {
        return new Warehouse.Business.Devices.DeviceInfo[] {
            new Warehouse.Business.Devices.DeviceInfo( @"Saturn", @"GP-58130 III" ),
            new Warehouse.Business.Devices.DeviceInfo( @"Saturn", @"GP-58135 IV" )
        };
    }
    protected override System.Nullable<byte> GetFrameEndByte ( )
    {
        // Tells the base that a frame ends at byte value 10.
        return new System.Nullable<byte>( 10 );
    }
    protected override string GetWeightPattern ( )
    {
        // Supplies the text GS to the base as the weight pattern.
        return @"GS";
    }
}
