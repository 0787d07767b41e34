namespace Warehouse.Business.Devices
{
    /// <summary>
    /// One device model that a driver supports, as the driver lists it in GetSupportedDevices.
    /// </summary>
    public class DeviceInfo
    {
        public string Manufacturer { get; }

        public string Model { get; }

        public DeviceInfo (string manufacturer, string model = null)
        {
            Manufacturer = manufacturer;
            Model = model;
        }

        public override string ToString ()
        {
            return string.IsNullOrEmpty (Model) ? Manufacturer : Manufacturer + " " + Model;
        }
    }
}
