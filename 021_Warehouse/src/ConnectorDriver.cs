/*
 * Abstract base for printer drivers built on one connector type; it passes that type as both
 * generic arguments of the base driver and needs a parameterless connector.
 */
using Warehouse.Business.Devices;

internal abstract class ConnectorDriver<TConnector> : CashReceiptPrinterDriver3<TConnector, TConnector> where TConnector : DeviceConnector, new() {
    internal ConnectorDriver ( IDeviceSession<TConnector> session ) : base( session )
    {
    }
}
