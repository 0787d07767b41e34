/*
 * Base for 20-column character displays that write text as raw bytes over a DeviceConnector. Each
 * text call pads or trims to 20 characters, prepends fixed control bytes for the target line and
 * converts the text with GetTextBytes. It then hands the buffer to SendBytes, which reconnects
 * when needed and retries with a wait between attempts.
 */
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

abstract class CharacterDisplayDriver<T> : DisplayBase<T>
    where T : DeviceConnector, new()
{
    HashSet<DeviceCommands> supported;

    public override int DisplayCharsPerLine
    {
        get { return 20; }
    }

    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            return supported ?? (supported = new HashSet<DeviceCommands>
            {
                DeviceCommands.DisplayLowerText,
                DeviceCommands.DisplayUpperText,
                DeviceCommands.DisplayClear
            });
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        DisplayClear();
        SendBytes(new byte[] { 0x1B, 0x74, 0x06 });
    }

    /// <summary>
    /// The encoding is set only while disconnected, so calling Connect on an open connector keeps
    /// the current one.
    /// </summary>
    public override void Connect(ConnectParametersCollection connectParameters)
    {
        if (!Connector.IsConnected)
            SetEncoding(866111);

        base.Connect(connectParameters);
    }

    public override void DisplayClear()
    {
        SendBytes(new byte[] { 0x0C });
    }

    public override void DisplayLowerText(string text)
    {
        text = text.PadOrTrimRight(20, ' ');

        // The same prefix as DisplayUpperText, plus one more byte.
        var buf = new List<byte>
        {
            0x0D, // \r
            0x0B, // VT
            0x0A
        };
        buf.AddRange(GetTextBytes(text));

        SendBytes(buf.ToArray());
    }

    public override void DisplayUpperText(string text)
    {
        text = text.PadOrTrimRight(20, ' ');

        var buf = new List<byte>
        {
            0x0D, // \r
            0x0B // VT
        };
        buf.AddRange(GetTextBytes(text));

        SendBytes(buf.ToArray());
    }

    void SendBytes(byte[] buf)
    {
        // Returns after the first successful send. If every attempt fails, or MaxSendRetries is
        // zero or less, the bytes are dropped without an error. A wait follows each failure,
        // including the last one.
        for (int i = 0; i < Connector.MaxSendRetries; i++)
        {
            if (!Connector.IsConnected)
                Connector.Connect();

            if (Connector.SendMessage(buf))
                return;

            System.Threading.Thread.Sleep(Connector.SendRetryWait);
        }
    }
}
