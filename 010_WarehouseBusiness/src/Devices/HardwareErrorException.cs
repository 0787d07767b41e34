using System;

namespace Warehouse.Business.Devices
{
    public enum HardwareErrorSeverity
    {
        Information,
        Warning,
        Error,
        Critical,
        Fatal,
        LockingFailure,
        TimeProblem,
        BusinessError,
        // a driver refuses a command it has no licence for
        AccessError
    }

    /// <summary>
    /// A device failed; the error state says what happened and how bad it is.
    /// </summary>
    public class HardwareErrorException : Exception
    {
        public ErrorState Error { get; }

        public HardwareErrorException (ErrorState error, Exception innerException = null)
            : base (error?.ToString (), innerException)
        {
            Error = error;
        }
    }
}
