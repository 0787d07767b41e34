/*
 * Drives a fiscal receipt printer over a framed byte protocol: each public operation formats its
 * arguments as ASCII text and hands them, with a command code, to SendMessage. Most arguments are
 * ';'-separated fields that use '.' as the decimal point. SendMessage holds syncRoot while it
 * builds one frame, waits for the printer's ready handshake, sends the frame, reads the reply with
 * ReceiveMessage and parses it with ProcessMessage, retrying up to the connector's limit. A data
 * reply is stored in receivedArguments, which query methods read right after SendMessage returns,
 * so no other command may be sent in between. An acknowledge reply becomes entries in
 * lastErrorState, which each exchange clears first; when it then holds errors, SendMessage throws
 * a HardwareErrorException.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Management;
using System.Text;
using System.Threading;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;
#endregion

namespace Warehouse.Hardware.Normevio
{
    /// <summary>
    /// Base driver for this printer family, generic over the connector type so that each subclass
    /// picks its transport while sharing the framing, status decoding and command formatting below.
    /// </summary>
    public abstract class ZekaNewPrinterBase<TCon> : CashReceiptPrinterBase<TCon> where TCon : DeviceConnector, new()
    {
        #region Constants
        // Protocol markers
        protected const byte MARKER_STX = 0x02;
        /// <summary>
        /// Closes every frame that BuildMessage produces, and must be the last byte of the 7-byte
        /// acknowledge reply that ProcessMessage accepts.
        /// </summary>
        protected const byte MARKER_ETX = 0x0A;
        /// <summary>
        /// WaitForPrinterReady sends this byte and expects it echoed back. When it leads a reply,
        /// ReceiveMessage discards it and keeps reading.
        /// </summary>
        protected const byte MARKER_NOT_READY = 0x04;
        /// <summary>
        /// Sent second in the ready handshake; the printer counts as ready only when this byte
        /// comes back. Like NOT_READY, it is discarded when it leads a reply.
        /// </summary>
        protected const byte MARKER_READY = 0x05;
        /// <summary>
        /// A reply starting with this byte is read as exactly 7 bytes, and its third and fourth
        /// bytes are decoded as error and warning codes.
        /// </summary>
        protected const byte MARKER_ACK = 0x06;
        /// <summary>
        /// A reply made of this single byte sets InvalidCommandToPrinter. Because that is an error,
        /// SendMessage then throws.
        /// </summary>
        protected const byte MARKER_NACK = 0x15;
        protected const byte MARKER_SYNC = 0x16; //мастер иска да усинхронизира прекъсната комуникация с фискалния апарат.
        /// <summary>
        /// When this byte leads a reply, ReceiveMessage drops it and keeps reading, so the real
        /// reply can follow it.
        /// </summary>
        protected const byte MARKER_RETRY = 0x0E; //мастер иска да спре и изпрати повторно команда (прекъсната комуникация)

        /// <summary>
        /// AddItem cuts or pads every item name to exactly this many characters before sending it.
        /// </summary>
        protected const int itemNameCharsPerLine = 36;
        /// <summary>
        /// DisplayUpperText and DisplayLowerText pass this width to Str.Trim, and
        /// DisplayCharsPerLine exposes it.
        /// </summary>
        protected const int displayCharsPerLine = 20;

        protected const string priceDecimalSeparator = ".";
        protected const string quantityDecimalSeparator = ".";

        protected const string annulString = "CORRECTION";
        #endregion

        #region Fields
        /// <summary>
        /// Running total of the open receipt. AddItem adds each line with its surcharge or discount
        /// and rounds to two decimals; Payment resets it to 0.
        /// </summary>
        protected double total;
        /// <summary>
        /// Written into the third byte of each outgoing frame. It starts at 0 and rises after every
        /// exchange that gets a reply. Once it reaches 159 it goes back to 32, so after the first
        /// wrap it stays in 32..158.
        /// </summary>
        protected uint frameSeqNumber;
        
        // Printer properties
        protected string operatorPassword;
        /// <summary>
        /// SetVATRates puts this before the rates, padded with '0' or cut to exactly 6 characters.
        /// </summary>
        protected string adminPassword;

        // Received message variables
        protected byte[] receivedMessage;
        /// <summary>
        /// First byte of the last reply. ReceiveMessage uses it to decide how many bytes to read.
        /// </summary>
        protected byte receivedMessageType;
        /// <summary>
        /// Sequence byte taken from the last acknowledge or data reply. It is stored but not
        /// compared with frameSeqNumber.
        /// </summary>
        protected uint receivedFrameSeqNumber;
        protected byte receivedCommand;
        /// <summary>
        /// Filled only by a data (STX) reply, so after an acknowledge reply it still holds the
        /// previous data. Callers read it right after SendMessage.
        /// </summary>
        protected byte[] receivedArguments;

        /// <summary>
        /// Read timeout that WaitForPrinterReady applies only for the handshake; the connector's
        /// own timeout is restored afterwards.
        /// </summary>
        protected int printerCheckTimeout = 30;

        /// <summary>
        /// Taken from the connect parameters; while false, OpenCashDrawer sends nothing.
        /// </summary>
        private bool isCashBoxConnected;
        #endregion

        #region Properties
        public int DisplayCharsPerLine
        {
            get { return displayCharsPerLine; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Sets the base class's text widths to 34 characters per line and the logo size to 384 by
        /// 80. PrintTextNonFiscal also hard-codes the width of 34.
        /// </summary>
        protected ZekaNewPrinterBase()
        {
            nonFiscalTextCharsPerLine = 34;
            fiscalTextCharsPerLine = 34;

            graphicalLogoWidth = 384;
            graphicalLogoHeight = 80;
        }
        #endregion

        #region IDriver Members
        /// <summary>
        /// Runs on every Connect. It reads the status and, if a receipt is still open, cancels it
        /// or closes it, so a new session does not start inside an old document.
        /// </summary>
        public override void Initialize()
        {
            GetStatus();

            // GetStatus can set this flag from two different status bits, one as a warning and one
            // as information.
            if (lastErrorState.Check(ErrorDescription.PrinterHasOpenFiscalReceipt))
            {
                bool dummy;
                CancelFiscalOperation(out dummy);
            }

            // Every exchange clears lastErrorState. If the cancel branch above ran, this check
            // sees the state left by the cancellation's last command, not by the first status
            // read.
            if (lastErrorState.Check(ErrorDescription.PrinterHasOpenNoneFiscalReceipt))
            {
                CloseNonFiscal();
            }
        }

        /// <summary>
        /// Opens the link only when it is not already open, then runs Initialize so leftover
        /// receipts are dealt with before base.Connect records the connection.
        /// </summary>
        public override void Connect(ConnectParametersCollection parameters)
        {
            try
            {
                try
                {
                    // I/O and access errors from the port are rethrown as a critical NoConnection
                    // error.
                    if (!Connector.IsConnected) Connector.Connect();
                    Initialize();

                    // The outer catch handles any failure here, including a bad cast of this
                    // parameter: it disconnects and rethrows, so a half-open link is never left
                    // behind.
                    isCashBoxConnected = (bool)parameters[ConnectParameters.IsCashBoxConnected];
                }
                catch (IOException ex) { throw new HardwareErrorException(new ErrorState(ErrorDescription.NoConnection, HardwareErrorSeverity.Critical), ex); }
                catch (UnauthorizedAccessException ex) { throw new HardwareErrorException(new ErrorState(ErrorDescription.NoConnection, HardwareErrorSeverity.Critical), ex); }
            }
            catch (Exception) { Disconnect(); throw; }

            // Reached only when all the steps above succeeded.
            base.Connect(parameters);
        }

        /// <summary>
        /// Does nothing when there is no connector or the link is already closed, so it can be
        /// called from Connect's failure path in any state.
        /// </summary>
        public override void Disconnect()
        {
            if (Connector != null)
            {
                if (Connector.IsConnected)
                {
                    Connector.Disconnect();
                }
            }
        }
        #endregion

        /// <summary>
        /// The operator password stored here follows the "0000" prefix in the arguments of
        /// OpenFiscal, OpenNonFiscal and RegisterCash.
        /// </summary>
        protected virtual void SetPassword(ConnectParametersCollection parameters)
        {
            operatorPassword = (string)parameters[ConnectParameters.Password];
        }

        /// <summary>
        /// Builds "password;A;B;C;D;E;F;;", eight rate groups after the password, and leaves G and
        /// H empty. For example, an admin password "12" becomes "120000". A null rate leaves its
        /// group empty.
        /// </summary>
        public override void SetVATRates(double? vatA, double? vatB, double? vatC, double? vatD, double? vatE, double? vatF)
        {
            StringBuilder str = new StringBuilder();
            // PadRight only lengthens the password, so the next line is needed to cut a longer one
            // to 6 characters.
            string adminPass = adminPassword.PadRight(6, '0');
            if (adminPass.Length > 6) adminPass = adminPass.Substring(0, 6);
            str.Append(adminPass);
            str.Append(';');
            str.Append(getVatRateString(vatA));
            str.Append(';');
            str.Append(getVatRateString(vatB));
            str.Append(';');
            str.Append(getVatRateString(vatC));
            str.Append(';');
            str.Append(getVatRateString(vatD));
            str.Append(';');
            str.Append(getVatRateString(vatE));
            str.Append(';');
            str.Append(getVatRateString(vatF));
            str.Append(';');
            str.Append(string.Empty); // Ignore Tax Group G
            str.Append(';');
            str.Append(string.Empty); // Ignore Tax Group H
            // This uses defaultEnc directly, unlike the item and text commands, which go through
            // GetTextBytes.
            SendMessage(CommandCodes.SetVATRates, defaultEnc.GetBytes(str.ToString()));
        }
        private static string getVatRateString(double? vatRate)
        {
            // A null rate yields an empty field, which SetVATRates writes as nothing between two
            // separators.
            if (vatRate == null) return string.Empty;
            vatRate = Math.Max(vatRate.Value, -99.99);
            vatRate = Math.Min(vatRate.Value, 99.99);
            
            var nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            // Rates are clamped to ±99.99 and written with two decimals and at least five
            // characters. For example, 9.5 becomes "09.50". The caller adds the ';' after each
            // group, so every group is followed by one separator.
            return vatRate.Value.ToString("0.00", nfi).PadLeft(5, '0');
        }

        /// <summary>
        /// The printer takes the clock as a two-digit day, month and year, followed by the 24-hour
        /// time with seconds. GetDateTime parses replies in the same layout.
        /// </summary>
        public override void SetDateTime(DateTime date)
        {
            SendMessage(CommandCodes.SetDateTime, defaultEnc.GetBytes(date.ToString("dd-MM-yy HH:mm:ss")));
        }


        /// <summary>
        /// The argument is the literal "0000" followed by the operator password. isKitchenReceipt
        /// does not change what is sent.
        /// </summary>
        public override void OpenNonFiscal(bool isKitchenReceipt)
        {
            var str = new StringBuilder("0000");
            str.Append(operatorPassword);

            SendMessage(CommandCodes.OpenNonFiscal, GetTextBytes(str.ToString()));
        }

        /// <summary>
        /// Sends one line of free text under the PrintFreeText command. PrintTextFiscal uses this
        /// method as well, so fiscal and non-fiscal text go out the same way.
        /// </summary>
        public override void PrintTextNonFiscal(string text)
        {
            // Append whitespace to text.
            text = DriverBase.GetAlignedString(text, 34, DriverBase.TextAlign.Left);

            // Allow only text
            if (string.IsNullOrEmpty(text))
            {
                // An empty line is sent as one space, so the frame always carries at least one
                // character of text.
                text = " ";
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                // Tabs, line breaks and other whitespace characters become plain spaces, so one
                // call prints as one line.
                foreach (char ch in text) sb.Append(char.IsWhiteSpace(ch) ? ' ' : ch);
                text = sb.ToString();
            }

            SendMessage(CommandCodes.PrintFreeText, GetTextBytes(text));
        }

        public override void CloseNonFiscal()
        {
            SendMessage(CommandCodes.CloseNonFiscal);
        }

        /// <summary>
        /// The argument is the same "0000" plus operator password that OpenNonFiscal sends, but
        /// with the OpenFiscal command code.
        /// </summary>
        public override void OpenFiscal()
        {
            var str = new StringBuilder("0000");
            str.Append(operatorPassword);

            SendMessage(CommandCodes.OpenFiscal, GetTextBytes(str.ToString()));
        }

        /// <summary>
        /// Builds "name;group;price[*qty][,percent]". The name is exactly 36 characters, and the
        /// price is 10 characters wide. The quantity is added only when it is not 1, and the
        /// percent only when it is not zero. For example, price 12.5, quantity 2 and percent -10
        /// give "...;B;0000012.50*000002.000,-10.00" for group B.
        /// </summary>
        public override void AddItem(string itemCode, string itemName, double quantity, string measUnit, double price, double vatPercent, double extraPercent, FiscalPrinterTaxGroup taxGroup, long itemId = 0)
        {
            // Control characters are removed before the length is measured, so the 36-character
            // limit counts only the characters that are sent.
            itemName = Str.FilterControlCharacters(itemName);
            // The name is made exactly itemNameCharsPerLine wide, cut if longer and padded with
            // spaces if shorter.
            if (itemName.Length > itemNameCharsPerLine)
            {
                itemName = itemName.Substring(0, itemNameCharsPerLine);
            }
            else if (itemName.Length < itemNameCharsPerLine)
            {
                itemName = itemName.PadRight(itemNameCharsPerLine);
            }
            var str = new StringBuilder(itemName);
            str.Append(';');
            str.Append(GetTaxGroupString(taxGroup));
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = string.Empty;
            str.Append(';');
            // The price is rounded away from zero to cents and kept within -999999.99 to
            // 9999999.99, so its text fits the 10-character field either way.
            price = Math.Round(price, 2, MidpointRounding.AwayFromZero);
            price = Math.Min(price, 9999999.99);
            price = Math.Max(price, -999999.99);
            // Formats the absolute value so that the sign can be placed before the zero padding.
            // For example, -3.4 becomes "-000003.40" and 3.4 becomes "0000003.40", both 10
            // characters.
            string priceStr = Math.Abs(price).ToString("0.00", nfi);
            if (price < 0)
            {
                str.AppendFormat("-{0}", priceStr.PadLeft(9, '0'));
            }
            else
            {
                str.Append(priceStr.PadLeft(10, '0'));
            }

            // The quantity is rounded to 3 decimals and capped at 999999 with no lower bound. For
            // example, 2.5 is sent as "*000002.500".
            quantity = Math.Round(quantity, 3, MidpointRounding.AwayFromZero);
            quantity = Math.Min(quantity, 999999);
            if (!Number.IsEqualTo(quantity, 1))
            {
                nfi.NumberDecimalSeparator = ".";
                str.AppendFormat("*{0}", quantity.ToString("0.000", nfi).PadLeft(10, '0'));
            }

            // A surcharge or discount percent is rounded to 2 decimals and kept within ±99.99. For
            // example, -10 is appended as ",-10.00".
            extraPercent = Math.Round(extraPercent, 2, MidpointRounding.AwayFromZero);
            extraPercent = Math.Min(extraPercent, 99.99);
            extraPercent = Math.Max(extraPercent, -99.99); // extraPercent can't be -100.00% or the printer will complain
            if (!Number.IsZero(extraPercent))
            {
                nfi.NumberDecimalSeparator = ".";
                str.AppendFormat(",{0}", extraPercent.ToString("0.00", nfi));
            }
            // Uses the clamped price and the rounded quantity. For example, price 12.5, quantity 2
            // and percent -10 give 25 + 25 × -0.10 = 22.5 added to total.
            var itemTotal = price * quantity;
            total = Math.Round(total + itemTotal + itemTotal * (extraPercent / 100.0), 2, MidpointRounding.AwayFromZero);
            SendMessage(CommandCodes.AddItem, GetTextBytes(str.ToString()));
        }

        /// <summary>
        /// Sends two flags as "1" or "0" joined by ';': print first, then display. discount is not
        /// part of the argument.
        /// </summary>
        public override void SubTotal(bool print, bool display, double discount)
        {
            var str = new StringBuilder();
            str.Append(print ? "1" : "0");
            str.Append(';');
            str.Append(display ? "1" : "0");
            SendMessage(CommandCodes.SubTotal, defaultEnc.GetBytes(str.ToString()));
        }

        /// <summary>
        /// Sends "method;amount". The amount is rounded to cents and capped at 9999999. total is
        /// cleared before the command goes out, so it is already 0 even if the printer refuses the
        /// payment.
        /// </summary>
        public override void Payment(double amountPaid, BasePaymentType paymentMethod, long paymentId = 0)
        {
            var str = new StringBuilder();
            str.Append(GetPaymentMethodString(paymentMethod));
            str.Append(';');
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = string.Empty;
            amountPaid = Math.Round(amountPaid, 2, MidpointRounding.AwayFromZero);
            amountPaid = Math.Min(amountPaid, 9999999);
            str.Append(amountPaid.ToString("0.00", nfi));
            total = 0;
            SendMessage(CommandCodes.Payment, GetTextBytes(str.ToString()));
        }
        /// <summary>
        /// Card, Check and Coupon have their own codes; every other type, Cash included, is sent as
        /// "0".
        /// </summary>
        private static string GetPaymentMethodString(BasePaymentType paymentMethod)
        {
            switch (paymentMethod)
            {
                case BasePaymentType.Card: return "1";
                case BasePaymentType.Check: return "2";
                case BasePaymentType.Coupon: return "3";
                default: return "0";
            }
        }

        /// <summary>
        /// message is always returned empty; nothing is read from the close reply.
        /// </summary>
        public override void CloseFiscal(out string message)
        {
            message = string.Empty;
            SendMessage(CommandCodes.CloseFiscal);
        }

        /// <summary>
        /// Aligns the text to fiscalTextCharsPerLine with the requested alignment, then hands it to
        /// PrintTextNonFiscal. That method left-aligns it to 34 again and sends it with the same
        /// free-text command.
        /// </summary>
        public override void PrintTextFiscal(string text, DriverBase.TextAlign align)
        {
            // Append whitespace to text.
            text = DriverBase.GetAlignedString(text, fiscalTextCharsPerLine, align);
            PrintTextNonFiscal(text);
        }

        public override void PrintDuplicate()
        {
            SendMessage(CommandCodes.PrintDuplicate);
        }

        /// <summary>
        /// Asks the printer for the current receipt. If none is open, it returns annulled = false
        /// without sending anything more. Otherwise it either cancels each group's amount with a
        /// negative correction line and sets annulled = true, or, when the printer forbids this,
        /// pays the full sum and sets annulled = false. In both cases it then sends a cash payment
        /// and closes the receipt.
        /// </summary>
        public override void CancelFiscalOperation(out bool annulled)
        {
            // The reply is ';'-separated. Field 0 is the open flag, fields 2 to 5 hold the amounts
            // for groups A to D, field 8 is zero when lines can still be corrected, and fields 14
            // to 17, when present, hold E to H.
            SendMessage(CommandCodes.GetCurrentCheckInfo);

            string data = defaultEnc.GetString(receivedArguments);
            string[] parts = data.Split(';');
            // No open receipt, so nothing is corrected, paid or closed.
            if (parts[0] != "1")
            {
                annulled = false;
                return;
            }

            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = string.Empty;
            // Amounts are parsed with '.' as the decimal point. A reply with fewer than 9 fields
            // makes this parsing throw IndexOutOfRangeException.
            double valueA = double.Parse(parts[2], nfi);
            double valueB = double.Parse(parts[3], nfi);
            double valueC = double.Parse(parts[4], nfi);
            double valueD = double.Parse(parts[5], nfi);
            bool canBeVoided = int.Parse(parts[8]) == 0;
            double valueE = 0;
            double valueF = 0;
            double valueG = 0;
            double valueH = 0;
            // Older replies that stop before field 17 leave groups E to H at zero.
            if (parts.Length >= 18)
            {
                valueE = double.Parse(parts[14], nfi);
                valueF = double.Parse(parts[15], nfi);
                valueG = double.Parse(parts[16], nfi);
                valueH = double.Parse(parts[17], nfi);
            }

            // correct the receiver and finish the cancellation:
            double paid = 0;
            // Each non-zero group gets one line with quantity 1 and the negated amount in that
            // group, so the receipt sums to zero. For example, A = 10 and B = 5.5 produce lines of
            // -10 in A and -5.5 in B.
            if (canBeVoided) // can be voided:
            {
                if (!Number.IsZero(valueA))
                {
                    AddItem(null, "КОРЕКЦИЯ", 1, null, -valueA, 20, 0, FiscalPrinterTaxGroup.A);
                }

                if (!Number.IsZero(valueB))
                {
                    AddItem(null, "КОРЕКЦИЯ", 1, null, -valueB, 20, 0, FiscalPrinterTaxGroup.B);
                }

                if (!Number.IsZero(valueC))
                {
                    AddItem(null, "КОРЕКЦИЯ", 1, null, -valueC, 20, 0, FiscalPrinterTaxGroup.C);
                }
                if (!Number.IsZero(valueD))
                {
                    AddItem(null, "КОРЕКЦИЯ", 1, null, -valueD, 20, 0, FiscalPrinterTaxGroup.D);
                }

                if (!Number.IsZero(valueE))
                {
                    AddItem(null, "КОРЕКЦИЯ", 1, null, -valueE, 20, 0, FiscalPrinterTaxGroup.E);
                }
                if (!Number.IsZero(valueF))
                {
                    AddItem(null, "КОРЕКЦИЯ", 1, null, -valueF, 20, 0, FiscalPrinterTaxGroup.F);
                }
                if (!Number.IsZero(valueG))
                {
                    AddItem(null, "КОРЕКЦИЯ", 1, null, -valueG, 20, 0, FiscalPrinterTaxGroup.G);
                }

                if (!Number.IsZero(valueH))
                {
                    AddItem(null, "КОРЕКЦИЯ", 1, null, -valueH, 20, 0, FiscalPrinterTaxGroup.H);
                }

                annulled = true;
            }
            else // must issue refund
            {
                // When correction is not allowed, the whole amount is paid. For example, A = 10
                // and B = 5.5 give a payment of 15.5.
                paid = valueA + valueB + valueC + valueD + valueE + valueF + valueG + valueH;
                annulled = false;
            }
            // The payment sent is never zero: on the correction path paid stays 0 and is sent as
            // 1.
            if (Number.IsZero(paid))
            {
                paid = 1;
            }
            Payment(paid, BasePaymentType.Cash);
            CloseFiscal(out _);
        }

        /// <summary>
        /// Reads five status bytes and records each set bit in lastErrorState with its own
        /// severity. A not-ready failure of the status command is swallowed, and bit errors are
        /// only recorded here, never thrown, so callers must inspect lastErrorState themselves.
        /// </summary>
        public override void GetStatus()
        {
            try
            {
                SendMessage(CommandCodes.GetStatus);
            }
            catch (HardwareErrorException ex)
            {
                // When the status command itself fails as not ready, the method returns before
                // decoding, and lastErrorState keeps that failure.
                if (ex.Error.Check(ErrorDescription.PrinterNotReady))
                {
                    // the status returns the same error if tried twice, so pretend it's fine
                    return;
                }
                throw;
            }
            // Document open, Invoice open, Pay Mode, FM > 90%, FM Not present, VAT Changed, Clock not set, Printer Error
            byte code = receivedArguments[0];
            // A reply shorter than five bytes makes the decoding below throw
            // IndexOutOfRangeException. Bit 0x80 of a status byte is never examined.
            if ((code & 0x01) != 0) lastErrorState.SetWarning(ErrorDescription.PrinterHasOpenFiscalReceipt);
            if ((code & 0x02) != 0) lastErrorState.SetWarning(ErrorDescription.PrinterHasOpenInvoice);
            if ((code & 0x04) != 0) lastErrorState.SetError(ErrorDescription.PrinterHasOpenPaymentFiscalReceipt);
            if ((code & 0x08) != 0) lastErrorState.SetWarning(ErrorDescription.PrinterAlmostFullFM);
            if ((code & 0x10) != 0) lastErrorState.SetWarning(ErrorDescription.PrinterNoFM);
            if ((code & 0x20) != 0) lastErrorState.SetWarning(ErrorDescription.PrinterWasProgrammed);
            if ((code & 0x40) != 0) lastErrorState.SetWarning(ErrorDescription.PrinterClockNotSet);

            // Too big rest of FM, EJ status, EJ Communication Error, Overheating, COVER open, Clock/RTC Error, FM Error
            code = receivedArguments[1];
            // Bit 0x04 of this byte is not mapped to any flag.
            if ((code & 0x01) != 0) lastErrorState.SetWarning(ErrorDescription.PrinterBigRestFM);
            if ((code & 0x02) != 0) lastErrorState.SetWarning(ErrorDescription.PrinterActiveEJ);
            if ((code & 0x08) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterOverheating);
            if ((code & 0x10) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterCoverIsOpen);
            if ((code & 0x20) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterClockError);
            if ((code & 0x40) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterFMError);

            // Invoice opened, FM Read Only, JVC operation aborted, Document opened greater than 24 hours, Paper low, Power down, Need Service
            code = receivedArguments[2];
            if ((code & 0x01) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterHasOpenNoneFiscalReceipt);
            if ((code & 0x02) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterHasOpenFiscalReceipt);
            if ((code & 0x04) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterFMReadOnly);
            if ((code & 0x08) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterJVCOperationAborted);
            if ((code & 0x10) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterOpenedNonFiscalReceiptFor24Hours);
            if ((code & 0x20) != 0) lastErrorState.SetWarning(ErrorDescription.PrinterPaperLow);
            if ((code & 0x40) != 0) lastErrorState.SetError(ErrorDescription.PrinterPowerDown);

            // Need reports, Non-fiscal receipt open, FM contacts exhausted, FM speed error, Special mode, Day Terminated, Day is more than 24 hours.
            code = receivedArguments[3];
            if ((code & 0x01) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterReportsNeeded);
            if ((code & 0x02) != 0) lastErrorState.SetError(ErrorDescription.PrinterHasOpenNoneFiscalReceipt);
            if ((code & 0x04) != 0) lastErrorState.SetError(ErrorDescription.PrinterFMContactExhausted);
            if ((code & 0x08) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterFMSpeedError);
            // One of the two values is always set, so after a successful status read
            // lastErrorState always holds information entries.
            lastErrorState.SetInformation((code & 0x10) == 0 ? ErrorDescription.PrinterNoDisableMode : ErrorDescription.PrinterInSpecialMode);
            if ((code & 0x20) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterDayNotTerminated);
            if ((code & 0x40) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterDayIsOver24Hours);

            // Incorrect tax number, Wait report EMD, Wait report SISP, FP factory number state, Disable mode on FP, Wait for CHR record in EJ that old extra digit in FMs is missing anymore.
            code = receivedArguments[4];
            if ((code & 0x01) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterIncorrectTaxNumber);
            if ((code & 0x02) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterWaitsForEMDReport);
            // Like the special-mode bit above, each of these two bits always sets one of its pair.
            lastErrorState.SetInformation((code & 0x04) == 0 ? ErrorDescription.PrinterNoDisableMode : ErrorDescription.PrinterInDisableMode);
            lastErrorState.SetInformation((code & 0x08) == 0 ? ErrorDescription.PrinterSerialNumberNotWriten : ErrorDescription.PrinterSerialNumberSet);
            if ((code & 0x10) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterWaitForSISPReport);
            if ((code & 0x20) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterSISPandEMDNeedSameDates);
            if ((code & 0x40) != 0) lastErrorState.SetInformation(ErrorDescription.PrinterWaitCHREJtoSetExtraDigit);
        }

        /// <summary>
        /// Keeps the line count within 1..99. One line sends no argument; larger counts are sent as
        /// a single raw byte holding the number, not as digit text. For example, 5 is sent as byte
        /// 0x05.
        /// </summary>
        public override void PaperFeed(int lines)
        {
            if (lines < 1)
            {
                lines = 1;
            }
            else if (lines > 99)
            {
                lines = 99;
            }
            SendMessage(CommandCodes.PaperFeed, lines == 1 ? new byte[0] : new byte[] { (byte)lines });
        }

        public override void PaperCut()
        {
            SendMessage(CommandCodes.PaperCut);
        }

        /// <summary>
        /// Sends code 0x4C, which in CommandCodes is both SetGraphicalLogoBitmap and
        /// GetFiscalStatus. The argument "1" asks for the paid amount as well. The reply is
        /// comma-separated, and its amounts are in hundredths: for example, "1,3,1250,2000" gives
        /// an open receipt with 3 lines, amount 12.50 and paid 20.00.
        /// </summary>
        public override void GetFiscalReceiptStatus(bool includePaid, out bool fiscalOpened, out int lineCount, out double amount, out double paid)
        {
            SendMessage(CommandCodes.SetGraphicalLogoBitmap, includePaid ? defaultEnc.GetBytes("1") : new byte[0]);

            string data = defaultEnc.GetString(receivedArguments);
            string[] parts = data.Split(',');

            fiscalOpened = parts[0] == "1";
            lineCount = int.Parse(parts[1]);
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = string.Empty;
            // The division turns hundredths into currency units, so the printer must report
            // amounts without a decimal point.
            amount = double.Parse(parts[2], nfi) / 100.0;
            if (includePaid)
            {
                paid = double.Parse(parts[3], nfi) / 100.0;
            }
            else
            {
                paid = 0;
            }
        }

        /// <summary>
        /// Splits the reply on ';' and maps fields 0 to 7 to groups A to H. Fields that fail to
        /// parse or are negative are skipped. Fields after the eighth are ignored.
        /// </summary>
        public override void GetVATRatesInfo(out Dictionary<FiscalPrinterTaxGroup, double> vatRates)
        {
            SendMessage(CommandCodes.GetVATRates);

            string data = defaultEnc.GetString(receivedArguments);
            string[] parts = data.Split(';');

            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = string.Empty;
            vatRates = new Dictionary<FiscalPrinterTaxGroup, double>();
            // The index rises for skipped fields too, so each rate stays tied to its position. For
            // example, "20.00;;09.00" gives A = 20 and C = 9.
            int i = 0;
            foreach (string value in parts)
            {
                double? percent = getVatRateValue(value, nfi);
                if (percent != null)
                {
                    switch (i)
                    {
                        case 0: vatRates.Add(FiscalPrinterTaxGroup.A, percent.Value); break;
                        case 1: vatRates.Add(FiscalPrinterTaxGroup.B, percent.Value); break;
                        case 2: vatRates.Add(FiscalPrinterTaxGroup.C, percent.Value); break;
                        case 3: vatRates.Add(FiscalPrinterTaxGroup.D, percent.Value); break;
                        case 4: vatRates.Add(FiscalPrinterTaxGroup.E, percent.Value); break;
                        case 5: vatRates.Add(FiscalPrinterTaxGroup.F, percent.Value); break;
                        case 6: vatRates.Add(FiscalPrinterTaxGroup.G, percent.Value); break;
                        case 7: vatRates.Add(FiscalPrinterTaxGroup.H, percent.Value); break;
                    }
                }
                i++;
            }
        }
        /// <summary>
        /// Keeps only the first 5 characters, so a field such as "20.00%" is read as 20.00. Empty,
        /// unparsable, negative and NaN values all yield null.
        /// </summary>
        private static double? getVatRateValue(string str, IFormatProvider fmt)
        {
            if (!string.IsNullOrEmpty(str) && str.Length > 5) str = str.Substring(0, 5);

            double value;
            if (!double.TryParse(str, NumberStyles.Any, fmt, out value)) return null;
            // Written as !(value >= 0) so that NaN, which fails every comparison, is rejected
            // along with negative values.
            if (!(value >= 0)) return null;

            return value;
        }

        /// <summary>
        /// A reply without a comma is returned whole as the tax number.
        /// </summary>
        public override void GetTaxNumber(out string taxNumber)
        {
            SendMessage(CommandCodes.GetTaxNumber);

            // Data is in format TAX NUMBER,DATE,OPERATOR REGISTRATION NUMBER only the tax number is required.
            string data = defaultEnc.GetString(receivedArguments);
            string[] parts = data.Split(',');
            taxNumber = parts[0];
        }

        /// <summary>
        /// The whole reply text is the document number, with no parsing.
        /// </summary>
        public override void GetLastDocumentNumber(out string docNumber)
        {
            SendMessage(CommandCodes.GetLastDocumentNumber);
            docNumber = defaultEnc.GetString(receivedArguments);
        }

        /// <summary>
        /// The result of TryParseExact is not checked; if parsing fails, the out value is
        /// DateTime.MinValue.
        /// </summary>
        public override void GetDateTime(out DateTime printerDateTime)
        {
            SendMessage(CommandCodes.GetDateTime);
            DateTime.TryParseExact(
                defaultEnc.GetString(receivedArguments),
                "dd-MM-yy HH:mm:ss",
                null,
                DateTimeStyles.None,
                out printerDateTime);
        }

        public override void GetSerialNumbers(out string fpSerial, out string fiscalMemSerial)
        {
            // Received message format - 8 bytes of FISCAL PRINTER FACTORY NUMBER, 1 byte Code (S - by the device developer; D - by the distributor),
            // 8 bytes of FISCAL MEMORY FACTORY NUMBER, 1 byte Code (S - by the device developer; D - by the distributor)
            SendMessage(CommandCodes.GetSerialNumbers);

            string data = defaultEnc.GetString(receivedArguments);
            // Takes characters 0 to 7 and 9 to 16, skipping the code byte after each number. The
            // reply must be at least 17 characters long.
            fpSerial = data.Substring(0, 8);
            fiscalMemSerial = data.Substring(0+8+1, 8);
        }

        /// <summary>
        /// The X, Z and EJ reports all use one command with the argument "0", "2" or "3". Their out
        /// values are always empty, and nothing is read from the reply.
        /// </summary>
        public override void DailyXReport(bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts)
        {
            SendMessage(CommandCodes.DailyReport, defaultEnc.GetBytes("0"));
            closure = string.Empty;
            amounts = new Dictionary<FiscalPrinterTaxGroup, double>();
        }

        public override void DailyZReport(bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts)
        {
            SendMessage(CommandCodes.DailyReport, defaultEnc.GetBytes("2"));
            closure = string.Empty;
            amounts = new Dictionary<FiscalPrinterTaxGroup, double>();
        }

        public override void DailyEJReport(bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts)
        {
            SendMessage(CommandCodes.DailyReport, defaultEnc.GetBytes("3"));
            closure = string.Empty;
            amounts = new Dictionary<FiscalPrinterTaxGroup, double>();
        }

        /// <summary>
        /// Both numbers are clamped to 0..9999 and then put in ascending order. For example, 120
        /// and 45 give "45;120", and -5 and 20000 give "0;9999".
        /// </summary>
        public override void DetailFMReportByNumbers(int start, int end)
        {
            var final = new List<byte>();
            start = Math.Min(start, 9999);
            start = Math.Max(start, 0);
            end = Math.Min(end, 9999);
            end = Math.Max(end, 0);
            int smallest = Math.Min(end, start);
            int largest = Math.Max(end, start);
            final.AddRange(defaultEnc.GetBytes(smallest.ToString(CultureInfo.InvariantCulture)));
            final.AddRange(defaultEnc.GetBytes(";"));
            final.AddRange(defaultEnc.GetBytes(largest.ToString(CultureInfo.InvariantCulture)));

            SendMessage(CommandCodes.DetailFMReportByNumbers, final.ToArray());
        }

        /// <summary>
        /// Sends the two report numbers as decimal text joined by ';', under the short-report
        /// command code.
        /// </summary>
        public override void ShortFMReportByNumbers(int start, int end)
        {
            var final = new List<byte>();
            start = Math.Min(start, 9999);
            start = Math.Max(start, 0);
            int smallest = Math.Min(end, start);
            end = Math.Min(end, 9999);
            end = Math.Max(end, 0);
            int largest = Math.Max(end, start);
            final.AddRange(defaultEnc.GetBytes(smallest.ToString(CultureInfo.InvariantCulture)));
            final.AddRange(defaultEnc.GetBytes(";"));
            final.AddRange(defaultEnc.GetBytes(largest.ToString(CultureInfo.InvariantCulture)));

            SendMessage(CommandCodes.ShortFMReportByNumbers, final.ToArray());
        }

        /// <summary>
        /// Each date is sent as six digits: day, month and two-digit year. They go out in the order
        /// given, with no check that start comes before end.
        /// </summary>
        public override void DetailFMReportByDates(DateTime start, DateTime end)
        {
            var final = new List<byte>();
            final.AddRange(defaultEnc.GetBytes(start.ToString("ddMMyy")));
            final.AddRange(defaultEnc.GetBytes(";"));
            final.AddRange(defaultEnc.GetBytes(end.ToString("ddMMyy")));

            SendMessage(CommandCodes.DetailFMReportByDates, final.ToArray());
        }

        public override void ShortFMReportByDates(DateTime start, DateTime end)
        {
            var final = new List<byte>();
            final.AddRange(defaultEnc.GetBytes(start.ToString("ddMMyy")));
            final.AddRange(defaultEnc.GetBytes(";"));
            final.AddRange(defaultEnc.GetBytes(end.ToString("ddMMyy")));

            SendMessage(CommandCodes.ShortFMReportByDates, final.ToArray());
        }

        /// <summary>
        /// Sends an explicitly empty argument array, which BuildMessage frames the same way as no
        /// arguments.
        /// </summary>
        public override void OperatorsReport()
        {
            SendMessage(CommandCodes.OperatorsReport, new byte[0]);
        }

        /// <summary>
        /// When no cash box was reported at connect, the call returns without sending anything.
        /// </summary>
        public override void OpenCashDrawer()
        {
            if (isCashBoxConnected) SendMessage(CommandCodes.OpenCashDrawer);
        }

        /// <summary>
        /// Sends "0000" + password + ";0;amount", where "0" is the cash method code. The amount is
        /// rounded to cents and capped at 9999999 with no lower bound.
        /// </summary>
        public override void RegisterCash(double amount)
        {
            var str = new StringBuilder("0000");
            str.Append(operatorPassword);
            str.Append(';');
            str.Append(GetPaymentMethodString(BasePaymentType.Cash));
            str.Append(';');
            amount = Math.Round(amount, 2, MidpointRounding.AwayFromZero);
            amount = Math.Min(amount, 9999999);
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = string.Empty;
            str.Append(amount.ToString("0.00", nfi));
            SendMessage(CommandCodes.RegisterCash, GetTextBytes(str.ToString()));
        }

        public virtual void DisplayClear()
        {
            SendMessage(CommandCodes.DisplayClear);
        }

        public virtual void DisplayShowDateTime()
        {
            SendMessage(CommandCodes.DisplayShowDateTime);
        }

        public virtual void DisplayLowerText(string text)
        {
            // Str.Trim is given the 20-character display width. Text that ends up empty is sent as
            // one space, so the command always carries data.
            text = Str.Trim(text, displayCharsPerLine, false);
            if (text.Length == 0)
            {
                text = " ";
            }

            SendMessage(CommandCodes.DisplaySetLowerText, GetTextBytes(text));
        }

        public virtual void DisplayUpperText(string text)
        {
            text = Str.Trim(text, displayCharsPerLine, false);
            if (text.Length == 0)
            {
                text = " ";
            }

            SendMessage(CommandCodes.DisplaySetUpperText, GetTextBytes(text));
        }

        /// <summary>
        /// A group outside A to H is sent as "B".
        /// </summary>
        private string GetTaxGroupString(FiscalPrinterTaxGroup group)
        {
            switch (group)
            {
                case FiscalPrinterTaxGroup.A: return "A";
                case FiscalPrinterTaxGroup.B: return "B";
                case FiscalPrinterTaxGroup.C: return "C";
                case FiscalPrinterTaxGroup.D: return "D";
                case FiscalPrinterTaxGroup.E: return "E";
                case FiscalPrinterTaxGroup.F: return "F";
                case FiscalPrinterTaxGroup.G: return "G";
                case FiscalPrinterTaxGroup.H: return "H";
                default: return "B";
            }
        }

        /// <summary>
        /// Repeats the NOT_READY/READY handshake up to 1000 times under a shorter read timeout, and
        /// returns true once READY comes back. If NOT_READY is not echoed, TimeoutException is
        /// thrown, which SendMessage treats as a failed attempt. The finally block restores the
        /// original timeout on every path.
        /// </summary>
        protected virtual bool WaitForPrinterReady()
        {
            var originalTimeout = Connector.ReadTimeout;
            var isReady = false;
            try
            {
                Connector.ReadTimeout = printerCheckTimeout;
                for (var i = 0; i < 1000; i++)
                {
                    byte response;
                    // ReceiveByte can also throw TimeoutException here, which leaves the method
                    // the same way as a wrong echo.
                    Connector.SendMessage(new byte[] { MARKER_NOT_READY });
                    response = Connector.ReceiveByte();
                    if (response != MARKER_NOT_READY) throw new TimeoutException();
                    
                    // A timeout on the READY answer is swallowed. response then still holds
                    // NOT_READY, so the loop simply tries again.
                    try
                    {
                        Connector.SendMessage(new byte[] { MARKER_READY });
                        response = Connector.ReceiveByte();
                    }
                    catch (TimeoutException) { }

                    if (response == MARKER_READY)
                    {
                        isReady = true;
                        break;
                    }
                }
            }
            finally
            {
                Connector.ReadTimeout = originalTimeout;
            }
            return isReady;
        }

        /// <summary>
        /// Frame layout: STX, length byte, sequence byte, command, arguments, two checksum bytes
        /// and ETX, so a frame is always 7 bytes longer than its arguments. The length byte is the
        /// argument count + 3 + 0x20; for example, 5 argument bytes give 0x28.
        /// </summary>
        private byte[] BuildMessage(byte command, byte[] commandArgs)
        {
            // Create message and add required bytes
            var message = new List<byte>();
            //битове 0-4 – идентификатор на съобщение - STX
            message.Add(MARKER_STX);
            //битове 5-12 - <Number of bytes следващи това байте без ETX> + $20
            message.Add((byte)(commandArgs.Length + 3 + 0x20));
            message.Add((byte)frameSeqNumber); //битове 13-20

            message.Add(command); //битове 21-28

            message.AddRange(commandArgs);
            //Check Sum
            int checkSum = 0;

            // The XOR starts at index 1, so STX is not included and ETX is not yet added. Each
            // 4-bit half of the result is sent as 0x30 plus its value; for example, a half of 0xA
            // becomes 0x3A.
            for (int i = 1; i < message.Count; i++)
            {
                checkSum = checkSum ^ message[i];
            }

            //$30+High hex digit на Check Sum 
            message.Add((byte)(((checkSum >> 4) & 0xF) + 0x30));
            //$30+Low hex digit на Check Sum
            message.Add((byte)((checkSum & 0x0F) + 0x30));
            //ETX не се включва в контролната сума
            message.Add(MARKER_ETX);

            return message.ToArray();
        }

        //Send Command
        protected void SendMessage(CommandCodes command, params byte[] commandArgs)
        {
            // Converts the enum to its byte. Enum names that share a value therefore send the same
            // command byte.
            SendMessage((byte)command, commandArgs);
        }

        /// <summary>
        /// Tries up to MaxSendRetries times and resends the same frame, with the same sequence
        /// byte, each time. A not-ready printer or a send timeout retries at once. A NACK or an
        /// empty reply waits SendRetryWait first. Any other exception from parsing ends the call.
        /// When all attempts fail, the last attempt decides the result: not ready gives a
        /// PrinterNotReady warning, anything else a NoConnection error, and both are thrown.
        /// </summary>
        private void SendMessage(byte command, byte[] commandArgs)
        {
            bool driverTimeOut = false;
            // The same lock covers sending and receiving, so two threads cannot interleave frames
            // or replies.
            lock (syncRoot) // because command and retCommand should be treated as atomic operations!
            {
                // Build message and add required bytes
                byte[] message = BuildMessage(command, commandArgs);
                for (int i = 0; i < Connector.MaxSendRetries; i++)
                {
                    // A dropped link fails at once instead of using up the retries.
                    if (!Connector.IsConnected)
                    {
                        lastErrorState.SetError(ErrorDescription.NoConnection);
                        throw new HardwareErrorException(lastErrorState);
                    }
                    driverTimeOut = false;
                    try
                    {
                        driverTimeOut = !WaitForPrinterReady();
                        if (driverTimeOut) continue;
                        
                        Connector.SendMessage(message);
                    }
                    catch (TimeoutException) { continue; }

                    try
                    {
                        receivedMessage = ReceiveMessage();
                        ProcessMessage(receivedMessage); //processes the received message
                        lastErrorState.Command = command;
                        // The sequence number advances before errors are checked, so a command the
                        // printer refuses still moves it on.
                        if (++frameSeqNumber >= 159) frameSeqNumber = 32;
                        // Errors from an ACK or NACK reply are thrown straight away and are not
                        // retried.
                        if (lastErrorState.Errors.Count > 0)
                        {
                            throw new HardwareErrorException(lastErrorState);
                        }
                        return; // Success, exit loop and method
                    }
                    catch (CommandNotAcknowledgedException) { }

                    Thread.Sleep(Connector.SendRetryWait);
                }
            }

            if (driverTimeOut)
            {
                lastErrorState.SetWarning(ErrorDescription.PrinterNotReady);
            }
            else
            {
                lastErrorState.SetError(ErrorDescription.NoConnection);
            }
            throw new HardwareErrorException(lastErrorState);
        }

        /// <summary>
        /// Reads the reply one byte at a time until it has the length that its first byte implies.
        /// retries counts only consecutive timeouts, because each byte received resets it. A first
        /// byte of any other value ends the read with that single byte, which ProcessMessage then
        /// ignores.
        /// </summary>
        private byte[] ReceiveMessage()
        {
            var msg = new List<byte>();
            int expectedLength = 1;
            receivedMessageType = MARKER_ACK;
            receivedFrameSeqNumber = 0;
            receivedCommand = 0;
            receivedMessage = new byte[0];
            // The error state is cleared before every reply, so only the flags that this exchange
            // sets remain in it.
            lastErrorState.Clear();
            int retries = 0;
            while (retries < Connector.MaxReceiveRetries)
            {
                try
                {
                    byte newByte = Connector.ReceiveByte();
                    retries = 0;
                    msg.Add(newByte);
                    //  *	За получения байт анализира дали е STX 0x02, ACK 0x06, NAK 0x15 или RET 0x0E. 
                    //  *	При получаване на STX дължината е известна и след като всички байтове постъпят дали PC-то извлича изпратените данни. 
                    if (msg.Count == 1)
                    {
                        // Ready bytes and a RETRY byte in first position are dropped, and reading
                        // goes on for the real reply.
                        receivedMessageType = newByte;
                        switch (newByte)
                        {
                            case MARKER_NOT_READY:
                            case MARKER_READY: // to prevent skipping of +1char
                                msg.Clear();
                                Thread.Sleep(Connector.ReceiveRetryWait);
                                continue;
                            case MARKER_RETRY:
                                msg.Clear();
                                break;
                            // For a data reply the second byte gives the length: that byte minus
                            // 0x20, plus 2, bytes in all. For example, 0x28 means 10 bytes.
                            case MARKER_STX: //Evaluates length from third byte of message
                                expectedLength = 2;
                                break;
                            case MARKER_ACK:
                                expectedLength = 7;
                                break;
                            // expectedLength stays at 1, so the single NACK byte ends the read.
                            case MARKER_NACK:
                                lastErrorState.SetError(ErrorDescription.InvalidCommandToPrinter);
                                break;
                        }
                    }
                    else if (receivedMessageType == MARKER_STX && msg.Count == 2)
                    {
                        expectedLength = newByte - 0x20 + 2;
                    }
                    if (msg.Count >= expectedLength) break;
                }
                catch (TimeoutException)
                {
                    Thread.Sleep(Connector.ReceiveRetryWait);
                    retries++;
                }
                catch (UnauthorizedAccessException)
                {
                    Thread.Sleep(Connector.ReceiveRetryWait);
                    retries++;
                }
            }

            // An empty reply, which means every read timed out, or a NACK marker as the fifth byte
            // raises CommandNotAcknowledgedException. SendMessage catches it and retries.
            if (msg.Count == 0 || (msg.Count > 4 && msg[4] == MARKER_NACK))
            {
                throw new CommandNotAcknowledgedException("The command syntax is good, but the command sent not applicable.");
            }
            return msg.ToArray();
        }

        //Method for handling the returned messages
        private void ProcessMessage(byte[] msg)
        {
            //Проверяваме възможно най-много параметри за да сме сигурни, че имаме получен правилен отговор
            //    1.	Правилна дължина
            //    2.	Правилен маркер за начало 
            //    3.	Правилна контролна сума
            //    4.	Правилен маркер за край
            //Ако в получения отговор има изключения, те се довързаняват като грешкови стойности към класа за грешка
            //Ако има изключение при някой от критериите по горе, комуникацията се прекратява и изпраща грешката на по-голямо ниво

            if (msg == null) throw new ArgumentNullException("msg");
            // Only the leading byte and, for an acknowledge reply, the length and the final ETX
            // are checked. A reply of any other type leaves the state untouched.
            if (msg.Length < 1) throw new DataException();

            // - - - NACK - - -
            if (msg[0] == MARKER_NACK)
            {
                if (msg.Length != 1) throw new DataException();

                lastErrorState.Clear();
                lastErrorState.SetError(ErrorDescription.InvalidCommandToPrinter);
            }
            // - - - ACK - - -
            // current frame is acknowledged by Normevio Printer
            else if (msg[0] == MARKER_ACK)
            {
                // The acknowledge reply must be exactly 7 bytes: marker, sequence byte, error
                // code, warning code and, at index 6, ETX.
                if (msg.Length != 7) throw new DataException();

                //msg[0] – маркера за подтвърждение, докато всичко е наред е $06
                if (msg[0] != MARKER_ACK) throw new DataException();
                if (msg[6] != MARKER_ETX) throw new DataException();

                receivedFrameSeqNumber = msg[1];
                //Getting Command Error  And Command Warnings
                ProcessMessageAck(msg[2], msg[3]);
            }
            // - - - STX - - -
            else if (msg[0] == MARKER_STX)
            {
                // Copies the length byte minus 0x20 minus 3 bytes from index 4 onward. For
                // example, a length byte of 0x28 copies 5 bytes.
                int messageLength = (msg[1] - 0x20) - 3;
                receivedFrameSeqNumber = msg[2];
                receivedCommand = msg[3];
                var retvalData = new List<byte>();
                for (int i = 0; i < messageLength; i++)
                {
                    retvalData.Add(msg[i + 4]);
                }

                receivedArguments = retvalData.ToArray();
            }
        }

        /// <summary>
        /// Clears the state, then maps one error code and one warning code to flags; codes not
        /// listed add nothing. Some warning codes are recorded with SetError, and SendMessage
        /// throws whenever lastErrorState.Errors is not empty after this.
        /// </summary>
        private void ProcessMessageAck(byte commandError, byte commandWarning)
        {
            // = = = ERRORS
            lastErrorState.Clear();
            switch (commandError)
            {
                case 0x31: lastErrorState.SetError(ErrorDescription.PrinterBigRestFM); break;
                case 0x32: lastErrorState.SetError(ErrorDescription.ActiveEJMoreThan90Percent); break;
                case 0x33: lastErrorState.SetWarning(ErrorDescription.PrinterAlmostFullFM); break;
                case 0x34:
                case 0x35:
                case 0x37: lastErrorState.SetInformation(ErrorDescription.PrinterHasOpenFiscalReceipt); break;
                case 0x36: lastErrorState.SetInformation(ErrorDescription.PrinterHasOpenNoneFiscalReceipt); break;
                case 0x38: lastErrorState.SetError(ErrorDescription.PrinterHasOpenNoneFiscalReceipt); break;
                case 0x39: lastErrorState.SetError(ErrorDescription.PrinterHasOpenPaymentFiscalReceipt); break;
                case 0x43: lastErrorState.SetError(ErrorDescription.PrinterHasOpenPaymentFiscalReceipt); break;
                case 0x45: lastErrorState.SetError(ErrorDescription.PrinterPowerDown); break;
                case 0x46: lastErrorState.SetError(ErrorDescription.InconsistentDataInPrinterSetZero); break;
                default:
                    break;
            }

            // = = = WARNINGS
            switch (commandWarning)
            {
                case 0x31: lastErrorState.SetError(ErrorDescription.PrinterNeedsTimeReset); break;
                case 0x32:
                case 0x33: lastErrorState.SetError(ErrorDescription.NullSaleAmount); break;
                case 0x34:
                case 0x35:
                case 0x36: lastErrorState.SetInformation(ErrorDescription.IncorrectPassword); break;
                case 0x37: lastErrorState.SetInformation(ErrorDescription.InconsistentDataInPrinterSetZero); break;
                case 0x38: lastErrorState.SetError(ErrorDescription.DeviceSerialNumberAlreadySet); break;
                case 0x39: lastErrorState.SetError(ErrorDescription.NullTotalOfItemsWhileStornoTypeSubotal); break;
                default:
                    break;
            }
        }

        #region Enums
        /// <summary>
        /// The values are the command bytes placed in each frame.
        /// </summary>
        protected enum CommandCodes
        {
            GetStatus = 0x20, DisplayClear = 0x24, DisplaySetUpperText = 0x25,
            DisplaySetLowerText = 0x26, DisplayShowDateTime = 0x28, PaperCut = 0x29,
            OpenCashDrawer = 0x2A, PaperFeed = 0x2B, OpenNonFiscal = 0x2E, CloseNonFiscal = 0x2F,
            OpenFiscal = 0x30, AddItem = 0x31, SubTotal = 0x33, Payment = 0x35,
            ForceCloseFiscal = 0x36, PrintFreeText = 0x37, CloseFiscal = 0x38, PrintDuplicate = 0x3a,
            RegisterCash = 0x3B, SetVATRates = 0x42, SetDateTime = 0x48, SetGraphicalLogoBitmap = 0x4C,
            GetSerialNumbers = 0x60, GetVATRates = 0x62, GetDateTime = 0x68, GetCurrentCheckInfo = 0x72,
            DetailFMReportByNumbers = 0x78, ShortFMReportByNumbers = 0x79, DetailFMReportByDates = 0x7a,
            ShortFMReportByDates = 0x7b, DailyReport = 0x7c, OperatorsReport = 0x7d,

            /// <summary>
            /// PrintOptions, PrintTextFiscal and GetFiscalStatus share their values with PaperFeed,
            /// ForceCloseFiscal and SetGraphicalLogoBitmap, so each pair sends the same byte.
            /// </summary>
            PrintOptions = 0x2B,
            AddDisplayGood = 0x34,
            PrintTextFiscal = 0x36,
            PrintClientInfo = 0x39,
            GetFiscalStatus = 0x4C,
            GetTaxNumber = 0x63,
            GetCheckStatus = 0x67,
            GetLastDocumentNumber = 0x71,
            SetPrintFonts = 0x91
        }
        #endregion
    }
}
