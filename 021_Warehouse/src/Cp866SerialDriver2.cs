/*
 * Receipt printer driver on ReceiptPrinterDriver2 that advertises three device entries and a fixed
 * set of nine commands. Connect takes only the port name from the parameters; speed and encoding
 * are fixed before the base connect runs.
 */
using System.Collections.Generic;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
sealed class Cp866SerialDriver2 : ReceiptPrinterDriver2, IAddinDriver
{
    /// <summary>
    /// Built on the first read of SupportedCommands and reused afterwards.
    /// </summary>
    private HashSet<DeviceCommands> supportedCommands;

    public Cp866SerialDriver2() : base()
    { }

    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> retVal = new SerializableDictionary<string, object>();

        retVal.Add(StringDecoder.GetString(442650061), true);
        retVal.Add(StringDecoder.GetString(442648881), true);
        retVal.Add(StringDecoder.GetString(442649046), true);

        return retVal;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new[]
        {
            new DeviceInfo(StringDecoder.GetString(442685674), StringDecoder.GetString(442685568)),
            new DeviceInfo(StringDecoder.GetString(442685674), StringDecoder.GetString(442685620)),
            new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442685624))
        };
    }

    /// <summary>
    /// Creates the set lazily, once; every later call returns the same instance, so a caller that
    /// adds or removes commands changes what this driver reports from then on.
    /// </summary>
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            if (supportedCommands == null)
            {
                supportedCommands = new HashSet<DeviceCommands>
                {
                    DeviceCommands.OpenFiscal,
                    DeviceCommands.AddItem,
                    DeviceCommands.Payment,
                    DeviceCommands.CloseFiscal,
                    DeviceCommands.Subtotal,
                    DeviceCommands.OpenNonFiscal,
                    DeviceCommands.CloseNonFiscal,
                    DeviceCommands.PrintTextNonFiscal,
                    DeviceCommands.PrintDuplicate
                };
            }

            return supportedCommands;
        }
    }

    public override void Connect(ConnectParametersCollection parameters)
    {
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(parameters);
            // Assigned directly, so any speed in the parameters is ignored.
            Connector.BaudRate = 9600;
            // Encoding 866 is fixed here, whatever the parameters say.
            SetEncoding(866);
        }
        // Runs even when already connected, and in that case the earlier settings are left as they
        // were.
        base.Connect(parameters);
    }
}
