using System.Collections.Generic;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

namespace Warehouse.Hardware
{
    /// <summary>
    /// A two-line VFD customer display of the CD5220 command set on a serial line: the text lines
    /// the drivers write, and the commands that follow ESC (0x1B), such as the clock.
    /// </summary>
    public abstract class CD5220DisplayEngine : DisplayBase<SerialDeviceConnector>
    {
        private HashSet<DeviceCommands> supportedCommands;
        protected int displayCharsPerLine = 20;

        /// <summary>The command bytes sent after ESC.</summary>
        protected enum CommandCodes : byte
        {
            /// <summary>ESC T h m sets the display's clock and shows it.</summary>
            SetTime = 0x54
        }

        public override int DisplayCharsPerLine => displayCharsPerLine;

        public override HashSet<DeviceCommands> SupportedCommands => supportedCommands ??= new HashSet<DeviceCommands>
        {
            DeviceCommands.DisplayUpperText,
            DeviceCommands.DisplayLowerText,
            DeviceCommands.ClearDisplay,
            DeviceCommands.DisplayShowDateTime
        };

        /// <summary>
        /// Sends ESC, the command and its data; nothing is sent while the display is not connected.
        /// </summary>
        protected void SendMessage (CommandCodes command, byte [] data)
        {
            if (!Connector.IsConnected)
                return;

            var message = new List<byte> { 0x1B, (byte) command };
            message.AddRange (data);
            Connector.SendMessage (message.ToArray ());
        }
    }
}
