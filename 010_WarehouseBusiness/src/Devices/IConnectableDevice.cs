using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A device that is connected with the parameters the user set, initialized, and disconnected.
    /// </summary>
    public interface IConnectableDevice
    {
        HashSet<DeviceCommands> SupportedCommands { get; }

        ErrorState LastErrorState { get; }

        void Connect (ConnectParametersCollection parameters);

        [DeviceCommand (DeviceCommands.Initialize)]
        void Initialize ();

        void Disconnect ();
    }
}
