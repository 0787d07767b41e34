// Stand-in for the PIN pad that 019's Sybedor processor (SerialTerminalProcessor) speaks to (not a
// real pad): on a loopback socket that the processor's serial port setting (socket://127.0.0.1:<Port>)
// points at, it takes each frame (62, command, status, big-endian payload length, payload, then the
// XOR of every byte before it), keeps the command and payload of each whole frame in Frames, and
// answers the identity query (command 1) with its response code 18, firmware version, product name,
// session key and flags; any other command or a wrong check byte is answered
// with an error status. The tests compile it in.
using System;
using System.Collections.Generic;
using System.Text;

namespace Warehouse.Stubs
{
    public sealed class FakePinpad : LoopbackDevice
    {
        private readonly List<byte> frame = new List<byte> ();
        private readonly List<byte []> frames = new List<byte []> ();

        /// <summary>The command byte and payload of each whole frame taken.</summary>
        public byte [] [] Frames
        {
            get { lock (this) return frames.ToArray (); }
        }

        public FakePinpad () : base (0)
        {
        }

        protected override byte [] Receive (byte b)
        {
            if (frame.Count == 0 && b != 62)
                return null;
            frame.Add (b);
            if (frame.Count < 5 || frame.Count < 5 + (frame [3] << 8 | frame [4]) + 1)
                return null;

            byte [] whole = frame.ToArray ();
            frame.Clear ();
            byte check = 0;
            for (int i = 0; i < whole.Length - 1; i++)
                check ^= whole [i];
            if (check != whole [whole.Length - 1])
                return Reply (1, new byte [0]);

            byte [] taken = new byte [whole.Length - 5];
            taken [0] = whole [1];
            Array.Copy (whole, 5, taken, 1, whole.Length - 6);
            frames.Add (taken);
            if (whole [1] != 1)
                return Reply (1, new byte [0]);

            var identity = new List<byte> { 18, 1, 0, 1, 0 };
            identity.AddRange (Fixed ("FAKE PINPAD", 16));
            identity.AddRange (new byte [16 + 4 + 4]);
            return Reply (0, identity.ToArray ());
        }

        private static byte [] Fixed (string text, int length)
        {
            byte [] bytes = new byte [length];
            Encoding.ASCII.GetBytes (text, 0, Math.Min (text.Length, length), bytes, 0);
            return bytes;
        }

        private static byte [] Reply (byte status, byte [] payload)
        {
            var reply = new List<byte> { 62, 0, status, (byte) (payload.Length >> 8), (byte) payload.Length };
            reply.AddRange (payload);
            byte check = 0;
            foreach (byte r in reply)
                check ^= r;
            reply.Add (check);
            return reply.ToArray ();
        }
    }
}
