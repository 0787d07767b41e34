// Stand-in for a two-line customer display of 20 characters a line (CustomerDisplayBase drivers,
// the EAMp displays): FF clears it, CR VT homes the cursor on the upper line and a following LF
// moves it to the lower line, ESC t n (code page) and ESC @ are taken and ignored, and each other
// byte is a character written at the cursor. Upper and Lower hold what it shows.
namespace Warehouse.Stubs
{
    public sealed class FakeCustomerDisplay : LoopbackDevice
    {
        private readonly char [] [] lines = { new string (' ', 20).ToCharArray (), new string (' ', 20).ToCharArray () };
        private int line, column, skip;
        private bool escape;

        public string Upper { get { lock (this) return new string (lines [0]).TrimEnd (); } }

        public string Lower { get { lock (this) return new string (lines [1]).TrimEnd (); } }

        public FakeCustomerDisplay (int port = 0) : base (port)
        {
        }

        protected override byte [] Receive (byte b)
        {
            if (skip > 0) {
                skip--;
                return null;
            }
            if (escape) {
                escape = false;
                if (b == 0x74)
                    skip = 1;
                return null;
            }
            switch (b) {
            case 0x0C:
                foreach (char [] text in lines)
                    for (int i = 0; i < text.Length; i++)
                        text [i] = ' ';
                line = column = 0;
                break;
            case 0x0D:
                column = 0;
                break;
            case 0x0B:
                line = column = 0;
                break;
            case 0x0A:
                line = 1;
                column = 0;
                break;
            case 0x1B:
                escape = true;
                break;
            default:
                if (column < 20)
                    lines [line] [column++] = (char) b;
                break;
            }
            return null;
        }
    }
}
