// Stand-in for a network label scale programmed with binary packets (the Mercury-183 driver,
// EthernetScaleDriver): a packet starts F1 25 00, holds the PLU in BCD (bytes 3-5), its length less
// two (bytes 6-7), the price in hundredths in BCD (bytes 13-16) and ends with the text lines (each
// its font, its length and its bytes in code page 1251, joined by CR, after the keeping days and 11
// fixed bytes) and FF NUL. The scale keeps
// the item and confirms with ACK. It is no real scale: it keeps what it was sent, by PLU.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Warehouse.Stubs
{
    public sealed class FakeBinaryLabelScale : LoopbackDevice
    {
        private readonly List<byte> packet = new List<byte> ();

        /// <summary>The items kept, by PLU: the price in hundredths and the text lines.</summary>
        public Dictionary<string, (string Price, string [] Lines)> Items { get; } = new Dictionary<string, (string, string [])> ();

        public FakeBinaryLabelScale (int port = 0) : base (port)
        {
        }

        private static string Bcd (IEnumerable<byte> bytes) => string.Concat (bytes.Select (b => b.ToString ("X2")));

        protected override byte [] Receive (byte b)
        {
            if (packet.Count == 0 && b != 0xF1)
                return null;
            packet.Add (b);
            if (packet.Count < 8 || packet.Count < ((packet [6] << 8) | packet [7]) + 2)
                return null;
            byte [] p = packet.ToArray ();
            packet.Clear ();
            var lines = new List<string> ();
            // the text follows the keeping days (two BCD bytes, when byte 12 is 41), 00 01 02 03 04 and six zero bytes
            int at = 26 + (p [12] == 0x41 ? 2 : 0) + 11;
            while (p [at] != 0x0C) {
                if (p [at] == 0x0D)
                    at++;
                int length = p [at + 1];
                lines.Add (Encoding.GetEncoding (1251).GetString (p, at + 2, length));
                at += 2 + length;
            }
            Items [Bcd (p.Skip (3).Take (3))] = (Bcd (p.Skip (13).Take (4)), lines.ToArray ());
            return new byte [] { 0x06 };
        }
    }
}
