using System.Collections.Generic;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

namespace Warehouse.Hardware
{
    /// <summary>
    /// A label scale or label printer reached through its connector T, that the program hands the
    /// items to print on the labels (SetItemInScale).
    /// </summary>
    public abstract class ConnectorDriverBase<T> : ElectronicScaleBase<T> where T : DeviceConnector, new ()
    {
        public override HashSet<DeviceCommands> SupportedCommands => new HashSet<DeviceCommands> { DeviceCommands.SetItemInScale };
    }
}
