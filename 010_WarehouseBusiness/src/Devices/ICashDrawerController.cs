using Warehouse.Data;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A device with a cash drawer it can open.
    /// </summary>
    public interface ICashDrawerController : IConnectableDevice
    {
        [DeviceCommand (DeviceCommands.OpenCashDrawer)]
        void OpenCashDrawer ();
    }
}
