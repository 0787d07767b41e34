// Base of the stand-in devices (scale, customer display, kitchen printer): a device on a loopback
// socket that a serial driver reaches through the port setting socket://127.0.0.1:<Port>. It is no
// real device; each connection is served in turn, byte by byte, by the stand-in's Receive.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Warehouse.Stubs
{
    public abstract class LoopbackDevice : IDisposable
    {
        private readonly TcpListener listener;

        public int Port => ((IPEndPoint) listener.LocalEndpoint).Port;

        /// <summary>The port setting that points a serial driver at this device.</summary>
        public string PortSetting => "socket://127.0.0.1:" + Port;

        protected LoopbackDevice (int port)
        {
            listener = new TcpListener (IPAddress.Loopback, port);
            listener.Start ();
            new Thread (Serve) { IsBackground = true }.Start ();
        }

        private void Serve ()
        {
            while (true) {
                TcpClient client;
                try {
                    client = listener.AcceptTcpClient ();
                } catch (Exception) {
                    return;
                }
                try {
                    using (client)
                    using (NetworkStream stream = client.GetStream ()) {
                        int b;
                        while ((b = stream.ReadByte ()) >= 0) {
                            byte [] answer;
                            lock (this)
                                answer = Receive ((byte) b);
                            if (answer != null)
                                stream.Write (answer, 0, answer.Length);
                        }
                    }
                } catch (Exception) {
                }
            }
        }

        /// <summary>Takes the next byte the driver sent; the bytes to answer with, or null.</summary>
        protected abstract byte [] Receive (byte b);

        public void Dispose ()
        {
            listener.Stop ();
        }
    }
}
