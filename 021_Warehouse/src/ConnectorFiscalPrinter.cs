/*
 * Drives a cash receipt printer through a generic device connector. Opening a fiscal receipt
 * resets the balance, starts connector data logging and sends the last Z report and bill numbers
 * to the device, and initialization stops under one localization.
 */
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;

internal class ConnectorFiscalPrinter<T> : CashReceiptPrinterDriver2<T> where T : DeviceConnector, new()
{
    public override void OpenFiscal()
    {
        balance = 0;
        Connector.StartDataLogging();
        string lastZReportNum;
        string lastBillNum;
        GetSerialNumbers(out lastZReportNum, out lastBillNum);
        this.SendMessage(0x30, DeviceCommands.OpenFiscal,
            defaultEnc.GetBytes("Last Z: " + lastZReportNum + "\r\nLast Bill: " + lastBillNum));
    }

    public override void Initialize()
    {
        // Throws a locking failure before base initialization runs, so the device is never set up
        // under this localization.
        if (BusinessDomain.WorkflowManager.LocalizationCode == "bg-BG")
        {
            throw new HardwareErrorException(new ErrorState("error_LIC_GNOMPOSSOFTWARECASHAPI",
                HardwareErrorSeverity.LockingFailure), null);
        }
        base.Initialize();
    }
}
