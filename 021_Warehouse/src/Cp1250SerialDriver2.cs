using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Hardware.Obrarix.Generic;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class Cp1250SerialDriver2 : FiscalPrinter, IAddinDriver
{
    private HashSet<DeviceCommands> cachedSupportedCommands;

    public Cp1250SerialDriver2()
    {
    }

    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add(StringDecoder.GetString(442650061), true);
        attributes.Add(StringDecoder.GetString(442656684), true);
        attributes.Add(StringDecoder.GetString(442654791), StringDecoder.GetString(442649926));
        attributes.Add(StringDecoder.GetString(442650084), true);
        attributes.Add(StringDecoder.GetString(442650001), 38400);
        attributes.Add(StringDecoder.GetString(442648881), true);
        attributes.Add(StringDecoder.GetString(442649046), true);
        return attributes;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442658486), StringDecoder.GetString(442658651)) };
    }

    public override HashSet<DeviceCommands> SupportedCommands {
        get {
            // Built once and cached; the counter, info and drawer commands are added to the base
            // fiscal printer set.
            if (cachedSupportedCommands == null) {
                cachedSupportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
                cachedSupportedCommands.Add(DeviceCommands.CashDrawerOpen);
                cachedSupportedCommands.Add(DeviceCommands.GetDateTime);
                cachedSupportedCommands.Add(DeviceCommands.GetSummaryCounters);
                cachedSupportedCommands.Add(DeviceCommands.GetOperatorCounters);
                cachedSupportedCommands.Add(DeviceCommands.GetFiscalReceiptNumbers);
                cachedSupportedCommands.Add(DeviceCommands.GetTaxes);
                cachedSupportedCommands.Add(DeviceCommands.GetDiagnostics);
                cachedSupportedCommands.Add(DeviceCommands.GetFooter);
                cachedSupportedCommands.Add(DeviceCommands.GetHeader);
                cachedSupportedCommands.Add(DeviceCommands.GetFiscalReceiptSummary);
                cachedSupportedCommands.Add(DeviceCommands.GetLegitimationsCountersInReceipt);
            }
            return cachedSupportedCommands;
        }
    }

    /// <summary>
    /// Address, break reset and text length are set before base.Initialize so the base class uses
    /// them.
    /// </summary>
    public override void Initialize()
    {
        DeviceAddress = 23;
        UseBreakReset = true;
        TextLength = 20;
        base.Initialize();
    }

    public override void Connect(ConnectParametersCollection cpc)
    {
        if (!this.Connector.IsConnected)
        {
            this.Connector.SetPortName(cpc);
            // 9600 is the fallback passed to SetBaudRate, while the attributes advertise 38400 as
            // the default.
            this.Connector.SetBaudRate(cpc, 9600);
            LoadStationNumber(cpc);
            // Codepage 1250 is forced here regardless of connect parameters.
            this.SetEncoding(1250);
        }

        base.Connect(cpc);
    }
}
