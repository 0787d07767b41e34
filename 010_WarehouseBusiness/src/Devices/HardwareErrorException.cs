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
        AccessError,
        /// <summary>Worse than an error, short of critical: the operation stops, the device stays usable.</summary>
        SemiCritical,
        /// <summary>Worse than critical: the command could not be carried out at all (a reply too short to read).</summary>
        Severe,
        /// <summary>The device is taken for off line: what it was sent did not reach it.</summary>
        ForceOffline,
        /// <summary>A request through a print server could not be carried out (an unknown or unreadable request, a sale that is not kept).</summary>
        CommunicationProblem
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

        /// <summary>A device failed with one error of the severity.</summary>
        public HardwareErrorException (string error, HardwareErrorSeverity severity, Exception innerException)
            : this (new ErrorState (error, severity), innerException)
        {
        }

        /// <summary>A device refused the command with the code <paramref name="command"/>.</summary>
        public HardwareErrorException (ErrorState error, byte command)
            : this (error)
        {
            error.Command = command;
        }
    }
}
