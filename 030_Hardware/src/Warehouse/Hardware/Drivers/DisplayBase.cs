using System;
using Warehouse.Business.Devices;

namespace Warehouse.Hardware.Drivers
{
    /// <summary>
    /// A customer display driver that talks over a connector of type T.
    /// </summary>
    public abstract class DisplayBase<T> : DriverBase<T>, IExternalDisplayController where T : DeviceConnector, new ()
    {
        public abstract int DisplayCharsPerLine { get; }

        public abstract void DisplayClear ();

        public abstract void DisplayUpperText (string text);

        public abstract void DisplayLowerText (string text);

        /// <summary>
        /// Shows the display's clock, on displays that have one.
        /// </summary>
        public virtual void DisplayShowDateTime ()
        {
            throw new NotSupportedException ();
        }
    }
}
