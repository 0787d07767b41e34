/*
 * Drives a serial cash-receipt printer through a queued request/reply protocol served by a
 * background receiver thread. Public receipt operations build argument bytes and call SendCommand,
 * which queues a ZekaMessage, wakes the receiver thread and blocks for up to one second on its
 * response signal. The receiver thread frames each queued message with CreateSendBytes, writes it
 * and reads the reply in Sender, then handles unsolicited "receipt printed" notices by
 * acknowledging them and releasing CloseFiscal. The queue, the received-message fields, the error
 * slot and three AutoResetEvents are shared by the caller thread and the receiver thread. Connect
 * must run first because it starts that thread and fetches the serial number that becomes the
 * logical address in later frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using System.Resources;

using Mono.Addins;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;
using System.Management;

namespace Warehouse.Hardware.Normevio
{
    public abstract class ZekaPrinter : CashReceiptPrinterBase<SerialDeviceConnector>
    {
        #region Constructors
        /// <summary>
        /// Incoming serial data signals the same event as a new queued message, so the receiver
        /// loop wakes early either to send or to read.
        /// </summary>
        public ZekaPrinter()
        {
            Connector.DataReceived += new EventHandler(ZekaPrinter_DataReceived);
        }
        #endregion

        #region Enumerations

        /// <summary>
        /// Each value is an ASCII character that is written as the command byte of a frame, and a
        /// received command character is cast back to this enum in ParseMessage.
        /// </summary>
        protected enum CommandCodes : int
        {
            OpenFiscal      = 'a',
            AddItem         = 'p',
            Payment         = 'q',
            CloseFiscal     = 'z',
            ReceiptPrinted  = 'c',
            GetSerialNumber = '?',
            Acknoledgement  = 'w',
            PaperFeed       = '+',
            PaperCut        = ')',
            PrintTextFiscal = 't',
        }

        #endregion

        #region Nested classes

        /// <summary>
        /// One queued request; SendRetries starts at MSG_SEND_RETRIES (5) and bounds how many times
        /// Sender writes the frame and waits for a reply.
        /// </summary>
        protected class ZekaMessage
        {
            #region Member variables

            private CommandCodes command;
            private IEnumerable<Byte> commandArgs;
            private Int32 sendRetries = ZekaPrinter.MSG_SEND_RETRIES;

            #endregion

            #region Constructors

            public ZekaMessage()
            { }

            #endregion

            #region Properties

            public CommandCodes Command
            {
                get { return command; }
                set { command = value; }
            }

            public IEnumerable<Byte> CommandArgs
            {
                get { return commandArgs; }
                set { commandArgs = value; }
            }

            public Int32 SendRetries
            {
                get { return sendRetries; }
                set { sendRetries = value; }
            }

            #endregion
        }

        #endregion

        #region Constants

        /// <summary>
        /// All timing constants are in milliseconds, except the two retry counts.
        /// </summary>
        protected const Int32 MSG_RECEIVER_POLL_WAIT = 1000;
        protected const Int32 MSG_RECEIVE_RETRIES = 10;
        protected const Int32 MSG_RECEIVE_RETRY_WAIT = 500;
        protected const Int32 MSG_SEND_RETRIES = 5;
        protected const Int32 MSG_SEND_RETRY_WAIT = 50;
        protected const Int32 RECEIPT_GENERATE_WAIT = 10000;
        protected const Int32 MSG_SEND_TIMEOUT = 1000;
        #endregion

        #region Member variables

        /// <summary>
        /// Frame bytes: replies are recognised by their first byte being one of start, retry, ACK
        /// or NACK, and every frame ends with markerEnd.
        /// </summary>
        protected Byte markerStart = 0xAA;
        protected Byte markerEnd = 0x0A;
        protected Byte markerRetry = 0x0E;
        protected Byte markerACK = 0x06;
        protected Byte markerNACK = 0x15;
        protected Int32 logicalAddressLength = 6;

        /// <summary>
        /// Set from the printer serial number in Initialize and sent in every frame except the
        /// serial-number request, so it must be set before any other command.
        /// </summary>
        protected String logicalAddress;
        protected Queue<ZekaMessage> sendQueue = new Queue<ZekaMessage>();

        /// <summary>
        /// Written by the receiver thread and read after SendCommand returns, e.g. by
        /// GetSerialNumber.
        /// </summary>
        protected CommandCodes receivedCommand;
        protected Byte[] receivedMessage;
        protected Byte[] receivedArguments;

        /// <summary>
        /// sendResetEvent wakes the receiver, responseResetEvent releases the waiting caller, and
        /// receiptPrintedEvent releases CloseFiscal.
        /// </summary>
        private AutoResetEvent sendResetEvent = new AutoResetEvent(false);
        private AutoResetEvent responseResetEvent = new AutoResetEvent(false);
        private AutoResetEvent receiptPrintedEvent = new AutoResetEvent(false);

        private Thread receiveThread = null;
        /// <summary>
        /// Holds a hardware error raised on the receiver thread so SendCommand can rethrow it on
        /// the caller thread.
        /// </summary>
        private Exception receivedException = null;

        #endregion

        #region Overridden methods

        /// <summary>
        /// The serial-number request carries no logical address, which is why it can run before
        /// SetLogicalAddress has a value.
        /// </summary>
        public override void Initialize()
        {
            String serialNumber = GetSerialNumber();
            SetLogicalAddress(serialNumber);
        }

        /// <summary>
        /// The receiver thread has to be running before Initialize, because SendCommand only queues
        /// work and waits for that thread to perform it.
        /// </summary>
        public override void Connect(ConnectParametersCollection parameters)
        {
            try
            {
                if (!Connector.IsConnected)
                {
                    Connector.Connect();
                }
                if (receiveThread == null)
                {
                    receiveThread = new Thread(new ThreadStart(Receiver));
                    receiveThread.Start();
                }
                Initialize();
            }
            catch (IOException ioe)
            {
                // I/O and access failures while opening the port or exchanging the first messages
                // are reported as critical hardware errors.
                throw new HardwareErrorException(new ErrorState(Resources.IOError, HardwareErrorSeverity.Critical), ioe);
            }
            catch (UnauthorizedAccessException uae)
            {
                throw new HardwareErrorException(new ErrorState(Resources.IOError, HardwareErrorSeverity.Critical), uae);
            }
            base.Connect(parameters);
        }

        public override void Disconnect()
        {
            // Clearing the field lets a later Connect start a fresh receiver thread.
            if (receiveThread != null)
            {
                receiveThread.Abort();
                receiveThread = null;
            }

            if (Connector != null && Connector.IsConnected)
            {
                Connector.Disconnect();
            }
        }
        /// <summary>
        /// Non-fiscal printing is carried out with the same fiscal commands: open a receipt, print
        /// text lines, then close with a zero cash payment.
        /// </summary>
        public override void OpenNonFiscal(bool isKitchenReceipt)
        {
            RequestSerialNumber();
            OpenFiscal();
        }
        public override void PrintTextNonFiscal(String text)
        {
            PrintTextFiscal(text, TextAlign.Left);
        }
        public override void CloseNonFiscal()
        {
            Payment(0, BasePaymentType.Cash);
            CloseFiscal(out _);
        }

        public override void OpenFiscal()
        {
            RequestSerialNumber();
            SendCommand(CommandCodes.OpenFiscal, new Byte[0]);
        }
        /// <summary>
        /// Arguments are a 24-character upper-cased name, six-digit price, "0", six-digit quantity,
        /// "0"; e.g. price 10 with extraPercent 5 becomes 10.5, then 1050, sent as "001050", and
        /// quantity 1.5 becomes 1500, sent as "001500".
        /// </summary>
        public override void AddItem(string itemCode, string itemName, double quantity, string measUnit, double price, double vatPercent, double extraPercent, FiscalPrinterTaxGroup taxGroup, long itemId = 0)
        {
            var commandArgs = new List<Byte>();
            if (itemName.Length > 24)
            {
                itemName = itemName.Substring(0, 24);
            }
            else if (itemName.Length < 24)
            {
                itemName = itemName.PadRight(24, ' ');
            }
            commandArgs.AddRange(GetTextBytes(itemName.ToUpper()));

            if (extraPercent != 0)
            {
                // The markup is folded into the unit price because only the adjusted price is sent
                // to the printer.
                price = price + ((price * extraPercent) / 100);
            }

            if (price > 999999)
            {
                price = 999999;
            }
            // Price is sent in hundredths; AwayFromZero rounds an exact half upward in magnitude,
            // so 12.5 becomes 13 instead of banker's rounding to 12.
            price = Math.Round(price * 100, MidpointRounding.AwayFromZero);
            commandArgs.AddRange(defaultEnc.GetBytes(((Int32)price).ToString("D6")));

            commandArgs.AddRange(defaultEnc.GetBytes("0"));

            if (quantity > 999999)
            {
                quantity = 999999;
            }
            // Quantity is sent in thousandths, so 0.25 becomes 250 and is sent as "000250".
            quantity = Math.Round(quantity * 1000, MidpointRounding.AwayFromZero);
            commandArgs.AddRange(defaultEnc.GetBytes(((Int32)quantity).ToString("D6")));

            commandArgs.AddRange(defaultEnc.GetBytes("0"));

            SendCommand(CommandCodes.AddItem, commandArgs.ToArray());
        }
        /// <summary>
        /// Arguments are "0", a one-character type code ("1" for card, "0" for bank transfer, "P"
        /// for cash and any other type), then a resource label text.
        /// </summary>
        public override void Payment(double amountPaid, BasePaymentType paymentMethod, long paymentId = 0)
        {
            var commandArgs = new List<Byte>();
            commandArgs.AddRange(defaultEnc.GetBytes("0"));
            switch (paymentMethod)
            {
                case BasePaymentType.Card:
                    commandArgs.AddRange(defaultEnc.GetBytes("1"));
                    commandArgs.AddRange(GetTextBytes(Resources.CashPayment));
                    break;
                case BasePaymentType.BankTransfer:
                    commandArgs.AddRange(defaultEnc.GetBytes("0"));
                    commandArgs.AddRange(GetTextBytes(Resources.BankPayment));
                    break;
                default:
                    commandArgs.AddRange(defaultEnc.GetBytes("P"));
                    commandArgs.AddRange(GetTextBytes(Resources.CashPayment));
                    break;
            }

            SendCommand(CommandCodes.Payment, commandArgs.ToArray());
        }

        /// <summary>
        /// The close command returns once acknowledged, but the printer reports the finished
        /// receipt later; the receiver thread sets receiptPrintedEvent when that notice arrives,
        /// and the wait gives up silently after 10 seconds.
        /// </summary>
        public override void CloseFiscal(out string message)
        {
            message = string.Empty;
            SendCommand(CommandCodes.CloseFiscal, new Byte[0]);
            // Wait 10 seconds for receipt printing
            receiptPrintedEvent.WaitOne(RECEIPT_GENERATE_WAIT, false);
        }

        public override void PrintTextFiscal(string text, DriverBase.TextAlign align)
        {
            // Lines are fixed at 22 characters: aligned within that width, padded on the right,
            // and upper-cased.
            text = DriverBase.GetAlignedString(text, 22, align);
            text = text.PadRight(22).ToUpper();
            SendCommand(CommandCodes.PrintTextFiscal, GetTextBytes(text));
        }
        public override void PaperFeed(Int32 lines)
        {
            // One feed command is sent per line, so zero or a negative count sends nothing.
            for (Int32 i = 0; i < lines; ++i)
            {
                SendCommand(CommandCodes.PaperFeed, new Byte[0]);
            }
        }
        public override void PaperCut()
        {
            SendCommand(CommandCodes.PaperCut, new Byte[0]);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Same request as GetSerialNumber, but the reply is not parsed; it is sent with its own
        /// retry count instead of the default of five.
        /// </summary>
        private void RequestSerialNumber()
        {
            var msg = new ZekaMessage();
            msg.Command = CommandCodes.GetSerialNumber;
            msg.SendRetries = MSG_SEND_RETRY_WAIT;

            SendCommand(msg);
        }

        /// <summary>
        /// Normalises the serial to exactly logicalAddressLength characters: "12345678" becomes
        /// "123456" and "1234" becomes "123400".
        /// </summary>
        private void SetLogicalAddress(String serialNumber)
        {
            logicalAddress = serialNumber;
            if (logicalAddress.Length > logicalAddressLength)
            {
                logicalAddress = logicalAddress.Substring(0, logicalAddressLength);
            }
            else if (logicalAddress.Length < logicalAddressLength)
            {
                logicalAddress = logicalAddress.PadRight(logicalAddressLength, '0');
            }
        }

        /// <summary>
        /// Reads receivedMessage, which Sender stored on the receiver thread before it signalled
        /// the response; if that reply does not start with the retry marker, receivedArguments is
        /// empty and the address later pads to "000000".
        /// </summary>
        private String GetSerialNumber()
        {
            SendCommand(CommandCodes.GetSerialNumber, new Byte[0]);
            ParseMessage(receivedMessage);

            return new String(defaultEnc.GetChars(receivedArguments));
        }

        private void SendCommand(CommandCodes command, Byte[] args)
        {
            var msg = new ZekaMessage();
            msg.Command = command;
            msg.CommandArgs = args;

            SendCommand(msg);
        }

        /// <summary>
        /// The response event is reset before queueing so that a signal left over from an earlier
        /// command cannot release this wait. A timeout without a stored exception becomes a
        /// DeviceTimeout error, and a stored exception is rethrown here.
        /// </summary>
        private void SendCommand(ZekaMessage msg)
        {
            receivedException = null;
            responseResetEvent.Reset();
            sendQueue.Enqueue(msg);
            sendResetEvent.Set();
            if (!responseResetEvent.WaitOne(MSG_SEND_TIMEOUT, false) &&
                 receivedException == null)
            {
                lastErrorState.SetError(Resources.DeviceTimeout);
                throw new HardwareErrorException(lastErrorState, null);
            }
            if (receivedException != null)
            {
                throw receivedException;
            }
        }

        /// <summary>
        /// Frame layout: start marker (ACK marker for acknowledgements), logical address unless
        /// requesting the serial, command character and arguments unless acknowledging, two
        /// checksum characters, end marker.
        /// </summary>
        private Byte[] CreateSendBytes(CommandCodes command, IEnumerable<Byte> arguments)
        {
            var result = new List<Byte>();
            // marker
            result.Add((command == CommandCodes.Acknoledgement) ? markerACK : markerStart);

            // Logical address
            if (command != CommandCodes.GetSerialNumber)
            {
                result.AddRange(GetTextBytes(logicalAddress));
            }

            if (command != CommandCodes.Acknoledgement)
            {
                // Command number
                result.Add((Byte)command);
                // Command arguments
                if (arguments != null)
                {
                    result.AddRange(arguments);
                }
            }

            // Checksum
            Int32 checkSum = 0;
            // XOR of every byte so far, markers included; each nibble is then offset from '0', so
            // a checksum of 0x3C is sent as '3' followed by '<' (0x30 + 12).
            for (Int32 i = 0; i < result.Count; ++i)
            {
                checkSum ^= result[i];
            }
            result.Add((Byte)(((checkSum >> 4) & 0xF) + (Byte)'0'));
            result.Add((Byte)((checkSum & 0xF) + (Byte)'0'));

            //end
            result.Add(markerEnd);

            return result.ToArray();
        }

        /// <summary>
        /// Runs on the receiver thread and returns on success; after SendRetries failed attempts it
        /// throws, which the receiver loop stores for SendCommand to rethrow.
        /// </summary>
        private void Sender(ZekaMessage sMsg)
        {
            Byte[] sendBytes = CreateSendBytes(sMsg.Command, sMsg.CommandArgs);
            Boolean isNAck = false;

            for (Int32 i = 0; i < sMsg.SendRetries; ++i)
            {
                try
                {
                    // A write timeout is ignored here; the reply read below decides whether the
                    // attempt counts.
                    Connector.SendMessage(sendBytes);
                }
                catch (TimeoutException)
                { }

                // Received messages will be handled by the receiver
                if (sMsg.Command == CommandCodes.Acknoledgement)
                {
                    // An acknowledgement gets no reply from the printer, so it is written once and
                    // no reply is read.
                    return;
                }

                try
                {
                    // Kept in a field so GetSerialNumber can parse this reply after SendCommand
                    // returns.
                    receivedMessage = ReceiveMessage();

                    if (receivedMessage[0] == markerACK ||
                        receivedMessage[0] == markerRetry)
                    {
                        //Message acknowledged
                        //or 
                        //Wrong message transferred to the receiver.
                        return;
                    }
                    // Only attempts that returned bytes update this flag, so the final error
                    // reflects the last reply actually read: NACK gives WrongDataTranferred and
                    // anything else gives DeviceTimeout.
                    isNAck = receivedMessage[0] == markerNACK;
                }
                catch (CommandNotAcknowledgedException)
                { }
                Thread.Sleep(ZekaPrinter.MSG_SEND_RETRY_WAIT);
            }

            if (isNAck)
            {
                lastErrorState.SetError(Resources.WrongDataTranferred);
            }
            else
            {
                lastErrorState.SetError(Resources.DeviceTimeout);
            }
            throw new HardwareErrorException(lastErrorState, null);
        }

        private void ZekaPrinter_DataReceived(object sender, EventArgs e)
        {
            sendResetEvent.Set();
        }

        /// <summary>
        /// Each pass waits up to one second for a signal, sends everything queued, then reads one
        /// unsolicited message if bytes are waiting. Replies to queued commands are consumed inside
        /// Sender, so this read only sees messages the printer starts itself.
        /// </summary>
        private void Receiver()
        {
            Boolean sendError = false;

            while (true)
            {
                try
                {
                    sendResetEvent.WaitOne(MSG_SEND_TIMEOUT, false);
                    while (sendQueue.Count > 0)
                    {
                        var msg = sendQueue.Dequeue();
                        // The flag tells the catch block whether the failure came from a queued
                        // send; only then is the waiting caller released to see the stored
                        // exception.
                        sendError = true;
                        Sender(msg);
                        sendError = false;
                        responseResetEvent.Set();
                    }

                    if (Connector.BytesToRead == 0)
                    {
                        continue;
                    }

                    try
                    {
                        var messageBytes = ReceiveMessage();
                        ParseMessage(messageBytes);
                        switch (receivedCommand)
                        {
                            // The printer expects an acknowledgement of the receipt-printed
                            // notice; only after it is sent is CloseFiscal released.
                            case CommandCodes.ReceiptPrinted:
                                var ackMessage = new ZekaMessage();
                                ackMessage.Command = CommandCodes.Acknoledgement;
                                Sender(ackMessage);
                                receiptPrintedEvent.Set();
                                break;
                        }
                    }
                    catch (CommandNotAcknowledgedException)
                    { }
                }
                catch (HardwareErrorException hee)
                {
                    // Storing instead of rethrowing keeps the loop alive after a hardware error.
                    receivedException = hee;
                    if (sendError)
                    {
                        responseResetEvent.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Collects bytes until markerEnd or a read timeout. Leading bytes are dropped until one of
        /// the four frame markers appears, and each received byte resets the counter, so the ten
        /// retries limit only consecutive access-denied waits of 500 ms.
        /// </summary>
        private Byte[] ReceiveMessage()
        {
            var messageBytes = new List<Byte>();

            for (Int32 i = 0; i < MSG_RECEIVE_RETRIES; ++i)
            {
                try
                {
                    Byte newByte = Connector.ReceiveByte();
                    i = 0;
                    if (!(messageBytes.Count == 0 &&
                            newByte != markerStart &&
                            newByte != markerRetry &&
                            newByte != markerACK &&
                            newByte != markerNACK))
                    {
                        messageBytes.Add(newByte);
                    }

                    if (newByte == markerEnd)
                    {
                        break;
                    }
                }
                catch (TimeoutException)
                {
                    break;
                }
                catch (UnauthorizedAccessException)
                {
                    Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                }
            }

            // Nothing framed arrived; Sender treats this as a failed attempt and the receiver loop
            // ignores it.
            if (messageBytes.Count == 0)
            {
                throw new CommandNotAcknowledgedException(Resources.CorruptedDataTransfer);
            }
            return messageBytes.ToArray();
        }

        /// <summary>
        /// Fills receivedCommand and receivedArguments. A start-marker frame yields its command,
        /// plus five argument bytes for a receipt-printed notice; a retry-marker frame is taken as
        /// the serial-number reply, whose six bytes follow the marker.
        /// </summary>
        private void ParseMessage(Byte[] messageBytes)
        {
            var retVal = new List<Byte>();
            if (messageBytes != null && messageBytes.Length != 0)
            {
                if (messageBytes[0] == markerStart)
                {
                    // The command byte sits at index 7 because it follows the one start marker and
                    // the six logical address bytes; a reply shorter than 8 bytes is treated as
                    // corrupted data.
                    if (messageBytes.Length < 8)
                    {
                        throw new CommandNotAcknowledgedException(Resources.CorruptedDataTransfer);
                    }
                    receivedCommand = (CommandCodes)defaultEnc.GetChars(messageBytes, 7, 1)[0];
                    switch (receivedCommand)
                    {
                        case CommandCodes.ReceiptPrinted:
                            if (messageBytes.Length < 8 + 5)
                            {
                                throw new CommandNotAcknowledgedException(Resources.CorruptedDataTransfer);
                            }
                            for (Int32 i = 8; i < 8 + 5; ++i)
                            {
                                retVal.Add(messageBytes[i]);
                            }
                            break;
                    }
                }
                else if (messageBytes[0] == markerRetry)
                {
                    receivedCommand = CommandCodes.GetSerialNumber;
                    for (Int32 i = 1; i < 6 + (Int32)1; ++i)
                    {
                        retVal.Add(messageBytes[i]);
                    }
                }
            }
            // Any other first byte, or a null or empty message, leaves receivedArguments empty.
            receivedArguments = retVal.ToArray();
        }

        #endregion
    }
}
