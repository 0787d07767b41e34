using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// The errors, warnings and information that a device reported last. Each is a message or a
    /// message key; a driver sets them while it reads the device's status and clears them first.
    /// </summary>
    public class ErrorState
    {
        public List<string> Errors { get; } = new List<string> ();

        public List<string> Warnings { get; } = new List<string> ();

        public List<string> Information { get; } = new List<string> ();

        public HardwareErrorSeverity Severity { get; private set; }

        /// <summary>
        /// The device's own code of the command it answered with these errors.
        /// </summary>
        public object Command { get; set; }

        /// <summary>
        /// The command of the program that the device answered with these errors.
        /// </summary>
        public DeviceCommands DeviceCommand { get; set; }

        /// <summary>The device the errors came from, for the messages that name it; null when not told.</summary>
        public object Sender { get; set; }

        public ErrorState ()
        {
        }

        public ErrorState (string error, HardwareErrorSeverity severity)
        {
            Errors.Add (error);
            Severity = severity;
        }

        public void SetError (string error)
        {
            if (!Errors.Contains (error))
                Errors.Add (error);
            if (Severity < HardwareErrorSeverity.Error)
                Severity = HardwareErrorSeverity.Error;
        }

        public void SetWarning (string warning)
        {
            if (!Warnings.Contains (warning))
                Warnings.Add (warning);
        }

        public void SetInformation (string information)
        {
            if (!Information.Contains (information))
                Information.Add (information);
        }

        /// <summary>
        /// Tells whether any of the given messages is set, as an error, a warning or information.
        /// </summary>
        public bool Check (params string [] messages)
        {
            return messages.Any (m => Errors.Contains (m) || Warnings.Contains (m) || Information.Contains (m));
        }

        /// <summary>Tells whether the message is set as an error.</summary>
        public bool CheckError (string error) => Errors.Contains (error);

        /// <summary>
        /// Takes the message off, wherever it was set; false when it was not set.
        /// </summary>
        public bool Unset (string message)
        {
            bool wasSet = Errors.Remove (message);
            wasSet |= Warnings.Remove (message);
            wasSet |= Information.Remove (message);
            return wasSet;
        }

        public void Clear ()
        {
            Errors.Clear ();
            Warnings.Clear ();
            Information.Clear ();
            Severity = HardwareErrorSeverity.Information;
        }

        /// <summary>Takes the messages, severity and commands of another state; none (null) leaves this one clear.</summary>
        public void Load (ErrorState other)
        {
            Clear ();
            if (other == null)
                return;
            Errors.AddRange (other.Errors);
            Warnings.AddRange (other.Warnings);
            Information.AddRange (other.Information);
            Severity = other.Severity;
            Command = other.Command;
            DeviceCommand = other.DeviceCommand;
        }

        public override string ToString ()
        {
            return string.Join ("; ", Errors.Concat (Warnings));
        }
    }
}
