namespace Warehouse.Business.Devices
{
    /// <summary>What an access controller reports of itself and of the events it keeps.</summary>
    public enum AccessControllerInformation
    {
        Model,
        Version,
        Serial,
        AutoTime,
        AntiPassBackTime,
        /// <summary>How many access level slots a card's record holds.</summary>
        CardRecordSize,
        ControllerTime,
        CurrentTime,
        SecondsSinceLastEvent,
        Event,
        AccessCode,
        LastCommand,
        CommandResult
    }
}
