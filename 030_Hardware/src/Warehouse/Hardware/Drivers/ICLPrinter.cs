using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Warehouse.Business.Devices;
using Warehouse.Data;

namespace Warehouse.Hardware.Drivers
{
    /// <summary>
    /// Fiscal printers that speak the framed protocol with numbered commands. The host sends
    /// 01 LEN SEQ CMD data 05 BCC 03 and the printer answers 01 LEN SEQ CMD data 04 status(6) 05 BCC 03;
    /// LEN is 0x20 plus the bytes from LEN to 05, BCC the sum of those bytes as four nibbles plus 0x30.
    /// While it works the printer sends 16 (SYN); 15 (NAK) asks for the frame again with the same SEQ.
    /// Arguments and replies are text fields split by commas; the models differ in their fields and
    /// override the commands, the framing or the status.
    /// </summary>
    public abstract class ICLPrinter<T> : CashReceiptPrinterBase<T> where T : DeviceConnector, new ()
    {
        public enum CommandCodes : byte
        {
            FiscalMemoryReportByNumbers = 0x49,
            FiscalMemoryShortReportByNumbers = 0x5F
        }

        private const byte FRAME_START = 0x01;
        private const byte FRAME_END = 0x03;
        private const byte STATUS_START = 0x04;
        private const byte DATA_END = 0x05;
        private const byte NAK = 0x15;
        private const byte SYN = 0x16;
        private const int STATUS_LENGTH = 6;

        protected int frameSeqNumber = 0x20;
        protected int receivedCommand;
        protected byte [] receivedArguments = new byte [0];
        protected double balance;
        protected string operatorPassword = "0000";
        protected string password = "0000";
        protected int itemNameCharsPerLine = 32;
        protected int textCharsPerLine = 32;
        protected string priceDecimalSeparator = ".";
        protected string quantityDecimalSeparator = ".";
        protected double maxItemPrice = 9999999.99;
        protected double maxItemQuantity = 99999.999;
        protected string lastFiscalReceiptNumber = string.Empty;

        /// <summary>The amount still due on the open receipt: the items added less the payments.</summary>
        public double Balance
        {
            get { return balance; }
            set { balance = value; }
        }

        public int TextCharsPerLine => textCharsPerLine;

        /// <summary>The items added to the open receipt.</summary>
        public int ItemCount { get; protected set; }

        public virtual int DisplayCharsPerLine => 20;

        public override HashSet<DeviceCommands> SupportedCommands => new HashSet<DeviceCommands> {
            DeviceCommands.OpenFiscal, DeviceCommands.AddItem, DeviceCommands.SubTotal, DeviceCommands.Payment,
            DeviceCommands.CloseFiscal, DeviceCommands.PrintTextFiscal, DeviceCommands.OpenNonFiscal,
            DeviceCommands.PrintTextNonFiscal, DeviceCommands.CloseNonFiscal, DeviceCommands.CancelFiscalOperation,
            DeviceCommands.SetDateTime, DeviceCommands.GetDateTime, DeviceCommands.RegisterCash, DeviceCommands.GetStatus,
            DeviceCommands.GetFiscalReceiptStatus, DeviceCommands.GetSerialNumbers, DeviceCommands.GetVATRatesInfo,
            DeviceCommands.DailyXReport, DeviceCommands.DailyZReport, DeviceCommands.PrintDuplicate,
            DeviceCommands.PaperFeed, DeviceCommands.PaperCut, DeviceCommands.OpenCashDrawer,
            DeviceCommands.DetailFMReportByNumbers, DeviceCommands.ShortFMReportByNumbers,
            DeviceCommands.DetailFMReportByDates, DeviceCommands.ShortFMReportByDates
        };

        /// <summary>Takes the operator password from the connection parameters, when they have one.</summary>
        protected void SetPassword (ConnectParametersCollection parameters)
        {
            if (parameters.TryGetValue (ConnectParameters.Password, out object value) && value != null)
                password = operatorPassword = value.ToString ();
        }

