// Stand-in for a label scale programmed by datagrams on a loopback UDP port (the Obrarix Scale 1.0
// driver, EthernetScaleDriver6): it answers ENQ with ACK, and a packet 03 'WW0030' with the PLU (two
// bytes), the item number (four), the name (56 bytes, one a character) and the price in hundredths
// (four, the low byte first) with 02 02 and two more bytes. It is no real scale: it keeps the items it
// was sent, by PLU.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Warehouse.Stubs
{
    public sealed class FakeUdpLabelScale : IDisposable
    {
        private readonly UdpClient socket = new UdpClient (new IPEndPoint (IPAddress.Loopback, 0));

        public int Port => ((IPEndPoint) socket.Client.LocalEndPoint).Port;

        /// <summary>The items kept, by PLU: the item number, the name and the price in hundredths.</summary>
        public Dictionary<int, (int Number, string Name, int Price)> Items { get; } = new Dictionary<int, (int, string, int)> ();

        public FakeUdpLabelScale ()
        {
            new Thread (Serve) { IsBackground = true }.Start ();
        }

        private void Serve ()
        {
            try {
                while (true) {
                    IPEndPoint from = null;
                    byte [] p = socket.Receive (ref from);
                    if (p.Length == 1 && p [0] == 0x05) {
                        socket.Send (new byte [] { 0x06 }, 1, from);
                    } else if (p.Length >= 73 && p [0] == 3 && p [1] == 'W' && p [2] == 'W') {
                        lock (Items)
                            Items [BitConverter.ToUInt16 (p, 7)] = (BitConverter.ToInt32 (p, 9),
                                new string (p.Skip (13).Take (56).Select (b => (char) b).ToArray ()).TrimEnd ('\0'), BitConverter.ToInt32 (p, 69));
                        socket.Send (new byte [] { 0x02, 0x02, 0x04, 0x04 }, 4, from);
                    }
                }
            } catch (Exception) {
            }
        }

        public void Dispose ()
        {
            socket.Close ();
        }
    }
}
