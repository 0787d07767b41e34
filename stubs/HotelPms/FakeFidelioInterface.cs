// Stand-in for the hotel's Fidelio/Opera interface (the Micros M87 link) that 025's
// FidelioOperaPaymentProcessor reaches on a loopback socket at its server and port settings; not the
// real interface. It keeps the hotel's reservations (number, room, guest) and answers each frame
// the link sends: a keep-alive ("AD") with "AD"; a request (SOH, text, four hex digits of the
// text's byte sum modulo 65535, EOT) whose sum is wrong with an error block; "OP" with "OP"; "GR"
// with the reservations whose room is the query or whose guest holds it; "PI" posts the amount to
// the reservation named by its RES_NO and answers the posting's number ("<PAYINF><PA>n|"), or an
// error block for a reservation it does not keep; "WR" keeps the receipt text. Each answer is
// SOH, "RS", the field separator, the answer, EOT. The tests compile it in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Warehouse.Stubs
{
    public sealed class FakeFidelioInterface : LoopbackDevice
    {
        private const byte SOH = 1, EOT = 4;
        private const char FS = '\u001C';
        private static readonly Encoding Encoding = Encoding.GetEncoding (1251);
        private readonly List<byte> frame = new List<byte> ();
        private readonly List<(string Number, string Room, string Guest)> reservations = new List<(string, string, string)> ();

        /// <summary>The postings taken: the reservation's number and the amount.</summary>
        public List<(string Reservation, double Amount)> Postings { get; } = new List<(string, double)> ();

        /// <summary>The receipt texts taken ("WR").</summary>
        public List<string> Receipts { get; } = new List<string> ();

        public FakeFidelioInterface () : base (0)
        {
        }

        public void AddReservation (string number, string room, string guest)
        {
            reservations.Add ((number, room, guest));
        }

        protected override byte [] Receive (byte b)
        {
            if (frame.Count == 0 && b != SOH)
                return null;
            frame.Add (b);
            if (b != EOT)
                return null;
            // A keep-alive is SOH "AD" FS, the terminal's 25 characters, FS STX FS ETX EOT.
            if (frame.Count >= 3 && frame [1] == 'A' && frame [2] == 'D') {
                frame.Clear ();
                return Frame ("AD");
            }

            string text = Encoding.GetString (frame.Skip (1).Take (frame.Count - 6).ToArray ());
            string sum = Encoding.GetString (frame.Skip (frame.Count - 5).Take (4).ToArray ());
            int expected = frame.Skip (1).Take (frame.Count - 6).Sum (x => (int) x) % 65535;
            frame.Clear ();
            if (sum != expected.ToString ("x4"))
                return Frame ("<ERR><E>Checksum</E></ERR>");

            // The request's text: "RQRS", FS, the terminal, the command, then "RQ", FS and the terminal again.
            int start = text.IndexOf (FS) + 10;
            int end = text.LastIndexOf ("RQ" + FS, StringComparison.Ordinal);
            return Frame (Answer (text.Substring (start, end - start).Split (FS)));
        }

        private string Answer (string [] fields)
        {
            switch (fields [0]) {
            case "OP":
                return "<OP>OK</OP>";
            case "GR":
                string query = fields [1];
                return "<GR>" + string.Concat (reservations.Where (r => r.Room == query || r.Guest.IndexOf (query, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select (r => "<GRES><RES_NO>" + r.Number + "</RES_NO>" + r.Guest + "</GRES>")) + "</GR>";
            case "PI":
                string number = Regex.Match (fields [2], "<RES_NO>(.*?)</RES_NO>").Groups [1].Value;
                if (reservations.All (r => r.Number != number) || !double.TryParse (fields [5], NumberStyles.Float, CultureInfo.CurrentCulture, out double amount))
                    return "<ERR><E>No such reservation</E></ERR>";
                Postings.Add ((number, amount));
                return "<PAYINF><PA>" + Postings.Count + "|" + number + "</PA></PAYINF>";
            case "WR":
                Receipts.Add (string.Join ("\n", fields.Skip (1)));
                return "<WR>OK</WR>";
            default:
                return "<ERR><E>Unknown request</E></ERR>";
            }
        }

        private static byte [] Frame (string answer)
        {
            return new [] { SOH }.Concat (Encoding.GetBytes ("RS" + FS + answer)).Concat (new [] { EOT }).ToArray ();
        }
    }
}