        /// <summary>Adds an item's quantity times its price, less its discount percent, to the balance.</summary>
        public static void IncrementBalance (double quantity, double price, double discount, ref double balance)
        {
            balance += Math.Round (quantity * price * (100 - discount) / 100, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Loads the picture in <paramref name="fileName"/> as the printer's logo of <paramref name="width"/> by <paramref name="height"/>
        /// dots: a row at a time (command 0x73), as the row's number, a separator and hex digits of four dots each (a dark dot is a set bit,
        /// the leftmost dot the highest), the picture centred in the row. <paramref name="columns"/> is the digits of a row and
        /// <paramref name="rows"/> the rows sent. A picture that cannot be read or is larger than the logo is a device error.
        /// </summary>
        public void SetGraphicalLogoBitmap (int width, int height, Encoding encoding, string fileName, out int columns, out int rows)
        {
            Gdk.Pixbuf picture;
            try {
                picture = new Gdk.Pixbuf (fileName);
            } catch (GLib.GException ex) {
                throw new HardwareErrorException (new ErrorState (ex.Message, HardwareErrorSeverity.Error) { DeviceCommand = DeviceCommands.SetGraphicalLogoBitmap }, ex);
            }
            using (picture) {
                if (picture.Width > width || picture.Height > height)
                    throw new HardwareErrorException (new ErrorState (string.Format ("The logo is larger than {0}x{1}.", width, height), HardwareErrorSeverity.Error) { DeviceCommand = DeviceCommands.SetGraphicalLogoBitmap });

                columns = width / 4;
                rows = picture.Height;
                for (int y = 0; y < rows; y++) {
                    var row = new List<byte> (encoding.GetBytes (y.ToString (CultureInfo.InvariantCulture) + StringDecoder.GetString (442649372)));
                    int offset = row.Count;
                    for (int x = 0; x < (width - picture.Width) / 2 / 4; x++)
                        row.Add ((byte) '0');
                    for (int x = 0; x < picture.Width / 4; x++) {
                        byte digit = 0;
                        for (int bit = 0; bit < 4; bit++)
                            if (LogoRenderer.IsDark (picture, x * 4 + bit, y))
                                digit |= (byte) (1 << (3 - bit));
                        row.AddRange (encoding.GetBytes (digit.ToString (StringDecoder.GetString (442649291))));
                    }
                    while (row.Count < columns + offset)
                        row.Add ((byte) '0');

                    int timeout = Connector.ReadTimeout;
                    try {
                        Connector.ReadTimeout = 10000;
                        SendMessage (0x73, DeviceCommands.SetGraphicalLogoBitmap, row.ToArray ());
                    } finally {
                        Connector.ReadTimeout = timeout;
                    }
                }
            }
        }

        #region Frames

        protected void SendMessage (CommandCodes commandType, DeviceCommands deviceCommand, byte [] arguments = null)
        {
            SendMessage ((int) commandType, deviceCommand, arguments);
        }

        /// <summary>
        /// Sends the command and reads the printer's answer into receivedCommand and
        /// receivedArguments; throws HardwareErrorException when the printer does not answer or its
        /// status holds an error.
        /// </summary>
        protected void SendMessage (int commandType, DeviceCommands deviceCommand, byte [] arguments = null)
        {
            lock (syncRoot) {
                frameSeqNumber = frameSeqNumber >= 0x7F ? 0x20 : frameSeqNumber + 1;
                byte [] message = PackMessage ((byte) commandType, arguments);
                byte [] reply = null;
                for (int attempt = 0; reply == null; attempt++) {
                    if (attempt > Connector.MaxSendRetries)
                        throw new HardwareErrorException (new ErrorState (ERR_IS_OFFLINE, HardwareErrorSeverity.Fatal) { DeviceCommand = deviceCommand });

                    try {
                        if (Connector.SendMessage (message))
                            reply = ReceiveMessage ();
                    } catch (TimeoutException) {
                    }
                }

                UnpackMessage (reply);
                if (receivedCommand != commandType)
                    throw new HardwareErrorException (new ErrorState (ERR_CONTROL_RESULT, HardwareErrorSeverity.Fatal) { DeviceCommand = deviceCommand });

                if (lastErrorState.Errors.Count > 0) {
                    lastErrorState.Command = commandType;
                    lastErrorState.DeviceCommand = deviceCommand;
                    throw new HardwareErrorException (lastErrorState);
                }
            }
        }

        /// <summary>
        /// Reads one answer frame; null when the printer asks for the frame again or the frame's
        /// sum is wrong.
        /// </summary>
        private byte [] ReceiveMessage ()
        {
            byte b;
            do {
                b = Connector.ReceiveByte ();
                if (b == NAK)
                    return null;
            } while (b != FRAME_START);

            var frame = new List<byte> { b };
            do {
                b = Connector.ReceiveByte ();
                frame.Add (b);
            } while (b != FRAME_END);

            int end = frame.LastIndexOf (DATA_END);
            if (end < 0 || frame.Count != end + 6)
                return null;

            int sum = frame.Skip (1).Take (end).Sum (x => x);
            return frame.Skip (end + 1).Take (4).SequenceEqual (GetNibbles (sum)) ? frame.ToArray () : null;
        }

        protected virtual byte [] PackMessage (byte command, byte [] arguments)
        {
            arguments = arguments ?? new byte [0];
            var result = new List<byte> { FRAME_START, (byte) (0x20 + arguments.Length + 4), (byte) frameSeqNumber, command };
            result.AddRange (arguments);
            result.Add (DATA_END);
            result.AddRange (GetNibbles (result.Skip (1).Sum (x => x)));
            result.Add (FRAME_END);
            return result.ToArray ();
        }

        protected virtual void UnpackMessage (byte [] message)
        {
            if (message == null || message.Length < 10 || message [0] != FRAME_START)
                throw new InvalidDataException ();

            int statusStart = Array.IndexOf (message, STATUS_START, 4);
            int end = Array.LastIndexOf (message, DATA_END);
            if (statusStart < 0 || end < statusStart)
                throw new InvalidDataException ();

            receivedCommand = message [3];
            receivedArguments = message.Skip (4).Take (statusStart - 4).ToArray ();
            ParseStatus (message.Skip (statusStart + 1).Take (end - statusStart - 1).ToArray ());
        }

        protected static byte [] GetNibbles (int value)
        {
            return new [] {
                (byte) (((value >> 12) & 0x0F) + 0x30), (byte) (((value >> 8) & 0x0F) + 0x30),
                (byte) (((value >> 4) & 0x0F) + 0x30), (byte) ((value & 0x0F) + 0x30)
            };
        }

        /// <summary>
        /// Reads the six status bytes: the failures become errors, the near ends warnings and the
        /// open receipts information.
        /// </summary>
        protected virtual void ParseStatus (byte [] status)
        {
            lastErrorState.Clear ();
            if (status == null || status.Length != STATUS_LENGTH) {
                lastErrorState.SetError (ERR_CONTROL_RESULT);
                return;
            }

            void Flag (int index, int bit, string message, Action<string> set)
            {
                if ((status [index] & (1 << bit)) != 0)
                    set (message);
            }

            Flag (0, 0, "syntax-error", lastErrorState.SetError);
            Flag (0, 1, "invalid-command", lastErrorState.SetError);
            Flag (0, 2, "clock-not-set", lastErrorState.SetWarning);
            Flag (0, 4, "print-head-is-missing", lastErrorState.SetError);
            Flag (0, 6, "cover-open", lastErrorState.SetError);
            Flag (1, 0, "overflow", lastErrorState.SetError);
            Flag (1, 1, "command-not-permitted", lastErrorState.SetError);
            Flag (2, 0, "end-of-paper", lastErrorState.SetError);
            Flag (2, 1, "near-paper-end", lastErrorState.SetWarning);
            Flag (2, 2, "ej-full", lastErrorState.SetError);
            Flag (2, 3, "fiscal-receipt-open", lastErrorState.SetInformation);
            Flag (2, 4, "ej-nearly-full", lastErrorState.SetWarning);
            Flag (2, 5, "non-fiscal-receipt-open", lastErrorState.SetInformation);
            Flag (4, 0, "fm-write-error", lastErrorState.SetError);
            Flag (4, 3, "fm-nearly-full", lastErrorState.SetWarning);
            Flag (4, 4, "fm-full", lastErrorState.SetError);
            Flag (5, 0, "fm-read-only", lastErrorState.SetError);
        }

        protected string [] GetReceivedFields ()
        {
            return defaultEnc.GetString (receivedArguments).Split (',');
        }

        protected NumberFormatInfo PriceFormat => new NumberFormatInfo { NumberDecimalSeparator = priceDecimalSeparator, NumberGroupSeparator = string.Empty };

        #endregion

        #region Commands

        protected virtual string TaxGroupToString (FiscalPrinterTaxGroup taxGroup)
        {
            switch (taxGroup) {
                case FiscalPrinterTaxGroup.B:
                    return "B";
                case FiscalPrinterTaxGroup.C:
                    return "C";
                case FiscalPrinterTaxGroup.D:
                    return "D";
                default:
                    return "A";
            }
        }

        protected virtual string PaymentTypeToString (BasePaymentType paymentType)
        {
            switch (paymentType) {
                case BasePaymentType.Card:
                    return "C";
                case BasePaymentType.Credit:
                    return "N";
                case BasePaymentType.Coupon:
                    return "D";
                default:
                    return "P";
            }
        }

        public override void OpenFiscal ()
        {
            OpenFiscal (1, 1, false);
        }

        /// <summary>Opens a fiscal receipt for the operator at the till; an invoice receipt ends its arguments with I.</summary>
        protected void OpenFiscal (int operatorNumber, int tillNumber, bool invoice)
        {
            balance = 0;
            ItemCount = 0;
            SendMessage (0x30, DeviceCommands.OpenFiscal, defaultEnc.GetBytes (string.Format (CultureInfo.InvariantCulture, "{0},{1},{2}{3}",
                operatorNumber, operatorPassword, tillNumber, invoice ? ",I" : string.Empty)));
        }

        public override void AddItem (string itemCode, string itemName, double quantity, string measUnit, double price, double vatPercent,
            double discount, FiscalPrinterTaxGroup taxGroup, long identity = 0)
        {
            string name = DriverBase.GetAlignedString (itemName, Math.Min ((itemName ?? string.Empty).Length, itemNameCharsPerLine));
            price = Math.Min (Math.Round (price, 2, MidpointRounding.AwayFromZero), maxItemPrice);
            quantity = Math.Max (0, Math.Min (Math.Round (quantity, 3, MidpointRounding.AwayFromZero), maxItemQuantity));
            var text = new StringBuilder (name);
            text.Append ('\t').Append (TaxGroupToString (taxGroup)).Append (price.ToString ("F2", PriceFormat));
            text.Append ('*').Append (quantity.ToString ("F3", new NumberFormatInfo { NumberDecimalSeparator = quantityDecimalSeparator }));
            if (Math.Abs (discount) >= 0.005)
                text.Append (',').Append ((-discount).ToString ("F2", PriceFormat));

            IncrementBalance (quantity, price, discount, ref balance);
            ItemCount++;
            SendMessage (0x31, DeviceCommands.AddItem, GetTextBytes (text.ToString ()));
        }

        public override void SubTotal (bool print, bool display, double discount)
        {
            string args = (print ? "1" : "0") + (display ? "1" : "0");
            if (Math.Abs (discount) >= 0.005)
                args += "," + (-discount).ToString ("F2", PriceFormat);
            SendMessage (0x33, DeviceCommands.SubTotal, defaultEnc.GetBytes (args));
        }

        /// <summary>The printer answers the code of what is left (F: due, R: change, D: paid) and the amount.</summary>
        public override void Payment (double amount, BasePaymentType paymentMethod, long paymentId = 0)
        {
            SendMessage (0x35, DeviceCommands.Payment, defaultEnc.GetBytes ("\t" + PaymentTypeToString (paymentMethod) + amount.ToString ("F2", PriceFormat)));
            balance -= amount;
        }

        public override void CloseFiscal (out string message)
        {
            SendMessage (0x38, DeviceCommands.CloseFiscal);
            string [] fields = GetReceivedFields ();
            lastFiscalReceiptNumber = fields.Length > 1 ? fields [1] : fields [0];
            message = lastFiscalReceiptNumber;
        }

        public override void PrintTextFiscal (string text, DriverBase.TextAlign align)
        {
            SendMessage (0x36, DeviceCommands.PrintTextFiscal, GetTextBytes (DriverBase.GetAlignedString (text, fiscalTextCharsPerLine, align)));
        }

        public override void OpenNonFiscal (bool isKitchenReceipt)
        {
            SendMessage (0x26, DeviceCommands.OpenNonFiscal);
        }

        public override void PrintTextNonFiscal (string text)
        {
            SendMessage (0x2A, DeviceCommands.PrintTextNonFiscal, GetTextBytes (DriverBase.GetAlignedString (text, nonFiscalTextCharsPerLine)));
        }

        public override void CloseNonFiscal ()
        {
            SendMessage (0x27, DeviceCommands.CloseNonFiscal);
        }

        /// <summary>Annuls the open fiscal receipt; annulled is false when none was open.</summary>
        public override void CancelFiscalOperation (out bool annulled)
        {
            GetFiscalReceiptStatus (false, out bool opened, out int lines, out double amount, out double paid);
            annulled = false;
            if (opened)
                CancelFiscalOperationWithAnnul (out annulled);
        }

        protected void CancelFiscalOperationWithAnnul (out bool annulled)
        {
            SendMessage (0x3C, DeviceCommands.CancelFiscalOperation);
            balance = 0;
            annulled = true;
        }

        public override void SetDateTime (DateTime date)
        {
            SendMessage (0x3D, DeviceCommands.SetDateTime, defaultEnc.GetBytes (date.ToString ("dd-MM-yy HH:mm:ss", CultureInfo.InvariantCulture)));
        }

        public override void GetDateTime (out DateTime printerDateTime)
        {
            SendMessage (0x3E, DeviceCommands.GetDateTime);
            if (!DateTime.TryParseExact (defaultEnc.GetString (receivedArguments).Trim (), "dd-MM-yy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out printerDateTime))
                throw new HardwareErrorException (new ErrorState (ERR_CONTROL_RESULT, HardwareErrorSeverity.Error) { DeviceCommand = DeviceCommands.GetDateTime });
        }

        public override void RegisterCash (double amount)
        {
            SendMessage (0x46, DeviceCommands.RegisterCash, defaultEnc.GetBytes ((amount < 0 ? "-" : "+") + Math.Abs (amount).ToString ("F2", PriceFormat)));
        }

        public override void GetStatus ()
        {
            SendMessage (0x4A, DeviceCommands.GetStatus);
        }

        /// <summary>The answer is "open,items,amount,paid" with the amounts in cents.</summary>
        public override void GetFiscalReceiptStatus (bool includePaid, out bool fiscalOpened, out int lineCount, out double amount, out double paid)
        {
            SendMessage (0x4C, DeviceCommands.GetFiscalReceiptStatus, includePaid ? defaultEnc.GetBytes ("T") : null);
            string [] fields = GetReceivedFields ();
            if (fields.Length < 3)
                throw new HardwareErrorException (new ErrorState (ERR_CONTROL_RESULT, HardwareErrorSeverity.Error) { DeviceCommand = DeviceCommands.GetFiscalReceiptStatus });

            fiscalOpened = fields [0] == "1";
            lineCount = int.Parse (fields [1], CultureInfo.InvariantCulture);
            amount = double.Parse (fields [2], CultureInfo.InvariantCulture) / 100;
            paid = includePaid && fields.Length > 3 ? double.Parse (fields [3], CultureInfo.InvariantCulture) / 100 : 0;
        }

        /// <summary>
        /// The diagnostic answer is "model,version date time,checksum,switches,serial,fiscal memory"
        /// and, with a tax number, that number; ramReset asks the printer to clear its RAM too.
        /// </summary>
        public virtual void GetDiagnosticInfo (bool ramReset, out string fiscalPrinterModel, out DateTime fiscalPrinterTimestamp, out string fiscalPrinterVersion,
            out int fiscalPrinterFlags, out string fiscalPrinterNumber, out string taxPayerNumber)
        {
            SendMessage (0x5A, DeviceCommands.GetDiagnosticInfo, defaultEnc.GetBytes (ramReset ? "1" : "0"));
            string [] fields = GetReceivedFields ();
            if (fields.Length < 6)
                throw new HardwareErrorException (new ErrorState (ERR_CONTROL_RESULT, HardwareErrorSeverity.Error) { DeviceCommand = DeviceCommands.GetDiagnosticInfo });

            fiscalPrinterModel = fields [0];
            string [] version = fields [1].Split (new [] { ' ' }, 2);
            fiscalPrinterVersion = version [0];
            DateTime.TryParseExact (version.Length > 1 ? version [1] : string.Empty, new [] { "ddMMMyy HHmm", "dd-MM-yy HH:mm" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out fiscalPrinterTimestamp);
            int.TryParse (fields [3], NumberStyles.Integer, CultureInfo.InvariantCulture, out fiscalPrinterFlags);
            fiscalPrinterNumber = fields [4];
            taxPayerNumber = fields.Length > 6 ? fields [6] : string.Empty;
        }

        /// <summary>The serial numbers are the diagnostic answer's fifth and sixth fields.</summary>
        public override void GetSerialNumbers (out string fpSerial, out string fiscalMemSerial)
        {
            SendMessage (0x5A, DeviceCommands.GetSerialNumbers, defaultEnc.GetBytes ("0"));
            string [] fields = GetReceivedFields ();
            if (fields.Length < 6)
                throw new HardwareErrorException (new ErrorState (ERR_CONTROL_RESULT, HardwareErrorSeverity.Error) { DeviceCommand = DeviceCommands.GetSerialNumbers });

            fpSerial = fields [4];
            fiscalMemSerial = fields [5];
        }

        public override void GetVATRatesInfo (out Dictionary<FiscalPrinterTaxGroup, double> vatRates)
        {
            SendMessage (0x61, DeviceCommands.GetVATRatesInfo);
            vatRates = new Dictionary<FiscalPrinterTaxGroup, double> ();
            string [] fields = GetReceivedFields ();
            for (int i = 0; i < fields.Length && i <= (int) FiscalPrinterTaxGroup.H; i++)
                if (double.TryParse (fields [i].TrimEnd ('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out double rate))
                    vatRates [(FiscalPrinterTaxGroup) i] = rate;
        }

        public override void DailyXReport (bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts)
        {
            DailyReport ("2", DeviceCommands.DailyXReport, out closure, out amounts);
        }

        public override void DailyZReport (bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts)
        {
            DailyReport ("0", DeviceCommands.DailyZReport, out closure, out amounts);
        }

        /// <summary>The answer is the closure number and then the turnover of each tax group in cents.</summary>
        private void DailyReport (string option, DeviceCommands command, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts)
        {
            SendMessage (0x45, command, defaultEnc.GetBytes (option));
            string [] fields = GetReceivedFields ();
            closure = fields [0];
            amounts = new Dictionary<FiscalPrinterTaxGroup, double> ();
            for (int i = 1; i < fields.Length && i - 1 <= (int) FiscalPrinterTaxGroup.H; i++)
                if (double.TryParse (fields [i], NumberStyles.Float, CultureInfo.InvariantCulture, out double sum))
                    amounts [(FiscalPrinterTaxGroup) (i - 1)] = sum / 100;
        }

        public override void PrintDuplicate ()
        {
            SendMessage (0x6D, DeviceCommands.PrintDuplicate, defaultEnc.GetBytes ("1"));
        }

        public override void PaperFeed (int lines)
        {
            SendMessage (0x2C, DeviceCommands.PaperFeed, defaultEnc.GetBytes (Math.Max (1, Math.Min (lines, 99)).ToString (CultureInfo.InvariantCulture)));
        }

        public override void PaperCut ()
        {
            SendMessage (0x2D, DeviceCommands.PaperCut);
        }

        public override void OpenCashDrawer ()
        {
            SendMessage (0x6A, DeviceCommands.OpenCashDrawer);
        }

        public override void DetailFMReportByNumbers (int start, int end)
        {
            FMReportByNumbers (CommandCodes.FiscalMemoryReportByNumbers, DeviceCommands.DetailFMReportByNumbers, start, end);
        }

        public override void ShortFMReportByNumbers (int start, int end)
        {
            FMReportByNumbers (CommandCodes.FiscalMemoryShortReportByNumbers, DeviceCommands.ShortFMReportByNumbers, start, end);
        }

        protected virtual void FMReportByNumbers (CommandCodes commandCode, DeviceCommands command, int startNumber, int endNumber)
        {
            SendMessage (commandCode, command, defaultEnc.GetBytes (string.Format (CultureInfo.InvariantCulture, "{0:0000},{1:0000}",
                Math.Min (startNumber, endNumber), Math.Max (startNumber, endNumber))));
        }

        public override void DetailFMReportByDates (DateTime start, DateTime end)
        {
            SendMessage (0x5E, DeviceCommands.DetailFMReportByDates, defaultEnc.GetBytes (string.Format ("{0:ddMMyy},{1:ddMMyy}", start, end)));
        }

        public override void ShortFMReportByDates (DateTime start, DateTime end)
        {
            SendMessage (0x4F, DeviceCommands.ShortFMReportByDates, defaultEnc.GetBytes (string.Format ("{0:ddMMyy},{1:ddMMyy}", start, end)));
        }

        #endregion

        #region Customer display

        public virtual void DisplayClear ()
        {
            SendMessage (0x21, DeviceCommands.DisplayClear);
        }

        public virtual void DisplayUpperText (string text)
        {
            SendMessage (0x2F, DeviceCommands.DisplayUpperText, GetTextBytes (DriverBase.GetAlignedString (text, DisplayCharsPerLine)));
        }

        public virtual void DisplayLowerText (string text)
        {
            SendMessage (0x23, DeviceCommands.DisplayLowerText, GetTextBytes (DriverBase.GetAlignedString (text, DisplayCharsPerLine)));
        }

        public virtual void DisplayShowDateTime ()
        {
            SendMessage (0x3F, DeviceCommands.DisplayShowDateTime);
        }

        #endregion
    }
}
