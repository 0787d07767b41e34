/*
 * Add-in fiscal and precheck printer driver for one serial model, built on the licensed printer
 * base. Its attributes advertise the CL protocol and a speed of 115200, while Connect passes 9600
 * to SetBaudRate. Port, password and code page 1251 are set only while disconnected, and
 * base.Connect always runs.
 */
using Warehouse.Data;
using Warehouse.Business.Devices;
using Mono.Addins;
using Warehouse.Hardware;
using System.IO.Ports;
using Warehouse.Business;
using Warehouse.Business.Entities;

[Extension( "/Warehouse/Business/Drivers" )]
internal sealed class SerialPortDriver3 : LicensedPrinterDriver3<SerialDeviceConnector> {
    public SerialPortDriver3 ( )
    {
    }
    public override Warehouse.Data.SerializableDictionary<string, object> GetAttributes ( )
    {
        Warehouse.Data.SerializableDictionary<string, object> settings = new Warehouse.Data.SerializableDictionary<string, object>();
        settings.Add( "PrecheckPrinterDriver", true );
        settings.Add( "FiscalPrinterDriver", true );
        settings.Add( "FiscalPrinterProtocol", "CL" );
        settings.Add( "DevicePortName", true );
        settings.Add( "DevicePortSpeed", 115200 );
        settings.Add( "DevicePortParity", true );
        settings.Add( "DevicePortDataBits", true );
        return settings;
    }
    public override Warehouse.Business.Devices.DeviceInfo[] GetSupportedDevices ( )
    {
        return new Warehouse.Business.Devices.DeviceInfo[] {
            new Warehouse.Business.Devices.DeviceInfo( "NCR", "TRK120-K" )
        };
    }
    public override void Connect ( Warehouse.Business.Devices.ConnectParametersCollection cp )
    {
        // When already connected, only the base Connect runs with the given parameters.
        if (!Connector.IsConnected) {
            this.Connector.SetPortName( cp );
            this.Connector.SetBaudRate( cp, 9600 );
            this.SetPassword( cp );
            this.SetEncoding( 1251 );
        }
        base.Connect( cp );
    }
}
