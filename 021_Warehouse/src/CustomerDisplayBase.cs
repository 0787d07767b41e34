using System.Collections.Generic;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

internal  abstract class CustomerDisplayBase<T>: DisplayBase<T> where T : DeviceConnector, new()
{
    private HashSet<DeviceCommands> _supportedCommands;
    protected CustomerDisplayBase()
    { }

    #region Properties

    /// <summary>
    /// Both lines are 20 characters wide, which matches the padding in DisplayUpperText and
    /// DisplayLowerText.
    /// </summary>
    public override int DisplayCharsPerLine { get { return 20; } }

    #endregion

    #region Private methods

    /// <summary>
    /// Sends messages to the device and retries specified times on trouble.
    /// </summary>
    /// <param name="message">Message bytes to sed</param>
    private void SendMessage(byte[] message)
    {
        // Tries up to MaxSendRetries times, reconnecting if needed and waiting SendRetryWait
        // between failures. If every try fails, the message is dropped without an error.
        for (int i = 0; i < Connector.MaxSendRetries; i++)
        {
            if (!Connector.IsConnected)
            {
                Connector.Connect();
            }

            if (Connector.SendMessage(message))
            {
                break;
            }

            System.Threading.Thread.Sleep(Connector.SendRetryWait);
        }
    }

    #endregion

    #region Overrides

    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            // The set is built once and reused, so callers share the same instance.
            return _supportedCommands ?? (_supportedCommands = new HashSet<DeviceCommands>()
                {
                    DeviceCommands.Item,
                    DeviceCommands.Qty,
                    DeviceCommands.Total
                });
        }
    }

    /// <summary>
    /// Initializes this device, while you must do it somewhere in your explicit overridden Connect method after Connector initialization.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        // The display is cleared first, then the 0x1B 0x74 6 command is sent, which must follow
        // base initialization.
        DisplayClear();
        SendMessage(new byte[] { 0x1B, 0x74, 6 });
    }
    public override void Connect(ConnectParametersCollection connectParameters)
    {
        if (!Connector.IsConnected)
        {
            SetEncoding(866111);
        }
        base.Connect(connectParameters);
    }
    /// <summary>
    /// Clears the display.
    /// </summary>
    public override void DisplayClear()
    {
        SendMessage(new byte[] { 0x0C });
    }
    /// <summary>
    /// Displays lower line with provided text.
    /// </summary>
    /// <param name="text"></param>
    public override void DisplayLowerText(string text)
    {
        // Text is padded or cut to exactly 20 characters so a shorter text fully overwrites the
        // previous line.
        text = Str.PadOrTrimRight(text, 20, ' ');
        // Control bytes position the cursor before the text; the extra 0x0A selects the lower
        // line.
        List<byte> arrayToSend = new List<byte> { 0x0D, 0x0B, 0x0A };
        arrayToSend.AddRange(GetTextBytes(text));
        SendMessage(arrayToSend.ToArray());
    }
    /// <summary>
    /// Displays upper line with provided text.
    /// </summary>
    /// <param name="text"></param>
    public override void DisplayUpperText(string text)
    {
        text = Str.PadOrTrimRight(text, 20, ' ');
        List<byte> arrayToSend = new List<byte> { 0x0D, 0x0B };
        arrayToSend.AddRange(GetTextBytes(text));
        SendMessage(arrayToSend.ToArray());
    }
    #endregion
}
