using System;

namespace Warehouse.Hardware.Drivers
{
    /// <summary>
    /// Raised when a scale's reply is missing or too short. The drivers catch it and retry.
    /// </summary>
    public class CommandNotAcknoledgedException : SystemException
    {
        #region Constructors

        public CommandNotAcknoledgedException()
            : base()
        { }

        public CommandNotAcknoledgedException(string message)
            : base(message) { }

        #endregion
    }
}
