using System;
using System.IO.Ports;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A device on a serial port. The port settings are taken when Connect opens the port.
    /// A port named socket://host:port is a serial line carried over TCP (a serial device server,
    /// or a stand-in device on this machine, which Mono's serial port cannot open on a pseudo-terminal).
    /// </summary>
    public class SerialDeviceConnector : DeviceConnector
    {
        private const string SocketPrefix = "socket://";
        private SerialPort port;
        private EthernetDeviceConnector line;

        public string PortName { get; set; }

        public int BaudRate { get; set; } = 9600;

        public Parity Parity { get; set; } = Parity.None;

        public byte ParityReplace { get; set; } = 63;

        public int DataBits { get; set; } = 8;

        public StopBits StopBits { get; set; } = StopBits.One;

        public Handshake Handshake { get; set; } = Handshake.None;

        public string NewLine { get; set; } = "\n";

        /// <summary>A line the driver only writes to (a printer that sends nothing back): what comes in is not handed on.</summary>
        public bool WriteOnly { get; set; }

        public bool DtrEnable
        {
            get { return port != null && port.DtrEnable; }
            set { (port ?? CreatePort ()).DtrEnable = value; }
        }

        public bool BreakState
        {
            get { return port != null && port.BreakState; }
            set { port.BreakState = value; }
        }

        /// <summary>The serial ports of this machine, each by its name, for a setting to choose from.</summary>
        public static System.Collections.Generic.KeyValuePair<string, string> [] GetSerialPortNames ()
        {
            return Array.ConvertAll (SerialPort.GetPortNames (), name => new System.Collections.Generic.KeyValuePair<string, string> (name, name));
        }

        /// <summary>The usual speeds of a serial line, in bauds.</summary>
        public static System.Collections.Generic.KeyValuePair<int, string> [] GetAllSpeeds ()
        {
            return Array.ConvertAll (new [] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 },
                speed => new System.Collections.Generic.KeyValuePair<int, string> (speed, speed.ToString ()));
        }

        public override bool IsConnected => line?.IsConnected ?? (port != null && port.IsOpen);

        public void SetPortName (ConnectParametersCollection parameters)
        {
            PortName = (string) parameters [ConnectParameters.Port];
        }

        public void SetBaudRate (ConnectParametersCollection parameters, int defaultRate = 9600)
        {
            BaudRate = parameters.TryGetValue (ConnectParameters.BaudRate, out object rate) && rate != null ?
                Convert.ToInt32 (rate) : defaultRate;
        }

        public void SetDataBits (ConnectParametersCollection parameters, int defaultBits)
        {
            DataBits = parameters.TryGetValue (ConnectParameters.DataBits, out object bits) && bits != null ?
                Convert.ToInt32 (bits) : defaultBits;
        }

        public void SetStopBits (ConnectParametersCollection parameters, StopBits defaultBits)
        {
            StopBits = parameters.TryGetValue (ConnectParameters.StopBits, out object bits) && bits != null ?
                (StopBits) Convert.ToInt32 (bits) : defaultBits;
        }

        public void SetParity (ConnectParametersCollection parameters, Parity defaultParity)
        {
            Parity = parameters.TryGetValue (ConnectParameters.Parity, out object parity) && parity != null ?
                (Parity) Convert.ToInt32 (parity) : defaultParity;
        }

        public override int BytesToRead => line?.BytesToRead ?? (port != null && port.IsOpen ? port.BytesToRead : 0);

        /// <summary>
        /// Makes a new port object with the current settings, closing the old one.
        /// </summary>
        public SerialPort CreatePort ()
        {
            port?.Dispose ();
            port = new SerialPort (PortName ?? "COM1", BaudRate, Parity, DataBits, StopBits);
            port.DataReceived += (sender, e) => {
                if (!WriteOnly)
                    OnDataReceived ();
            };
            return port;
        }

        public override void Connect ()
        {
            if (PortName != null && PortName.StartsWith (SocketPrefix, StringComparison.Ordinal)) {
                string [] address = PortName.Substring (SocketPrefix.Length).Split (':');
                line = new EthernetDeviceConnector { NetworkAddress = address [0], NetworkPort = int.Parse (address [1]), ReadTimeout = ReadTimeout, WriteTimeout = WriteTimeout };
                line.Connect ();
                base.Connect ();
                return;
            }
            if (port == null || port.PortName != PortName)
                CreatePort ();
            port.BaudRate = BaudRate;
            port.Parity = Parity;
            // Mono's port has no replacement byte to set; it is set only when a driver changed it.
            if (ParityReplace != 63)
                port.ParityReplace = ParityReplace;
            port.DataBits = DataBits;
            port.StopBits = StopBits;
            port.Handshake = Handshake;
            port.NewLine = NewLine;
            port.ReadTimeout = ReadTimeout;
            port.WriteTimeout = WriteTimeout;
            port.Open ();
            base.Connect ();
        }

        public override void Disconnect ()
        {
            line?.Disconnect ();
            line = null;
            if (port == null)
                return;

            if (port.IsOpen)
                port.Close ();
            port.Dispose ();
            port = null;
        }

        protected override void Write (byte [] message)
        {
            if (line != null) {
                if (!line.SendMessage (message))
                    throw new TimeoutException ();
                return;
            }
            port.Write (message, 0, message.Length);
        }

        protected override byte Read ()
        {
            if (line != null) {
                line.ReadTimeout = ReadTimeout;
                return line.ReceiveByte ();
            }
            port.ReadTimeout = ReadTimeout;
            return (byte) port.ReadByte ();
        }
    }
}
