// Stand-in for an ESC/POS kitchen printer (EscPOSPrinter drivers): it collects the text lines it
// gets and ends a ticket at each cut (GS V n); ESC @ (initialize) and ESC d n (feed) are taken and
// ignored, and DLE EOT n (status) is answered with 0x12, a printer on line. Tickets holds the
// tickets cut so far. A raster picture (GS v 0 m xL xH yL yH and its rows) is kept by its rows, the
// strips of one ticket joined; Pictures holds those of the tickets cut so far, and the rows of a
// ticket not cut yet as its last picture. It is no real printer.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Warehouse.Stubs
{
    public sealed class FakeKitchenPrinter : LoopbackDevice
    {
        private readonly List<byte> text = new List<byte> ();
        private readonly List<string> lines = new List<string> ();
        private readonly List<byte> command = new List<byte> ();

        private readonly List<string []> tickets = new List<string []> ();
        private readonly List<byte []> rows = new List<byte []> ();
        private readonly List<byte [] []> pictures = new List<byte [] []> ();
        private readonly List<byte> raster = new List<byte> ();
        private int rasterLength = -1;

        public byte [] [] [] Pictures
        {
            get { lock (this) return rows.Count == 0 ? pictures.ToArray () : pictures.Append (rows.ToArray ()).ToArray (); }
        }

        public string [] [] Tickets
        {
            get { lock (this) return tickets.ToArray (); }
        }

        public FakeKitchenPrinter (int port = 0) : base (port)
        {
        }

        protected override byte [] Receive (byte b)
        {
            if (rasterLength >= 0) {
                raster.Add (b);
                if (raster.Count == 5)
                    rasterLength = 5 + (raster [1] + raster [2] * 256) * (raster [3] + raster [4] * 256);
                if (raster.Count == rasterLength) {
                    int rowBytes = raster [1] + raster [2] * 256;
                    for (int at = 5; at < raster.Count; at += rowBytes)
                        rows.Add (raster.GetRange (at, rowBytes).ToArray ());
                    raster.Clear ();
                    rasterLength = -1;
                }
                return null;
            }
            if (command.Count > 0 || b == 0x1B || b == 0x1D || b == 0x10) {
                command.Add (b);
                if (command.Count < (command [0] == 0x1B && command.Count > 1 && command [1] == 0x40 ? 2 : 3))
                    return null;
                byte [] done = command.ToArray ();
                command.Clear ();
                if (done [0] == 0x1D && done [1] == 0x76 && done [2] == 0x30)
                    rasterLength = 0;
                else if (done [0] == 0x1D && done [1] == 0x56) {
                    EndLine ();
                    while (lines.Count > 0 && lines [lines.Count - 1].Length == 0)
                        lines.RemoveAt (lines.Count - 1);
                    tickets.Add (lines.ToArray ());
                    lines.Clear ();
                    if (rows.Count > 0)
                        pictures.Add (rows.ToArray ());
                    rows.Clear ();
                } else if (done [0] == 0x10 && done [1] == 0x04)
                    return new byte [] { 0x12 };
                return null;
            }
            if (b == 0x0A)
                EndLine ();
            else
                text.Add (b);
            return null;
        }

        private void EndLine ()
        {
            if (text.Count > 0 || lines.Count > 0)
                lines.Add (Encoding.UTF8.GetString (text.ToArray ()));
            text.Clear ();
        }
    }
}
