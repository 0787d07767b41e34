/*
 * Enumerations for biometric devices: command and event states, device kinds, how punch direction
 * is chosen, the kind of person matched, and what a device is used for.
 */
namespace Warehouse.Business.Biometrics
{
    public enum BiometricCommandState
    {
        Pending = 0,
        Sent = 1,
        Done = 2,
        Failed = 3
    }

    /// <summary>
    /// ZkAdms is the only kind and, being 0, also the default.
    /// </summary>
    public enum BiometricDeviceKind
    {
        ZkAdms = 0
    }

    public enum BiometricDirectionMode
    {
        Alternate = 0,
        AlwaysIn = 1,
        AlwaysOut = 2,
        TerminalKey = 3
    }

    /// <summary>
    /// Pending is 0, so a new or default event result starts as Pending.
    /// </summary>
    public enum BiometricEventResult
    {
        Pending = 0,
        Recorded = 1,
        UnknownUser = 2,
        Ignored = 3,
        Error = 4
    }

    public enum BiometricPersonKind
    {
        None = 0,
        Employee = 1,
        Partner = 2
    }

    public enum BiometricPurpose
    {
        Unassigned = 0,
        TimeClock = 1,
        Gym = 2
    }
}
