using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Warehouse.Data;
using Warehouse.Business.Devices;
using Warehouse.Hardware.Drivers;

namespace Warehouse.Hardware.Sybedor
{
    /// <summary>
    /// Driver class for control Sybedor electronic scales devices.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Scales share the same protocol and hence this basic functionality is shared in this class.
    /// </para>
    /// </remarks>
    public abstract partial class SybedorScale : ElectronicScaleBase<SerialDeviceConnector>
    {
        #region Constants
        protected const int MSG_SEND_RETRIES = 2;
        protected const int MSG_SEND_RETRY_WAIT = 100; // in milliseconds
        protected const int MSG_RECEIVE_RETRIES = 10;
        protected const int MSG_RECEIVE_RETRY_WAIT = 5; // in milliseconds
        #endregion

        #region Data members
        private double _weight;
        private double _price;
        private double _total;

        /// <summary>
        /// Lists the device commands that are supported by this device.
        /// </summary>
        private HashSet<DeviceCommands> _supportedCommands;
        #endregion

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected SybedorScale()
        {
            Init();
        }

        /// <summary>
        /// Initialize reference fields, etc.
        /// </summary>
        private void Init()
        {
            // Most of the devices will require this setting
            Connector.Parity = System.IO.Ports.Parity.Even;

            // Specific to Windows, when replaced will cause the device to not respond.
            if (PlatformHelper.IsWindows)
                Connector.ParityReplace = 0;
        }

        #region Properties implementation

        /// <summary>
        /// Lists the device commands that are supported by this device.
        /// </summary>
        /// <value>
        /// A list of <see cref="DeviceCommands"/> members.
        /// </value>
        public override HashSet<DeviceCommands> SupportedCommands
        {
            get
            {
                return _supportedCommands ?? (_supportedCommands=new HashSet<DeviceCommands>
                    {
                        DeviceCommands.GetPrice,
                        DeviceCommands.GetAmount,
                        DeviceCommands.GetWeight,
                        DeviceCommands.SetPrice
                    });
            }
        }

        protected object SyncRoot
        {
            get { return syncRoot; }
        }

        #endregion

        #region Methods implementation
        public override void Initialize()
        {
            // No initialization procedure for this device
        }

        public override void GetPrice(out double price)
        {
            SendMessage(MessageType.GetValues);
            price = _price;
        }

        public override void GetAmount(out double amount)
        {
            SendMessage(MessageType.GetValues);
            amount = _total;
        }

        public override void GetWeight(out double weight)
        {
            SendMessage(MessageType.GetValues);
            weight = _weight;
        }

        public override void SetPrice(double price)
        {
            // The reply to a price change also refreshes weight, price and total.
            SendMessage(MessageType.SetPrice, price);
        }
        #endregion

        #region Generate Message Buffers

        private static byte[] CreateBytesFromMessage(MessageType messageType, double data)
        {
            StringBuilder messageBuilder = new StringBuilder();
            char nullChr = Convert.ToChar(0);
            switch (messageType)
            {
                case MessageType.Zero:
                    messageBuilder.Append(nullChr);
                    messageBuilder.Append(nullChr);
                    messageBuilder.Append(Convert.ToChar(1));
                    break;
                // Eight zero bytes with the third byte set to 3.
                case MessageType.GetValues:
                    for (int i = 0; i < 8; i++)
                        messageBuilder.Append(nullChr);
                    messageBuilder[2] = Convert.ToChar(3);
                    break;
                case MessageType.SetPrice:
                    messageBuilder.Append(nullChr);
                    messageBuilder.Append(nullChr);
                    messageBuilder.Append(Convert.ToChar(2));
                    // The price is sent in hundredths as at least five digits, least significant
                    // first, each as a raw value 0-9. For example, 12.34 becomes 1234, then
                    // "01234", then bytes 4,3,2,1,0. A negative price puts a '-' into the string,
                    // and int.Parse then throws FormatException.
                    string strVal = ((long) Math.Round(data * 100)).ToString(CultureInfo.InvariantCulture).PadLeft(5, '0');   // invariant culture format
                    for (int i = strVal.Length - 1; i >= 0; i--)
                        messageBuilder.Append(Convert.ToChar(int.Parse(strVal[i].ToString())));
                    break;
            }

            return Encoding.ASCII.GetBytes(messageBuilder.ToString());
        }
        #endregion

        #region IO operations
        /// <summary>
        /// Sends message to the device.
        /// </summary>
        /// <param name="messageType">
        /// A <see cref="MessageType"/> member specifying the message to send.
        /// </param>
        /// <exception cref="HardwareErrorException">
        /// Thrown when a connection error occurs.
        /// </exception>
        private void SendMessage(MessageType messageType)
        {
            SendMessage(messageType, 0);
        }

