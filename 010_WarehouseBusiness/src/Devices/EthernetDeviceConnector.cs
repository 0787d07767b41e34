using System;
using System.IO;
using System.Net.Sockets;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A device reached over TCP at NetworkAddress:NetworkPort.
    /// </summary>
    public class EthernetDeviceConnector : DeviceConnector
    {
        private TcpClient client;
        private NetworkStream stream;

        public string NetworkAddress { get; set; }

        public int NetworkPort { get; set; }

        public override bool IsConnected => client != null && client.Connected;

        public override int BytesToRead => client != null && client.Connected ? client.Available : 0;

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
            client = new TcpClient { ReceiveTimeout = ReadTimeout, SendTimeout = WriteTimeout };
            client.Connect (NetworkAddress, NetworkPort);
            stream = client.GetStream ();
            base.Connect ();
        }

        public override void Disconnect ()
        {
            stream?.Dispose ();
            client?.Close ();
            stream = null;
            client = null;
        }

        protected override void Write (byte [] message)
        {
            stream.Write (message, 0, message.Length);
        }

        protected override byte Read ()
        {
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
