namespace Warehouse.Hardware.Obrarix.Generic
{
    /// <summary>
    /// The messages the card readers report their errors with.
    /// </summary>
    internal static class CardReaders
    {
        public const string Exception_NoPortAvailable = "The card reader's port is not available.";
        public const string Exception_CommandNotAcknowledged = "The card reader sent no code.";
    }
}
