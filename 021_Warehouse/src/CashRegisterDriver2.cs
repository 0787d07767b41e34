/*
 * Serial fiscal-printer add-in driver built on FiscalPrinter. It publishes a fixed attribute set
 * and one supported device, and it widens the base command set with model-specific commands.
 * Initialize sets the device address, break reset and text width before the base initialization
 * runs. Connect sets port, baud rate, station number and code page only while the connector is
 * disconnected, and hands over to base.Connect in every case.
 */
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;

[Extension("/Warehouse/Business/Drivers")]
sealed class CashRegisterDriver2 : FiscalPrinter, IAddinDriver
{
    private HashSet<DeviceCommands> supportedCommands;

    /// <summary>
    /// Builds a new dictionary on each call, holding five boolean entries, one decoded string value
    /// and the integer 38400.
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        var args = new SerializableDictionary<string, object>();
        args.Add(StringDecoder.GetString(442650061), true);
        args.Add(StringDecoder.GetString(442656684), true);
        args.Add(StringDecoder.GetString(442654791), StringDecoder.GetString(442649926));
        args.Add(StringDecoder.GetString(442650084), true);
        args.Add(StringDecoder.GetString(442650001), 38400);
        args.Add(StringDecoder.GetString(442648881), true);
        args.Add(StringDecoder.GetString(442649046), true);
        return args;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo []
        {
            new DeviceInfo(StringDecoder.GetString(442658486), StringDecoder.GetString(442658474))
        };
    }

    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            // Built lazily on first read. Passing base.SupportedCommands to the HashSet
            // constructor copies it, so adding this model's commands leaves the base collection
            // untouched. Later reads return this same instance, so anything added to it by a
            // caller is visible to every later reader.
            if (this.supportedCommands == null)
            {
                this.supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
                this.supportedCommands.Add((DeviceCommands)4);
                this.supportedCommands.Add((DeviceCommands)49);
                this.supportedCommands.Add((DeviceCommands)51);
                this.supportedCommands.Add((DeviceCommands)55);
                this.supportedCommands.Add((DeviceCommands)57);
                this.supportedCommands.Add((DeviceCommands)58);
                this.supportedCommands.Add((DeviceCommands)60);
                this.supportedCommands.Add((DeviceCommands)73);
                this.supportedCommands.Add((DeviceCommands)76);
                this.supportedCommands.Add((DeviceCommands)78);
                this.supportedCommands.Add((DeviceCommands)79);
            }
            return this.supportedCommands;
        }
    }

    public override void Initialize()
    {
        // These values are assigned before base.Initialize is called, so they are already in place
        // when the base runs.
        this.DeviceAddress = 30;
        this.UseBreakReset = true;
        this.TextLength = 24;
        base.Initialize();
    }

    public override void Connect(ConnectParametersCollection args)
    {
        // Configuration is applied only from the disconnected state. Calling Connect on an open
        // connector leaves port, station number and encoding as they were, but base.Connect still
        // runs.
        if (!this.Connector.IsConnected)
        {
            this.Connector.SetPortName(args);
            this.Connector.SetBaudRate(args, 9600);
            this.LoadStationNumber(args);
            this.SetEncoding(1250); // Windows-1250 Central European (Windows)
        }

        base.Connect(args);
    }
}
