/*
 * Declares an exception that the scale drivers' ReceiveMessage throws on a short reply; their
 * SendMessage loops catch it and try again.
 */
using System;

namespace Warehouse.Hardware.Drivers
{
    public class CommandNotAcknowledgedException : SystemException
    {
        #region Constructors

        public CommandNotAcknowledgedException()
            : base()
        { }

        public CommandNotAcknowledgedException(string message)
            : base(message) { }

        #endregion
    }
}
