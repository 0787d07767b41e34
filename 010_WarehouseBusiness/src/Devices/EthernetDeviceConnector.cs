using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A device reached over TCP at NetworkAddress:NetworkPort, or by datagrams (UDP) when SocketType is Dgram.
    /// </summary>
    public class EthernetDeviceConnector : DeviceConnector
    {
        private TcpClient client;
        private NetworkStream stream;
        private UdpClient udp;
        private readonly System.Collections.Generic.Queue<byte> datagrams = new System.Collections.Generic.Queue<byte> ();

        public string NetworkAddress { get; set; }

        public int NetworkPort { get; set; }

        public ProtocolType ProtocolType { get; set; } = ProtocolType.Tcp;

        public SocketType SocketType { get; set; } = SocketType.Stream;

        /// <summary>Whether the driver closes the connection after each command; false keeps it open between commands.</summary>
        public bool AutoDisconnect { get; set; }

        public override bool IsConnected => udp != null || client != null && client.Connected;

        public override int BytesToRead => udp != null ? datagrams.Count + udp.Available : client != null && client.Connected ? client.Available : 0;

        public void SetNetworkAddress (ConnectParametersCollection parameters)
        {
            NetworkAddress = (string) parameters [ConnectParameters.NetworkAddress];
        }

        public void SetNetworkPort (ConnectParametersCollection parameters)
        {
            NetworkPort = Convert.ToInt32 (parameters [ConnectParameters.NetworkPort]);
        }

        public override void Connect ()
        {
            if (SocketType == SocketType.Dgram) {
                udp = new UdpClient ();
                udp.Client.ReceiveTimeout = ReadTimeout;
                udp.Connect (NetworkAddress, NetworkPort);
                base.Connect ();
                return;
            }
            client = new TcpClient { ReceiveTimeout = ReadTimeout, SendTimeout = WriteTimeout };
            client.Connect (NetworkAddress, NetworkPort);
            stream = client.GetStream ();
            base.Connect ();
        }

        public override void Disconnect ()
        {
            stream?.Dispose ();
            client?.Close ();
            udp?.Close ();
            stream = null;
            client = null;
            udp = null;
            datagrams.Clear ();
        }

        protected override void Write (byte [] message)
        {
            if (udp != null) {
                udp.Send (message, message.Length);
                return;
            }
            stream.Write (message, 0, message.Length);
        }

        /// <summary>A datagram's bytes are read one at a time; a datagram that does not come within ReadTimeout is a SocketException (TimedOut).</summary>
        protected override byte Read ()
        {
            if (udp != null) {
                if (datagrams.Count == 0) {
                    udp.Client.ReceiveTimeout = ReadTimeout;
                    IPEndPoint from = null;
                    foreach (byte received in udp.Receive (ref from))
                        datagrams.Enqueue (received);
                }
                return datagrams.Dequeue ();
            }
            stream.ReadTimeout = ReadTimeout;
            int b;
            try {
                b = stream.ReadByte ();
            } catch (IOException ex) when (ex.InnerException is SocketException se &&
                (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock)) {
                // Mono reports a receive timeout as a read that would block.
                throw new TimeoutException (ex.Message, ex);
            }
            if (b < 0)
                throw new IOException ("The device closed the connection.");
            return (byte) b;
        }
    }
}
