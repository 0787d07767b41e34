// Stand-in for a fiscal printer of the framed protocol that ICLPrinter<T> speaks, on a loopback
// socket (LoopbackDevice: the drivers' ethernet connector, or a serial one on socket://, reaches it). It is no real printer: it checks each
// frame's sum, keeps a receipt (open, lines, amount, paid, number) from the commands it gets and
// answers each frame with the same sequence number and command, its data and six status bytes.
// It keeps the lines of its customer display. A frame sent again with the sequence number of the last gets the last answer; a wrong sum gets NAK; a command it does not know gets the invalid-command status bit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Warehouse.Stubs
{
    public sealed class FakeIclPrinter : LoopbackDevice
    {
        private readonly List<byte> frame = new List<byte> ();
        private bool receiptOpen;
        private int lines;
        private long amountCents;
        private long paidCents;
        private int receiptNumber;
        private long cashCents;
        private bool nonFiscalOpen;
        private readonly List<string> nonFiscalLines = new List<string> ();
        private readonly Dictionary<char, long> turnover = new Dictionary<char, long> ();
        private int closure;
        private int lastSeq = -1;
        private byte [] lastAnswer;

        /// <summary>How many frames came with a wrong sum, answered with NAK.</summary>
        public int Rejected { get; private set; }

        /// <summary>When set, the next answer is sent once with the invalid-command bit flipped on the line, its sum left as it was.</summary>
        public bool CorruptNextAnswer { get; set; }

        /// <summary>The cash put in the drawer less the cash taken out (command 0x46).</summary>
        public double Cash => cashCents / 100.0;

        /// <summary>The text lines of the last non-fiscal receipt (0x26 opens it, 0x2A prints a line, 0x27 closes it).</summary>
        public IReadOnlyList<string> NonFiscalLines => nonFiscalLines;

        /// <summary>The two lines of the printer's customer display (0x2F writes the upper, 0x23 the lower, 0x21 clears both).</summary>
        public string [] Display { get; } = { string.Empty, string.Empty };

        /// <summary>The number of the last receipt closed.</summary>
        public int ReceiptNumber => receiptNumber;

        public FakeIclPrinter (int port = 0) : base (port)
        {
        }

        /// <summary>Collects a frame from SOH to ETX and answers it.</summary>
        protected override byte [] Receive (byte b)
        {
            if (frame.Count == 0 && b != 0x01)
                return null;
            frame.Add (b);
            if (b != 0x03)
                return null;
            byte [] answer = Answer (frame.ToArray ());
            frame.Clear ();
            return answer;
        }

        private byte [] Answer (byte [] frame)
        {
            int end = frame.Length - 6;
            int sum = frame.Skip (1).Take (end).Sum (x => x);
            if (frame [end] != 0x05 || !frame.Skip (end + 1).Take (4).SequenceEqual (Nibbles (sum)) || frame [1] != 0x20 + end) {
                Rejected++;
                return new byte [] { 0x15 };
            }

            byte seq = frame [2], command = frame [3];
            // A frame sent again with the same sequence number gets the answer it had, unrun.
            if (seq == lastSeq && lastAnswer != null)
                return lastAnswer;
            // bytes over 127 are kept as the characters of the same number (the printer's own table)
            string args = Encoding.GetEncoding (28591).GetString (frame, 4, end - 4);
            var status = new byte [6] { 0x80, 0x80, 0x80, 0x80, 0x80, 0x80 };
            string data = Execute (command, args, status);
            if (receiptOpen)
                status [2] |= 1 << 3;

            var answer = new List<byte> { 0x01, 0, seq, command };
            answer.AddRange (Encoding.ASCII.GetBytes (data));
            answer.Add (0x04);
            answer.AddRange (status);
            answer.Add (0x05);
            answer [1] = (byte) (0x20 + answer.Count - 1);
            answer.AddRange (Nibbles (answer.Skip (1).Sum (x => x)));
            answer.Add (0x03);
            lastSeq = seq;
            lastAnswer = answer.ToArray ();
            if (CorruptNextAnswer) {
                CorruptNextAnswer = false;
                answer [answer.Count - 12] ^= 0x02;
            }
            return new byte [] { 0x16, 0x16 }.Concat (answer).ToArray ();
        }

        private string Execute (byte command, string args, byte [] status)
        {
            switch (command) {
                case 0x30:
                    if (receiptOpen) {
                        status [1] |= 1 << 1;
                        return string.Empty;
                    }
                    receiptOpen = true;
                    lines = 0;
                    amountCents = paidCents = 0;
                    return receiptNumber.ToString (CultureInfo.InvariantCulture);
                case 0x31: {
                    // name TAB group price * quantity [, percent]
                    string [] parts = args.Split ('\t');
                    if (!receiptOpen) {
                        status [1] |= 1 << 1;
                        return string.Empty;
                    }
                    if (parts.Length != 2) {
                        status [0] |= 1;
                        return string.Empty;
                    }
                    // a group may come as 0x0C and its digit (the Viki Tango)
                    string line = parts [1].TrimStart ('\x0c');
                    char group = line [0];
                    string [] priced = line.Substring (1).Split (',');
                    string [] priceQuantity = priced [0].Split ('*');
                    double price = double.Parse (priceQuantity [0], CultureInfo.InvariantCulture);
                    double quantity = priceQuantity.Length > 1 ? double.Parse (priceQuantity [1], CultureInfo.InvariantCulture) : 1;
                    double percent = priced.Length > 1 ? double.Parse (priced [1], CultureInfo.InvariantCulture) : 0;
                    long cents = (long) Math.Round (price * quantity * (100 + percent), MidpointRounding.AwayFromZero);
                    amountCents += cents;
                    turnover [group] = (turnover.TryGetValue (group, out long t) ? t : 0) + cents;
                    lines++;
                    return string.Empty;
                }
                case 0x35: {
                    if (!receiptOpen) {
                        status [1] |= 1 << 1;
                        return string.Empty;
                    }
                    string payment = args.TrimStart ('\t');
                    paidCents += (long) Math.Round (double.Parse (payment.Substring (1), CultureInfo.InvariantCulture) * 100);
                    long left = amountCents - paidCents;
                    return (left > 0 ? "F" : left < 0 ? "R" : "D") + (Math.Abs (left) / 100.0).ToString ("F2", CultureInfo.InvariantCulture);
                }
                case 0x38:
                    if (!receiptOpen || paidCents < amountCents) {
                        status [1] |= 1 << 1;
                        return string.Empty;
                    }
                    receiptOpen = false;
                    receiptNumber++;
                    return lines + "," + receiptNumber;
                case 0x3C:
                    receiptOpen = false;
                    return string.Empty;
                case 0x26:
                case 0x2A:
                case 0x27:
                    // A non-fiscal receipt opens while no receipt is open, and takes lines until it closes.
                    if (receiptOpen || nonFiscalOpen != (command != 0x26)) {
                        status [1] |= 1 << 1;
                        return string.Empty;
                    }
                    if (command == 0x26)
                        nonFiscalLines.Clear ();
                    else if (command == 0x2A)
                        nonFiscalLines.Add (args);
                    nonFiscalOpen = command != 0x27;
                    return nonFiscalLines.Count.ToString (CultureInfo.InvariantCulture);
                case 0x46:
                    // +amount puts cash in, -amount takes it out; the answer is the cash left.
                    cashCents += (long) Math.Round (double.Parse (args, CultureInfo.InvariantCulture) * 100);
                    return (cashCents / 100.0).ToString ("F2", CultureInfo.InvariantCulture);
                case 0x4A:
                    return string.Empty;
                case 0x21:
                    Display [0] = Display [1] = string.Empty;
                    return string.Empty;
                case 0x2F:
                case 0x23:
                    Display [command == 0x2F ? 0 : 1] = args;
                    return string.Empty;
                case 0x4C:
                    return string.Format (CultureInfo.InvariantCulture, "{0},{1},{2},{3}", receiptOpen ? 1 : 0, lines, amountCents, paidCents);
                case 0x45: {
                    string totals = string.Join (",", "ABCD".Select (g => turnover.TryGetValue (g, out long t) ? t : 0));
                    if (args == "0") {
                        closure++;
                        turnover.Clear ();
                    }
                    return closure.ToString ("0000", CultureInfo.InvariantCulture) + "," + totals;
                }
                default:
                    status [0] |= 1 << 1;
                    return string.Empty;
            }
        }

        private static byte [] Nibbles (int value)
        {
            return new [] { 12, 8, 4, 0 }.Select (s => (byte) (((value >> s) & 0x0F) + 0x30)).ToArray ();
        }
    }
}
