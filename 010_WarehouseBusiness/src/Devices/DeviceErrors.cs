namespace Warehouse.Business.Devices
{
    /// <summary>
    /// The errors a driver sets in its error state by name.
    /// </summary>
    public static class DeviceErrors
    {
        /// <summary>A command the device cannot take now (a line with no receipt open, a line after the payment).</summary>
        public const string CommandInvalid = "The command is not valid in the device's present state.";
    }
}
