/*
 * Holds the timing, retry and framing constants of the serial exchange: port timeouts and waits in
 * milliseconds, send attempt counts, the print line width and the control bytes that frame and
 * acknowledge each message.
 */
namespace Warehouse.Hardware.Shtrih
{
	public abstract partial class ShtrihPrinter
	{
        protected const int PORT_READ_TIMEOUT = 1000;
        protected const int PORT_WRITE_TIMEOUT = 10000;

        protected const int MSG_RECEIVER_POLL_WAIT = 1000;

        protected const int MSG_RECEIVE_RETRIES = 10;
        protected const int MSG_RECEIVE_RETRY_WAIT = 500;

        protected const int MSG_SEND_RETRIES = 10;
        protected const int MSG_SEND_RETRY_WAIT = 50;

        protected const int RECEIPT_GENERATE_WAIT = 10000;

        /// <summary>
        /// Item names and printed text lines are padded or cut to exactly this many characters.
        /// </summary>
        protected const int LINELENGTH = 36;
        protected const byte ACK = 0x06;
        protected const byte NAK = 0x15;
        protected const byte STX = 0x02;
        protected const byte ETX = 0x03;
        protected const byte ENQ = 0x05;

        protected const int MSG_SEND_TIMEOUT = 1000;
	}
}
