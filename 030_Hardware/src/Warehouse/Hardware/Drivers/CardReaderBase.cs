using System;
using Warehouse.Business.Devices;

namespace Warehouse.Hardware.Drivers
{
    /// <summary>
    /// A card reader driver over a connector of type T: while reading is enabled it raises
    /// CardRecognized with each card it reads.
    /// </summary>
    public abstract class CardReaderBase<T> : DriverBase<T>, ICardReaderController where T : DeviceConnector, new ()
    {
        protected EventHandler<IdentificationReadArgs> cardRecognized;

        public event EventHandler<IdentificationReadArgs> CardRecognized
        {
            add { cardRecognized += value; }
            remove { cardRecognized -= value; }
        }

        public abstract void EnableCardReading ();

        public abstract void ReEnableCardReading ();

        public abstract void DisableCardReading ();
    }
}
