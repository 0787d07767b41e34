/*
 * Declares an exception type, derived from SystemException, that is built only from a message
 * string.
 */
using System;

namespace Warehouse.Hardware
{
    public class ConnectFailedException : SystemException
    {
        #region Constructors

        public ConnectFailedException(string message)
            : base(message)
        {
        }

        #endregion
    }
}
