// Stand-in for a network label scale programmed with ESC-separated packets (the ШБВ- driver,
// EthernetPrinterDriver6): a packet ends with ESC Q ESC; the scale keeps the item it names (the PLU
// after S, the price in hundredths, the label text after D) and confirms with ESC F ESC CR LF.
// It is no real scale: it keeps what it was sent, by PLU.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Warehouse.Stubs
{
    public sealed class FakeLabelScale : LoopbackDevice
    {
        private readonly List<byte> packet = new List<byte> ();

        /// <summary>The items kept, by PLU: the price in hundredths and the label text.</summary>
        public Dictionary<string, (string Price, string Text)> Items { get; } = new Dictionary<string, (string, string)> ();

        public FakeLabelScale (int port = 0) : base (port)
        {
        }

        protected override byte [] Receive (byte b)
        {
            packet.Add (b);
            int n = packet.Count;
            if (n < 3 || packet [n - 3] != 0x1B || packet [n - 2] != (byte) 'Q' || packet [n - 1] != 0x1B)
                return null;
            string [] fields = Encoding.UTF8.GetString (packet.ToArray ()).Split ('\x1B').Where (f => f.Length > 0).ToArray ();
            packet.Clear ();
            int plu = System.Array.IndexOf (fields, "S") + 1, text = System.Array.IndexOf (fields, "D") + 1;
            if (plu == 0 || text == 0 || text >= fields.Length)
                return null;
            Items [fields [plu]] = (fields [plu + 1], fields [text]);
            return Encoding.ASCII.GetBytes ("\x1B" + "F\x1B\r\n");
        }
    }
}
