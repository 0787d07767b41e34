/*
 * Add-in driver for one serial precheck printer model that only opens the serial connector and
 * turns port failures into hardware errors. Its attributes offer a port name and a speed of 4800,
 * while Connect passes 9600 to SetBaudRate. Unlike the other drivers here, it calls no base
 * Connect.
 */
using Warehouse.Data;
using Warehouse.Business.Devices;
using Mono.Addins;
using Warehouse.Hardware;
using System.IO.Ports;

[Extension( "/Warehouse/Business/Drivers" )]
internal sealed class ErrorHandlingSerialDriver : DriverBase<SerialDeviceConnector>, IAddinDriver {
    public ErrorHandlingSerialDriver ( )
    {
    }
    public override Warehouse.Business.Devices.DeviceInfo[] GetSupportedDevices ( )
    {
        return new Warehouse.Business.Devices.DeviceInfo[] {
            new Warehouse.Business.Devices.DeviceInfo( @"POSTEK", @"WP638DT" )
        };
    }
    public override Warehouse.Data.SerializableDictionary<string, object> GetAttributes ( )
    {
        return new Warehouse.Data.SerializableDictionary<string, object>() {
            {
                "PrecheckPrinterDriver", true
            }, {
                "DevicePortName", true
            }, {
                "DevicePortSpeed", 4800
            }
        };
    }
    public override void Connect ( Warehouse.Business.Devices.ConnectParametersCollection cp )
    {
        // When the connector is already connected, the method does nothing.
        if (!Connector.IsConnected) {
            this.Connector.SetPortName( cp );
            this.Connector.SetBaudRate( cp, 9600 );
            try {
                try {
                    Connector.Connect();
                }
                catch (System.IO.IOException ex) {
                    // I/O failures and access denial on the port both become the same
                    // device-not-connected error at Error severity, with the original exception
                    // kept as the inner one.
                    throw new Warehouse.Business.Devices.HardwareErrorException( new Warehouse.Business.Devices.ErrorState( @"device-not-connected", Warehouse.Business.Devices.HardwareErrorSeverity.Error ), ex );
                }
                catch (System.UnauthorizedAccessException ex2) {
                    throw new Warehouse.Business.Devices.HardwareErrorException( new Warehouse.Business.Devices.ErrorState( @"device-not-connected", Warehouse.Business.Devices.HardwareErrorSeverity.Error ), ex2 );
                }
            }
            catch (System.Exception) {
                // Any exception from the block, including the wrapped ones just thrown, first
                // disconnects through the base, so the connector is not left partly open, and is
                // then rethrown unchanged.
                base.Disconnect();
                throw;
            }
        }
    }
}
