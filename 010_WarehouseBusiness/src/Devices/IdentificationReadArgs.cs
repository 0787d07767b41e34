using System;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A card, tag or barcode that a reader recognised.
    /// </summary>
    public class IdentificationReadArgs : EventArgs
    {
        public string Identification { get; }

        public IdentificationReadArgs (string identification)
        {
            Identification = identification;
        }
    }

    /// <summary>
    /// A card reader: it tells when it recognised a card.
    /// </summary>
    public interface ICardReaderController : IConnectableDevice
    {
        event EventHandler<IdentificationReadArgs> CardRecognized;
    }
}
