/*
 * Narrows a generic fiscal printer to a reduced command set and a fixed way of opening a fiscal
 * receipt. The command set is copied from the base once and trimmed. Opening a receipt resets the
 * running totals and sends the device serial number. The three USN receipt openings are rejected,
 * and initialization is refused under the "sk" localization.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

internal class RestrictedFiscalPrinter<TConnector> : FiscalPrinterBase5<TConnector> where TConnector : DeviceConnector, new()
{
    private HashSet<DeviceCommands> supportedCommands;

    public RestrictedFiscalPrinter()
    {
    }

    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            // Built on first read from a copy of the base set minus three command codes, then
            // cached, so later reads return the same instance and ignore later base changes.
            if (supportedCommands == null)
            {
                supportedCommands = new HashSet<DeviceCommands>((IEnumerable<DeviceCommands>)base.SupportedCommands);
                supportedCommands.Remove((DeviceCommands)52);
                supportedCommands.Remove((DeviceCommands)53);
                supportedCommands.Remove((DeviceCommands)54);
            }
            return supportedCommands;
        }
    }

    public override void OpenFiscal()
    {
        // Balance and item count restart at zero for each receipt, and logging starts before the
        // serial-number query and the open message. With serial AB12 the payload is
        // "&&000&AB12,1,1,1,".
        balance = 0d;
        ItemCount = 0;
        ((DeviceConnector)((CashReceiptPrinterBase<TConnector>)this).Connector).StartDataLogging();
        string serialNumber, fiscalNumber;
        ((CashReceiptPrinterBase<TConnector>)this).GetSerialNumbers(out serialNumber, out fiscalNumber);
        SendMessage((byte)144, (DeviceCommands)51, defaultEnc.GetBytes("&&000&" + serialNumber + ",1,1,1,"));
    }

    public override void OpenFiscalUSNSale(string buyer)
    {
        throw new NotSupportedException();
    }

    public override void OpenFiscalUSNAnnul(string number, string storageNumber, DateTime date, string reason)
    {
        throw new NotSupportedException();
    }

    public override void OpenFiscalUSNReturn(string number, string storageNumber, DateTime date, string reason)
    {
        throw new NotSupportedException();
    }

    public override void Initialize()
    {
        // Under localization "sk" this throws before base.Initialize, so no initialization reaches
        // the device.
        if (BusinessDomain.WorkflowManager.LocalizationCode == "sk")
        {
            throw new HardwareErrorException(new ErrorState("It is forbidden to request status of FR or reset a FR Control Unit, until at least one receipt has been issued", (HardwareErrorSeverity)2), (Exception)null);
        }
        base.Initialize();
    }
}
