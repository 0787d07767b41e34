/*
 * Registers a narrow-text serial printer driver. It advertises solo-printer capabilities and sets
 * 20-character lines before base initialization. On first connection it configures port, baud
 * rate, password and encoding 866, then hands over to the base connect.
 */
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Business.Resources;
using Warehouse.Data;
using Mono.Addins;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using static Warehouse.Business.Devices.DriverBase;

[Extension(Path = "/Warehouse/Business/Drivers")]
internal sealed class NarrowTextPrinterDriver : ClPrinterDriver<SerialDeviceConnector>, IAddinDriver
{
    public NarrowTextPrinterDriver()
    {
    }
    public override SerializableDictionary<string, object> GetAttributes()
    {
        var attributes = new SerializableDictionary<string, object>();

        //solo capabilities
        attributes.Add(SoloPrinter.CapSolo, true);
        attributes.Add(SoloPrinter.CapStatus, true);
        attributes.Add(SoloPrinter.CapDocStatus, "BKWNRT");
        attributes.Add(SoloPrinter.CapSaleBkps, true);
        attributes.Add(SoloPrinter.BaudRate, 9600);
        attributes.Add(SoloPrinter.CapReportInCents, true);
        attributes.Add(SoloPrinter.CapSaleVoucher, true);

        return attributes;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new[] { new DeviceInfo("Obrarix-ECR", CashReceiptPrinterBase<SerialDeviceConnector>.WorkingModeDescription) };
    }

    public override void Initialize()
    {
        // Item names get one character less than the 20-character text lines. These are set before
        // base.Initialize, so the base runs with them already in place.
        fiscalTextCharsPerLine = nonFiscalTextCharsPerLine = 20;
        itemNameCharsPerLine = 19;
        base.Initialize();
    }

    public override void Connect(ConnectParametersCollection connectParams)
    {
        // Port settings are applied only while disconnected, so calling Connect on an open
        // connection goes straight to the base.
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(connectParams);
            Connector.SetBaudRate(connectParams, 9600);
            SetPassword(connectParams);
            SetEncoding(866);
        }

        base.Connect(connectParams);
    }
}
