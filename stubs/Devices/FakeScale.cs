// Stand-in for a serial scale polled with "W" CR LF (SerialScaleDriver4, the Obrarix OD scales):
// it answers each poll with the weight on its pan as text in kilograms, "  1.250 kg", ended by ETX.
// It is no real scale: the weight is what Weight is set to (by a test, or by the stand-ins' program).
using System.Globalization;
using System.Text;

namespace Warehouse.Stubs
{
    public sealed class FakeScale : LoopbackDevice
    {
        private readonly StringBuilder request = new StringBuilder ();

        public double Weight { get; set; }

        public int Polls { get; private set; }

        public FakeScale (int port = 0) : base (port)
        {
        }

        protected override byte [] Receive (byte b)
        {
            if (b != 0x0A) {
                request.Append ((char) b);
                return null;
            }
            string command = request.ToString ().TrimEnd ('\r');
            request.Clear ();
            if (command != "W")
                return null;
            Polls++;
            return Encoding.ASCII.GetBytes (Weight.ToString ("0.000", CultureInfo.InvariantCulture).PadLeft (8) + " kg\r\n\x03");
        }
    }
}
