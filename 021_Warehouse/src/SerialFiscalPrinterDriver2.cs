/*
 * Registers the generic serial printer driver on LicensedPrinterDriver3. It extends the inherited
 * command set, sets 44-character lines after base initialization and maps tax groups to printer
 * codes. On first connection it configures port, baud rate, password and encoding 1251. Cancelling
 * compares the device's last document number with the stored one to decide whether a postponed
 * operation has to be printed.
 */
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Operations;
using Warehouse.Business.Resources;
using Warehouse.Data;
using Mono.Addins;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

/// <summary>
/// Declares the capabilities, text width and command set of the generic Obrarix printer.
/// </summary>
[Extension(Path = "/Warehouse/Business/Drivers")]
internal sealed class SerialFiscalPrinterDriver2 : LicensedPrinterDriver3<SerialDeviceConnector>, IExternalDisplayController
{
    #region Constructors
    public SerialFiscalPrinterDriver2()
    {
    }
    #endregion

    public override SerializableDictionary<string, object> GetAttributes()
    {
        var attributes = new SerializableDictionary<string, object>();
        //solo capabilities
        attributes.Add(SoloPrinter.CapSolo, true);
        attributes.Add(SoloPrinter.CapStatus, true);
        attributes.Add(SoloPrinter.CapDocStatus, "BKWNRT");
        attributes.Add(SoloPrinter.CapSaleBkps, true);
        attributes.Add(SoloPrinter.BaudRate, 115200);
        attributes.Add(SoloPrinter.CapReportInCents, true);
        attributes.Add(SoloPrinter.CapSaleVoucher, true);
        attributes.Add(SoloPrinter.CmdTimeout, 60);
        return attributes;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new[] { new DeviceInfo("Obrarix-ECR", "Obrarix printer") };
    }
    #region CashReceiptPrinterBase
    /// <summary>
    /// Built lazily on first read and then cached, so later changes to the base set are not picked
    /// up.
    /// </summary>
    private HashSet<DeviceCommands> supportedCommands = null;
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            if (supportedCommands == null)
            {
                // Copies the base set first so the added commands extend it rather than replace
                // it.
                supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);

                supportedCommands.Add(DeviceCommands.OpenCashdrawer);
                supportedCommands.Add(DeviceCommands.GetCurrentDateTime);
                supportedCommands.Add(DeviceCommands.ProgramTaxGroup);
                supportedCommands.Add(DeviceCommands.ProgramPaymentType);
                supportedCommands.Add(DeviceCommands.ProgramCommodity);
                supportedCommands.Add(DeviceCommands.ProgramHeaderLines);
                supportedCommands.Add(DeviceCommands.ReadNonFiscalMemoryReport);
                supportedCommands.Add(DeviceCommands.OpenFiscalO);
                supportedCommands.Add(DeviceCommands.GetOperationHistory);
                supportedCommands.Add(DeviceCommands.VACOnSale);
            }
            return supportedCommands;
        }
    }
    public override void Initialize()
    {
        base.Initialize();
        // Set after base.Initialize, so these widths and the two-decimal quantity limit replace
        // whatever the base initialization assigned.
        nonFiscalTextCharsPerLine = 44;
        fiscalTextCharsPerLine = 44;
        itemNameCharsPerLine = 44;
        maxItemQuantityDecimalDigits = 2;
    }

    public override void Connect(ConnectParametersCollection connectParams)
    {
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(connectParams);
            Connector.SetBaudRate(connectParams, 9600);
            SetPassword(connectParams);
            SetEncoding(1251);
        }

        base.Connect(connectParams);
    }

    public override void CancelFiscalOperation(out bool waitForClosing)
    {
        string documentIdentifier;
        GetLastDocumentNumber(out documentIdentifier);
        // A different number means the device has moved on to a newer document, which is only
        // recorded. The same number means the document is still pending: command 0x82 is sent, the
        // caller is told to wait for closing, and the stored number is refreshed.
        if (documentIdentifier != lastFiscalReceiptNumber)
        {
            waitForClosing = false;
            lastFiscalReceiptNumber = documentIdentifier;
        }
        else
        {
            SendMessage((byte)0x82, DeviceCommands.PrintPostponedOperation);
            waitForClosing = true;
            GetLastDocumentNumber(out lastFiscalReceiptNumber);
        }
    }

    protected override string TaxGroupToString(FiscalPrinterTaxGroup taxGroup)
    {
        switch (taxGroup)
        {
            case FiscalPrinterTaxGroup.A:
                return "A";
            case FiscalPrinterTaxGroup.B:
                return "B";
            case FiscalPrinterTaxGroup.C:
                return "C";
            case FiscalPrinterTaxGroup.Exempt:
                return "7";
            default:
                return "A";
        }
    }

    public override void SetOperation(Operation operation)
    {
        // Only the registration data of the operation is sent; base.SetOperation is not called.
        SendBulstatRegistration(operation);
    }

    /// <summary>
    /// Exposes the inherited display width through the interface.
    /// </summary>
    int IExternalDisplayController.DisplayCharsPerLine { get { return DisplayCharsPerLine; } }
    #endregion
}
