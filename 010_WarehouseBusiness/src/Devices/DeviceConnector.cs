using System;
using System.Text;
using System.Threading;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// The line a driver talks to its device over: it sends bytes and receives them one at a time,
    /// waiting at most ReadTimeout for each. A driver may log what goes over the line between
    /// StartDataLogging and FinishDataLogging.
    /// </summary>
    public abstract class DeviceConnector : IDisposable
    {
        private StringBuilder dataLog;
        private bool firstSend = true;

        public int ReadTimeout { get; set; } = 1000;

        public int WriteTimeout { get; set; } = 1000;

        public int MaxSendRetries { get; set; } = 3;

        public int MaxReceiveRetries { get; set; } = 10;

        public int SendRetryWait { get; set; } = 100;

        public int ReceiveRetryWait { get; set; } = 10;

        /// <summary>
        /// Milliseconds to wait after connecting, before the first message goes out.
        /// </summary>
        public int WaitBeforeFirstSend { get; set; }

        public abstract bool IsConnected { get; }

        /// <summary>
        /// The count of received bytes that wait to be read.
        /// </summary>
        public abstract int BytesToRead { get; }

        /// <summary>
        /// Raised when bytes arrive from the device, on the connector's own thread.
        /// </summary>
        public event EventHandler DataReceived;

        protected void OnDataReceived ()
        {
            DataReceived?.Invoke (this, EventArgs.Empty);
        }

        public virtual void Connect ()
        {
            firstSend = true;
        }

        public abstract void Disconnect ();

        /// <summary>
        /// Sends the bytes; false when the device did not take them within WriteTimeout.
        /// </summary>
        public bool SendMessage (byte [] message)
        {
            if (firstSend && WaitBeforeFirstSend > 0)
                Thread.Sleep (WaitBeforeFirstSend);
            firstSend = false;

            LogData (">", message);
            try {
                Write (message);
            } catch (TimeoutException) {
                return false;
            }
            return true;
        }

        public byte ReceiveByte ()
        {
            byte b = Read ();
            LogData ("<", new [] { b });
            return b;
        }

        protected abstract void Write (byte [] message);

        /// <summary>
        /// Reads one byte; throws TimeoutException when none comes within ReadTimeout.
        /// </summary>
        protected abstract byte Read ();

        public void StartDataLogging ()
        {
            dataLog = new StringBuilder ();
        }

        public string FinishDataLogging ()
        {
            string log = dataLog?.ToString () ?? string.Empty;
            dataLog = null;
            return log;
        }

        public void LogTextData (string text)
        {
            dataLog?.AppendLine (text);
        }

        private void LogData (string direction, byte [] data)
        {
            if (dataLog == null)
                return;

            dataLog.Append (direction);
            foreach (byte b in data)
                dataLog.AppendFormat (" {0:X2}", b);
            dataLog.AppendLine ();
        }

        public virtual void Dispose ()
        {
            Disconnect ();
        }
    }
}
