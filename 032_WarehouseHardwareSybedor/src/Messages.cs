namespace Warehouse.Hardware.Sybedor
{
    /// <summary>
    /// The messages the scale driver reports its errors with.
    /// </summary>
    internal static class Messages
    {
        public const string MSG_DEVICE_CONNECTION_ERROR = "Unable to communicate with the scale.";
    }
}
