using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A door access controller: it reads its hardware data, lets a card in at the access levels
    /// given by slot, and keeps the events it saw, which are read and deleted oldest first.
    /// </summary>
    public interface IAccessController
    {
        void ReadAccessControllerHardwareInfo (Dictionary<AccessControllerInformation, string> ctrlInfo);

        [DeviceCommand (DeviceCommands.AccessControllerEnableCard)]
        void EnableCard (string cardUid, string accessCode, Dictionary<int, int> scheduleInfo);

        [DeviceCommand (DeviceCommands.AccessControllerReadEventOldest)]
        void ReadOldestEvent (out Dictionary<AccessControllerInformation, string> ctrlStatus);

        void DeleteOldestEvent ();
    }
}
