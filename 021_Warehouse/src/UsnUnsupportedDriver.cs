/*
 * Adapts a fiscal printer driver whose USN sale, annul and return openings all throw
 * NotSupportedException. It also removes three commands from the inherited set and refuses to
 * initialize under the ua localization.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Business.Resources;
using Warehouse.Data;
using Mono.Addins;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Hardware.Obrarix;

internal class UsnUnsupportedDriver<T> : FiscalPrinterDriver<T> where T : DeviceConnector, new()
{
    #region Overriden Methods
    #region CashReceiptPrinterBase

    private HashSet<DeviceCommands> supportedCommands = null;
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            // Computed once from the base set and cached, so abort, feed and cut stay unsupported
            // for the driver's lifetime.
            if (supportedCommands == null)
            {
                supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);

                supportedCommands.Remove(DeviceCommands.AbortOpenedDocument);
                supportedCommands.Remove(DeviceCommands.FeedReceipt);
                supportedCommands.Remove(DeviceCommands.CutReceipt);
            }
            return supportedCommands;
        }
    }

    public override void OpenFiscalUSNSale(string uic)
    {
        throw new NotSupportedException();
    }

    public override void OpenFiscalUSNAnnul(string uic, string srcDocNumber, DateTime srcDocTime, string srcRegNumber)
    {
        throw new NotSupportedException();
    }

    public override void OpenFiscalUSNReturn(string uic, string srcDocNumber, DateTime srcDocTime, string srcRegNumber)
    {
        throw new NotSupportedException();
    }

    public override void Initialize()
    {
        // The check runs before base.Initialize, so under ua the base initialization never happens
        // and the error carries the Language state.
        if (BusinessDomain.WorkflowManager.LocalizationCode == "ua")
        {
            throw new HardwareErrorException(new ErrorState("Language", HardwareErrorSeverity.Error));
        }
        base.Initialize();
    }
    #endregion
    #endregion
}
