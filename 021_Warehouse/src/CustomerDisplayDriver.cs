/*
 * Add-in driver, registered under the business drivers extension path, for four serial
 * external-display models. It reuses the connector fiscal printer base and only adjusts line
 * widths and connection settings.
 */
using Warehouse.Data;
using Warehouse.Business.Devices;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Hardware;

[Extension( "/Warehouse/Business/Drivers" )]
internal sealed class CustomerDisplayDriver : ConnectorFiscalPrinter<SerialDeviceConnector>, IExternalDisplayController, IConnectableDevice, System.IDisposable {
    public CustomerDisplayDriver ( )
    {
    }
    public override Warehouse.Business.Devices.DeviceInfo[] GetSupportedDevices ( )
    {
        return new Warehouse.Business.Devices.DeviceInfo[] {
            new Warehouse.Business.Devices.DeviceInfo( @"NCR", @"5585" ),
            new Warehouse.Business.Devices.DeviceInfo( @"NCR", @"5684" ),
            new Warehouse.Business.Devices.DeviceInfo( @"NCR", @"7451 (Mono+Cairo)" ),
            new Warehouse.Business.Devices.DeviceInfo( @"NCR", @"7452 (Mono+Cairo)" )
        };
    }
    public override void Initialize ( )
    {
        base.Initialize();
        // These run after base.Initialize, so the 34-character widths replace any values the base
        // left for non-fiscal, fiscal and item-name text.
        nonFiscalTextCharsPerLine = 34;
        fiscalTextCharsPerLine = 34;
        itemNameCharsPerLine = 34;
    }
    public override void Connect ( Warehouse.Business.Devices.ConnectParametersCollection cp )
    {
        // Port, rate, password and code page 1251 are applied only while disconnected;
        // base.Connect is called in both cases.
        if (!Connector.IsConnected) {
            this.Connector.SetPortName( cp );
            // 9600 is passed to SetBaudRate together with the connect parameters.
            this.Connector.SetBaudRate( cp, 9600 );
            this.SetPassword( cp );
            this.SetEncoding( 1251 );
        }
        base.Connect( cp );
    }
    int Warehouse.Business.Devices.IExternalDisplayController.DisplayCharsPerLine
    {
        get {
            // The display interface's width is answered with the base class's DisplayCharsPerLine.
            return base.DisplayCharsPerLine;
        }
    }
}
