// Stand-in for a fiscal printer of the Zeka-type framed protocol (021's FiscalPrinterDriver6 and the
// drivers on it), not a real device: on a loopback socket it echoes the wake bytes 04 and 05, answers
// the ping 09 with 40, and takes each frame "02 LEN SEQ CMD data XOR-high XOR-low 0A" whose length and
// checksum hold, answering it with the 7-byte acknowledgement "06 SEQ 00 00 30 30 0A" (no error); a
// frame whose checksum is wrong is answered with 15. It keeps the frames it took.
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Stubs
{
    public sealed class FakeZekaPrinter : LoopbackDevice
    {
        private readonly List<byte> frame = new List<byte> ();
        private readonly List<byte []> frames = new List<byte []> ();

        /// <summary>The frames taken, in order.</summary>
        public byte [] [] Frames
        {
            get { lock (this) return frames.ToArray (); }
        }

        public FakeZekaPrinter (int port = 0) : base (port)
        {
        }

        protected override byte [] Receive (byte b)
        {
            if (frame.Count == 0) {
                if (b == 0x04 || b == 0x05)
                    return new [] { b };
                if (b == 0x09)
                    return new byte [] { 0x40 };
                if (b != 0x02)
                    return null;
            }
            frame.Add (b);
            if (frame.Count < 2 || frame.Count < frame [1] - 0x20 + 4)
                return null;
            byte [] taken = frame.ToArray ();
            frame.Clear ();
            int xor = taken.Skip (1).Take (taken.Length - 4).Aggregate (0, (x, c) => x ^ c);
            if (taken [taken.Length - 3] != ((xor >> 4) & 0xf) + '0' || taken [taken.Length - 2] != (xor & 0xf) + '0' || taken [taken.Length - 1] != 0x0a)
                return new byte [] { 0x15 };
            frames.Add (taken);
            return new byte [] { 0x06, taken [2], 0, 0, 0x30, 0x30, 0x0a };
        }
    }
}
