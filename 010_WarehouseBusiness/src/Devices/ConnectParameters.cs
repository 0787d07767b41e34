namespace Warehouse.Business.Devices
{
    /// <summary>
    /// The settings a device is connected with, the keys of a ConnectParametersCollection.
    /// </summary>
    public enum ConnectParameters
    {
        Port,
        BaudRate,
        DataBits,
        StopBits,
        Parity,
        NetworkAddress,
        NetworkPort,
        Password,
        DeviceLogicalAddress,
        IsCashBoxConnected,
        EncodingCodePage,
        /// <summary>The prefix a printer of the framed protocol puts before each command (FiscalPrinterBase).</summary>
        DeviceCommandPrefix
    }
}
