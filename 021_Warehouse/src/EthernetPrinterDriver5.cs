/*
 * Network receipt printer driver on LicensedPrinterBase with an Ethernet connector. The
 * constructor fixes the text width and SupportedCommands extends the base command set. Connect
 * takes the address and port from the parameters. PaperCut queries status, then sends an encoded
 * cut sequence.
 */
using System.Collections.Generic;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
sealed class EthernetPrinterDriver5 : LicensedPrinterBase<EthernetDeviceConnector>
{
    private HashSet<DeviceCommands> supportedCommands;

    public EthernetPrinterDriver5() : base()
    {
        // Set in the constructor, so the width holds before any connect.
        textCharsPerLine = 27;
    }

    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> retVal = new SerializableDictionary<string, object>();

        retVal.Add(StringDecoder.GetString(442647688), true);
        retVal.Add(StringDecoder.GetString(442647081), true);
        retVal.Add(StringDecoder.GetString(442647233), 23);
        retVal.Add(StringDecoder.GetString(442649046), true);

        return retVal;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new[] { new DeviceInfo(StringDecoder.GetString(442661311), StringDecoder.GetString(442661456)) };
    }

    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            if (supportedCommands == null)
            {
                // Copies the base set into a new one, so the five additions below don't change
                // what base.SupportedCommands returns; the copy is built once and reused.
                supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);

                supportedCommands.Add(DeviceCommands.GetStatus);
                supportedCommands.Add(DeviceCommands.CutPaper);
                supportedCommands.Add(DeviceCommands.OpenCashDrawer);
                supportedCommands.Add(DeviceCommands.PaidIn);
                supportedCommands.Add(DeviceCommands.PaidOut);
            }

            return supportedCommands;
        }
    }

    public override void Connect(ConnectParametersCollection parameters)
    {
        if (!Connector.IsConnected)
        {
            Connector.SetNetworkAddress(parameters);
            Connector.SetNetworkPort(parameters);
            // Encoding 1250 is fixed rather than read from the parameters.
            SetEncoding(1250);
        }
        base.Connect(parameters);
    }

    public override void PaperCut()
    {
        // GetStatus is one of the commands added above, so status is read before the cut bytes go
        // out.
        if (SupportedCommands.Contains(DeviceCommands.GetStatus))
        {
            GetStatus();
        }
        // The decoded command string is converted to bytes with defaultEnc before it is sent.
        SendMessage(defaultEnc.GetBytes(StringDecoder.GetString(442661455)));
    }
}
