using System;
using System.Collections.Generic;
using System.Linq;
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
        protected int dotsPerLine = 384;

        /// <summary>The dots of a line of the printer's pictures.</summary>
        public int DotsPerLine
        {
            get => dotsPerLine;
            set => dotsPerLine = value;
        }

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
        /// Sends the message and reads the number of bytes the answer has into receivedMessage.
        /// </summary>
        protected void SendMessageWithAnswer (int answerLength, byte [] message)
        {
            lock (syncRoot) {
                SendMessage (message);
                receivedMessage = new byte [answerLength];
                try {
                    for (int i = 0; i < answerLength; i++)
                        receivedMessage [i] = Connector.ReceiveByte ();
                } catch (TimeoutException) {
                    lastErrorState.SetError (ERR_NO_RESPONSE);
                    throw new HardwareErrorException (lastErrorState);
                }
            }
        }

        protected byte [] receivedMessage = new byte [0];

        protected DriverBase.TextAlign currentAlignment;

        /// <summary>
        /// ESC a n aligns the lines that follow to the left (0), the centre (1) or the right (2).
        /// </summary>
        public void SetAlignment (DriverBase.TextAlign align)
        {
            currentAlignment = align;
            SendMessage (new byte [] { 0x1B, 0x61, (byte) align });
        }

        /// <summary>
        /// LF prints what is in the buffer and feeds one line.
        /// </summary>
        public virtual void PaperFeed ()
        {
            SendMessage (new byte [] { 0x0A });
        }

        /// <summary>
        /// GS v 0 prints a raster picture: <paramref name="data"/> holds its rows from the top, each
        /// (width + 7) / 8 bytes with the leftmost dot in the highest bit. A picture with no rows
        /// prints nothing. The printer prints at its own density, so <paramref name="density"/> is
        /// not sent.
        /// </summary>
        public void PrintBitmap (byte [] data, int width, int height, int density)
        {
            int rowBytes = (width + 7) / 8;
            if (height <= 0 || rowBytes <= 0 || data == null || data.Length < rowBytes * height)
                return;

            var message = new List<byte> { 0x1D, 0x76, 0x30, 0, (byte) rowBytes, (byte) (rowBytes >> 8), (byte) height, (byte) (height >> 8) };
            message.AddRange (data.Take (rowBytes * height));
            SendMessage (message.ToArray ());
        }

        /// <summary>
        /// Prints a picture given as one bit a dot, row after row, <paramref name="width"/> bits a
        /// row: a set bit is paper, a clear one a printed dot; the rows are
        /// <paramref name="lineDots"/> dots wide on paper.
        /// </summary>
        public void PrintBitmap (System.Collections.BitArray dots, int width, int height, int lineDots)
        {
            int rowBytes = (lineDots + 7) / 8;
            var data = new byte [rowBytes * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < Math.Min (width, lineDots); x++)
                    if (!dots [y * width + x])
                        data [y * rowBytes + x / 8] |= (byte) (0x80 >> (x % 8));
            PrintBitmap (data, lineDots, height, 0);
        }

        /// <summary>
        /// GS k prints the barcode (EAN-13, EAN-8, else CODE128 in its code set B), with its text
        /// under it when <paramref name="printCode"/> (GS H 2).
        /// </summary>
        public virtual void PrintBarcode (BarcodeType type, string code, bool printCode)
        {
            byte kind = type == BarcodeType.EAN13 ? (byte) 67 : type == BarcodeType.EAN8 ? (byte) 68 : (byte) 73;
            byte [] text = GetTextBytes (kind == 73 ? "{B" + code : code);
            var message = new List<byte> { 0x1D, 0x48, (byte) (printCode ? 2 : 0), 0x1D, 0x6B, kind, (byte) text.Length };
            message.AddRange (text);
            SendMessage (message.ToArray ());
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
        /// A QR code needs the printer's own command set: drivers that have one override this.
        /// </summary>
        public virtual void PrintQRCode (string code)
        {
            throw new NotSupportedException ();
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
