// Stand-in for the serial printer with an operator login (021's SerialFiscalPrinterDriver): it
// counts the wake-up bytes 0x55 it gets and keeps each frame FD ... FE the driver sends. It is no
// real printer and answers nothing: the word a woken printer answers with is a hidden string of
// the driver, so a driver waking it stops there.
using System.Collections.Generic;

namespace Warehouse.Stubs
{
    public sealed class FakeLoginPrinter : LoopbackDevice
    {
        private readonly List<byte> frame = new List<byte> ();
        private readonly List<byte []> frames = new List<byte []> ();

        public int WakeUps { get; private set; }

        public byte [] [] Frames { get { lock (this) return frames.ToArray (); } }

        public FakeLoginPrinter (int port = 0) : base (port)
        {
        }

        protected override byte [] Receive (byte b)
        {
            if (b == 0x55 && frame.Count == 0) {
                WakeUps++;
                return null;
            }
            if (b == 0xFD)
                frame.Clear ();
            frame.Add (b);
            if (b == 0xFE) {
                frames.Add (frame.ToArray ());
                frame.Clear ();
            }
            return null;
        }
    }
}