        private void SendMessage(MessageType messageType, double data)
        {
            //mutual exclusion from simultaneous access from other threads
            byte[] buffer = CreateBytesFromMessage(messageType, data);

            // Keeps each request and its reply together and guards the cached fields shared by the
            // getters.
            lock (SyncRoot)
            {
                for (int i = 0; i < MSG_SEND_RETRIES; i++)
                {
                    try
                    {
                        // Without a connection, and after all attempts fail, this returns without
                        // error. The cached values stay as they were, so the getters return the
                        // last values read.
                        if (!Connector.IsConnected)
                            return;

                        Connector.SendMessage(buffer);
                        
                        var receivedData = ReceiveMessage();
                        // The 17-byte reply holds weight in bytes 0-5 (thousandths), unit price in
                        // bytes 6-10 and total in bytes 11-16 (hundredths). A shorter reply is
                        // treated as unacknowledged so that the request is tried again.
                        if (receivedData.Length < 17)
                            throw new CommandNotAcknowledgedException(Messages.MSG_DEVICE_CONNECTION_ERROR);
                        _weight = GetDoubleFromControl(receivedData, 0, 6) / 1000;
                        _price = GetDoubleFromControl(receivedData, 6, 5) / 100;
                        _total = GetDoubleFromControl(receivedData, 11, 6) / 100;
                        return;
                    }
                    catch (TimeoutException)
                    {
                        // A timeout waits 100 ms before the next attempt. An unacknowledged
                        // command is retried at once.
                        Thread.Sleep(MSG_SEND_RETRY_WAIT);
                    }
                    catch (CommandNotAcknowledgedException)
                    {
                        // Retry
                    }
                    catch (IOException e)
                    {
                        // An I/O failure is not retried. It is reported as a hardware error
                        // straight away.
                        throw new HardwareErrorException(new ErrorState(Messages.MSG_DEVICE_CONNECTION_ERROR, HardwareErrorSeverity.Error), e);
                    }
                }
            }
        }

        /// <summary>
        /// Receive message from device.
        /// <para>
        /// Read response from device of indeterminate length.
        /// </para>
        /// <para>
        /// The response is expected after receiving the first byte from device, until a timeout occurs.
        /// </para>
        /// </summary>
        /// <returns>
        /// Returns a byte array of the response.
        /// </returns>
        /// <exception cref="CommandNotAcknowledgedException">
        /// Thrown when timeout occurs before any data is received from device.
        /// </exception>
        private byte[] ReceiveMessage()
        {
            List<byte> result = new List<byte>();
            int retryCount = 0;
            // Stops after a full 17-byte reply, or after ten timeouts in a row, since each
            // received byte resets the count.
            while ((retryCount < MSG_RECEIVE_RETRIES) && (result.Count < 17))
            {
                try
                {
                    Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                    var b = Connector.ReceiveByte();
                    if (PlatformHelper.IsWindows)
                        result.Add(b);
                    else
                    {
                        // Off Windows only digit values are kept, so the reply keeps the same
                        // positions for GetDoubleFromControl.
                        byte value = Convert.ToByte(b);
                        if (value >= 0 && value <= 9) // range for numeral displays
                            result.Add(value);
                    }
                    retryCount = 0;
                }
                catch (TimeoutException)
                {
                    Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                    retryCount++;
                }
                catch (UnauthorizedAccessException)
                {
                    // Failed to retrieve data, most probably caused by an invalid response.
                    Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                    retryCount++;
                }
            }

            // An empty reply is turned into CommandNotAcknowledgedException so that SendMessage
            // tries again.
            if (result.Count == 0)
                throw new CommandNotAcknowledgedException(Messages.MSG_DEVICE_CONNECTION_ERROR);
            return result.ToArray();
        }

        /// <summary>
        /// Digits arrive least significant first, so they are read backwards. Bytes 5,2,1,0,0,0 at
        /// index 0 with length 6 give "000125", which the caller divides by 1000 to get 0.125.
        /// </summary>
        private static double GetDoubleFromControl(byte[] message, int index, int length)
        {
            StringBuilder builder = new StringBuilder();
            // Append(byte) writes each byte's decimal value, so this only forms a valid number
            // when every byte is a digit value from 0 to 9.
            for (int i = index + length - 1; i >= index; i--)
                builder.Append(message[i]);
            return double.Parse(builder.ToString());
        }
        #endregion
    }
}
