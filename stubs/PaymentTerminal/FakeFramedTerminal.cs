// Stand-in for a card terminal of the framed serial protocols that 019's EveryPay and STX/ETX
// processors speak (not a real terminal): on a loopback socket that the processor's serial port
// setting (socket://127.0.0.1:<Port>) points at, it collects each frame (STX, data, ETX, then the
// XOR of the data and ETX), keeps the data of each whole frame in Frames, and answers ACK (0x06)
// when the check byte is right and NAK (0x15) when it is not. The tests compile it in.
using System.Collections.Generic;

namespace Warehouse.Stubs
{
    public sealed class FakeFramedTerminal : LoopbackDevice
    {
        private readonly List<byte> frame = new List<byte> ();
        private readonly List<byte []> frames = new List<byte []> ();
        private bool checkByteNext;

        /// <summary>The data (between STX and ETX) of the frames taken, with a right check byte.</summary>
        public byte [] [] Frames
        {
            get { lock (this) return frames.ToArray (); }
        }

        public FakeFramedTerminal () : base (0)
        {
        }

        protected override byte [] Receive (byte b)
        {
            if (checkByteNext) {
                checkByteNext = false;
                byte check = 0x03;
                foreach (byte d in frame)
                    check ^= d;
                if (check != b)
                    return new byte [] { 0x15 };
                frames.Add (frame.ToArray ());
                return new byte [] { 0x06 };
            }
            if (b == 0x02)
                frame.Clear ();
            else if (b == 0x03)
                checkByteNext = true;
            else
                frame.Add (b);
            return null;
        }
    }
}
