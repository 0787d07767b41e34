/*
 * Registers a driver for two listed models that reuses the serial display driver and only changes
 * how it connects. Before the first connection it selects the Win1251 custom encoding, then leaves
 * the whole connection sequence to the base driver.
 */
using Warehouse.Business;
using Warehouse.Business.Devices;
using static Warehouse.Business.Devices.DriverBase;
using Warehouse.Business.Operations;
using Warehouse.Business.Resources;
using Warehouse.Data;
using Mono.Addins;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Extension(Path = "/Warehouse/Business/Drivers")]
internal sealed class CustomEncodingPrinterDriver : SerialDisplayDriver2
{
    public CustomEncodingPrinterDriver()
    {
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new[] { new DeviceInfo("Obrarix-ECR", "Obrarix E500"), new DeviceInfo("Obrarix-ECR", "Obrarix E500F") };
    }
    #region CashReceiptPrinterBase
    public override void Connect(ConnectParametersCollection connectParams)
    {
        if (!Connector.IsConnected)
        {
            customEnc = CustomEncoding.Win1251;
        }
        
        base.Connect(connectParams);
    }
    #endregion
}
