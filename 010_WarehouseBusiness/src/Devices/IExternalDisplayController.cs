using Warehouse.Data;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A customer display with an upper and a lower line of DisplayCharsPerLine characters.
    /// </summary>
    public interface IExternalDisplayController : IConnectableDevice
    {
        int DisplayCharsPerLine { get; }

        [DeviceCommand (DeviceCommands.DisplayClear)]
        void DisplayClear ();

        [DeviceCommand (DeviceCommands.DisplayUpperText)]
        void DisplayUpperText (string text);

        [DeviceCommand (DeviceCommands.DisplayLowerText)]
        void DisplayLowerText (string text);
    }
}
