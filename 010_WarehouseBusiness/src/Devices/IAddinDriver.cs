using Mono.Addins;
using Warehouse.Data;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A device driver add-in: the host reads every driver registered at /Warehouse/Business/Drivers,
    /// lists the models it supports and the settings it asks for.
    /// </summary>
    [TypeExtensionPoint ("/Warehouse/Business/Drivers")]
    public interface IAddinDriver
    {
        SerializableDictionary<string, object> GetAttributes ();

        DeviceInfo [] GetSupportedDevices ();
    }
}
