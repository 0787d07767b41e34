// Stand-in for a fiscal printer of the framed protocol of 021's FiscalPrinterBase (the USN printers of
// FiscalPrinterDriver5): STX, the command prefix, the command code in decimal digits, the data, two
// length and two sum characters ('0' + nibble), ETX. It is no real printer: it checks each frame's sum
// (NAK when wrong), keeps the receipts it is sent (a sale opened by its first item, a return or annulment
// by its header, closed by its payment) and the VAT rates it is set, and answers the serial number and
// status requests with a data frame, everything else with ACK.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Warehouse.Stubs
{
    public sealed class FakeUsnPrinter : LoopbackDevice
    {
        // The command codes the printer knows (the driver's PrinterCommand values), longest first.
        const int SaleItem = 67, Payment = 73, ReturnItem = 98, VatRatesSet = 116, ReceiptHeader = 99, SerialNumber = 100, Status = 248;
        static readonly int [] Codes = { 248, 243, 129, 116, 115, 103, 102, 101, 100, 99, 98, 97, 96, 87, 86, 85, 81, 80, 73, 71, 69, 68, 67 };
        static readonly Encoding Text = Encoding.GetEncoding (1251);

        private readonly List<byte> frame = new List<byte> ();

        public sealed class Receipt
        {
            public string Header;
            public bool Return;
            public readonly List<string> Lines = new List<string> ();
            public readonly List<string> Payments = new List<string> ();
        }

        /// <summary>The serial number (8 characters) and the fiscal memory number (8) the printer reports.</summary>
        public string Serial { get; set; } = "OB0000010000FM01";

        public Receipt Open { get; private set; }

        public List<Receipt> Closed { get; } = new List<Receipt> ();

        /// <summary>The data of the last VAT rates command: each rate set in hundredths of a percent, four digits.</summary>
        public string VatRates { get; private set; }

        public string Prefix { get; }

        public FakeUsnPrinter (string prefix = "", int port = 0) : base (port)
        {
            Prefix = prefix;
        }

        protected override byte [] Receive (byte b)
        {
            if (frame.Count == 0 && b != 0x02)
                return null;
            frame.Add (b);
            if (b != 0x03)
                return null;
            byte [] bytes = frame.ToArray ();
            frame.Clear ();
            int sum = bytes.Take (bytes.Length - 3).Sum (x => x) % 256;
            if (bytes.Length < 6 || bytes [bytes.Length - 3] != (sum >> 4) + '0' || bytes [bytes.Length - 2] != (sum & 0x0F) + '0')
                return new byte [] { 0x15 };
            string body = Text.GetString (bytes, 1, bytes.Length - 6);
            if (!body.StartsWith (Prefix))
                return new byte [] { 0x15 };
            body = body.Substring (Prefix.Length);
            int code = Codes.FirstOrDefault (c => body.StartsWith (c.ToString ()));
            return Answer (code, body.Substring (code.ToString ().Length));
        }

        private byte [] Answer (int code, string data)
        {
            switch (code) {
                case Status:
                    return Reply (new string ('\0', 2) + (Open != null ? "@" : "\0") + new string ('\0', 3));
                case SerialNumber:
                    return Reply (Serial);
                case ReceiptHeader:
                    Open = new Receipt { Header = data, Return = true };
                    break;
                case SaleItem:
                case ReturnItem:
                    if (Open == null)
                        Open = new Receipt ();
                    Open.Lines.Add (data);
                    break;
                case VatRatesSet:
                    VatRates = data;
                    break;
                case Payment:
                    if (Open != null) {
                        Open.Payments.Add (data);
                        Closed.Add (Open);
                        Open = null;
                    }
                    break;
                case 0:
                    return new byte [] { 0x15 };
            }
            return new byte [] { 0x06 };
        }

        private static byte [] Reply (string data)
        {
            var reply = new List<byte> { 0x02 };
            reply.AddRange (Text.GetBytes (data));
            int sum = reply.Sum (x => x) % 256;
            reply.AddRange (new [] { (byte) ((reply.Count + 5 >> 4 & 0x0F) + '0'), (byte) ((reply.Count + 5 & 0x0F) + '0'),
                (byte) ((sum >> 4) + '0'), (byte) ((sum & 0x0F) + '0'), (byte) 0x03 });
            return reply.ToArray ();
        }
    }
}
