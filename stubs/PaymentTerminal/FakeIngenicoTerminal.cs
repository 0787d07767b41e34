// Stand-in for the Ingenico card terminal that 019's SerialTerminalPaymentProcessor speaks to (not a
// real terminal): on a loopback socket that the processor's serial port setting
// (socket://127.0.0.1:<Port>) points at, it takes each frame (type 1 or 2, little-endian body length,
// the fields as number byte, little-endian length and text, then the CRC-16 of poly 0x8005 over all
// that, high byte first), answers ACK (6) or NAK (21), keeps the fields of each whole frame in Frames,
// and answers a request with the same function type: a sale (1) or cash-in (29) is approved ("00",
// the card number and a receipt) while its amount in minor units is within Balance, which is 0 until
// a test sets it, and declined ("51") beyond it; any other request is declined too. The field numbers
// are those of 019's MessageField. The tests compile it in.
using System.Collections.Generic;
using System.Text;

namespace Warehouse.Stubs
{
    public sealed class FakeIngenicoTerminal : LoopbackDevice
    {
        private readonly List<byte> frame = new List<byte> ();
        private readonly List<Dictionary<int, string>> frames = new List<Dictionary<int, string>> ();

        /// <summary>What the card may still pay, in minor units.</summary>
        public long Balance { get; set; }

        /// <summary>The fields (number and text) of each whole frame taken.</summary>
        public Dictionary<int, string> [] Frames
        {
            get { lock (this) return frames.ToArray (); }
        }

        public FakeIngenicoTerminal () : base (0)
        {
        }

        protected override byte [] Receive (byte b)
        {
            if (frame.Count == 0 && b != 1 && b != 2)
                return null;
            frame.Add (b);
            if (frame.Count < 3 || frame.Count < 3 + (frame [1] | frame [2] << 8) + 2)
                return null;

            byte [] whole = frame.ToArray ();
            frame.Clear ();
            int crc = Crc (whole, whole.Length - 2);
            if (whole [whole.Length - 2] != (byte) (crc >> 8) || whole [whole.Length - 1] != (byte) crc)
                return new byte [] { 21 };

            var fields = new Dictionary<int, string> ();
            for (int i = 3; i + 3 <= whole.Length - 2; i += 3 + (whole [i + 1] | whole [i + 2] << 8))
                fields [whole [i]] = Encoding.GetEncoding (1251).GetString (whole, i + 3, whole [i + 1] | whole [i + 2] << 8);
            frames.Add (fields);

            fields.TryGetValue (24, out string function);
            long.TryParse (fields.TryGetValue (4, out string amount) ? amount : null, out long minor);
            bool approved = (function == "1" || function == "29") && minor > 0 && minor <= Balance;
            if (approved)
                Balance -= minor;
            var answer = new List<byte> { 6 };
            answer.AddRange (Frame (new Dictionary<int, string> {
                { 24, function ?? string.Empty },
                { 39, approved ? "00" : "51" },
                { 2, approved ? "4111********1111" : string.Empty },
                { 63, "49#*AMOUNT " + minor + "\r\n" + (approved ? "APPROVED" : "DECLINED") + "*/" }
            }));
            return answer.ToArray ();
        }

        private static byte [] Frame (Dictionary<int, string> fields)
        {
            var bytes = new List<byte> { 2, 0, 0 };
            foreach (var field in fields) {
                byte [] text = Encoding.GetEncoding (1251).GetBytes (field.Value);
                bytes.AddRange (new [] { (byte) field.Key, (byte) text.Length, (byte) (text.Length >> 8) });
                bytes.AddRange (text);
            }
            bytes [1] = (byte) (bytes.Count - 3);
            bytes [2] = (byte) ((bytes.Count - 3) >> 8);
            int crc = Crc (bytes.ToArray (), bytes.Count);
            bytes.Add ((byte) (crc >> 8));
            bytes.Add ((byte) crc);
            return bytes.ToArray ();
        }

        private static int Crc (byte [] data, int count)
        {
            int crc = 0;
            for (int i = 0; i < count; i++)
                for (int bit = 7; bit >= 0; bit--) {
                    bool feedback = ((data [i] >> bit & 1) ^ (crc >> 15 & 1)) != 0;
                    crc = (crc << 1 & 0xFFFF) ^ (feedback ? 0x8005 : 0);
                }
            return crc;
        }
    }
}
