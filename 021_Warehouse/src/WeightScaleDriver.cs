/*
 * Serial scale driver for two models. Frames start with byte 255 and hold at most 13 bytes, and
 * the weight is read as five packed decimal digits in grams. Connect forces 9600 baud into the
 * parameters, sets 8 data bits and no parity while disconnected, and then connects through the
 * base.
 */
using Warehouse.Data;
using Warehouse.Business.Devices;
using Mono.Addins;
using System.IO.Ports;

[Extension( "/Warehouse/Business/Drivers" )]
internal sealed class WeightScaleDriver : TimedSerialDriverBase, IAddinDriver {
    public WeightScaleDriver ( )
    {
    }
    public override Warehouse.Data.SerializableDictionary<string, object> GetAttributes ( )
    {
        return new Warehouse.Data.SerializableDictionary<string, object>() {
            {
                "PrecheckPrinterDriver", false
            }
        };
    }
    public override Warehouse.Business.Devices.DeviceInfo[] GetSupportedDevices ( )
    {
        return new Warehouse.Business.Devices.DeviceInfo[] {
            new Warehouse.Business.Devices.DeviceInfo( @"Mordor", @"GP-80-I" ),
            new Warehouse.Business.Devices.DeviceInfo( @"Mordor", @"G90I" )
        };
    }
    protected override byte GetFrameStartByte ( )
    {
        return 255;
    }
    protected override int GetMaxFrameLength ( )
    {
        return 13;
    }
    public override void Connect ( Warehouse.Business.Devices.ConnectParametersCollection cp )
    {
        // The rate is written into cp on every call, replacing any configured speed.
        cp[ ConnectParameters.BaudRate ] = 9600;
        if (!Connector.IsConnected) {
            this.Connector.DataBits = 8;
            this.Connector.Parity = System.IO.Ports.Parity.None;
        }
        base.Connect( cp );
    }
    protected override bool TryParseWeight ( byte[] bytes, out double amount )
    {
        // The low nibble of byte 1 is units and its high nibble tens; byte 2 gives hundreds and
        // thousands, and the low nibble of byte 3 ten-thousands. Bytes 45 23 01 (hex) give 12345
        // g, returned as 12.345. Byte 0 is not read, fewer than four bytes throws
        // IndexOutOfRangeException, and the result is always true.
        int grams = bytes[ 1 ] & 15;
        grams = grams + ( ( ( bytes[ 1 ] >> 4 ) & 15 ) * 10 );
        grams = grams + ( ( bytes[ 2 ] & 15 ) * 100 );
        grams = grams + ( ( ( bytes[ 2 ] >> 4 ) & 15 ) * 1000 );
        grams = grams + ( ( bytes[ 3 ] & 15 ) * 10000 );
        amount = grams / 1000.0;
        return true;
    }
}
