using System;
using System.Collections.Generic;
using Warehouse.Business.Devices;
using Warehouse.Data;

namespace Warehouse.Hardware.Drivers
{
    /// <summary>
    /// A printer that takes ESC/POS commands over a connector of type T: text lines of
    /// textCharsPerLine characters, paper feed and cut, and the printer status byte. Every driver on
    /// it is an add-in driver, whether or not its own declaration names IAddinDriver.
    /// </summary>
    public abstract class EscPOSPrinter<T> : DriverBase<T>, IAddinDriver where T : DeviceConnector, new ()
    {
        private HashSet<DeviceCommands> supportedCommands;
        protected int textCharsPerLine = 42;

        public int TextCharsPerLine => textCharsPerLine;

        public override HashSet<DeviceCommands> SupportedCommands => supportedCommands ??= new HashSet<DeviceCommands>
        {
            DeviceCommands.KitchenPrintFreeText,
            DeviceCommands.KitchenPaperCut
        };

        /// <summary>
        /// ESC @ puts the printer back to its power-on settings.
        /// </summary>
        public override void Initialize ()
        {
            SendMessage (new byte [] { 0x1B, 0x40 });
        }

        protected void SendMessage (byte [] message)
        {
            lock (syncRoot) {
                if (!Connector.IsConnected)
                    Connector.Connect ();

                if (!Connector.SendMessage (message))
                    throw new HardwareErrorException (new ErrorState (ERR_NO_RESPONSE, HardwareErrorSeverity.Error));
            }
        }

        /// <summary>
        /// Each line of the text is printed and ends with a line feed.
        /// </summary>
        public virtual void PrintFreeText (string text)
        {
            SendMessage (GetTextBytes (text.TrimEnd ('\n') + "\n"));
        }

        /// <summary>
        /// ESC d n prints what is in the buffer and feeds n lines.
        /// </summary>
        public virtual void PaperFeed (int lines)
        {
            SendMessage (new byte [] { 0x1B, 0x64, (byte) Math.Max (0, Math.Min (lines, 255)) });
        }

        /// <summary>
        /// GS V 1 feeds to the cutter and cuts the paper partially.
        /// </summary>
        public virtual void PaperCut ()
        {
            SendMessage (new byte [] { 0x1D, 0x56, 0x01 });
        }

        /// <summary>
        /// DLE EOT 1 asks for the printer status byte; bit 3 set means the printer is off line.
        /// </summary>
        public virtual void GetStatus ()
        {
            lock (syncRoot) {
                lastErrorState.Clear ();
                SendMessage (new byte [] { 0x10, 0x04, 0x01 });
                byte status;
                try {
                    status = Connector.ReceiveByte ();
                } catch (TimeoutException) {
                    lastErrorState.SetError (ERR_NO_RESPONSE);
                    throw new HardwareErrorException (lastErrorState);
                }

                if ((status & 0x08) != 0) {
                    lastErrorState.SetError (ERR_OFF_LINE);
                    throw new HardwareErrorException (lastErrorState);
                }
            }
        }

        private const string ERR_NO_RESPONSE = "The printer does not respond.";
        private const string ERR_OFF_LINE = "The printer is off line.";
    }
}
