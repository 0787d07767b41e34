using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A scale that weighs, and may take a unit price and tell the price and amount, or take the items printed on its labels.
    /// </summary>
    public interface IElectronicScaleController : IConnectableDevice
    {
        [DeviceCommand (DeviceCommands.GetWeight)]
        void GetWeight (out double weight);

        [DeviceCommand (DeviceCommands.SetPrice)]
        void SetPrice (double price);

        [DeviceCommand (DeviceCommands.GetPrice)]
        void GetPrice (out double price);

        [DeviceCommand (DeviceCommands.GetAmount)]
        void GetAmount (out double amount);

        void GetWeightAndSetPrice (out double weight, double price);

        /// <summary>Programs an item into a label scale (ItemsToScaleDataExporter).</summary>
        [DeviceCommand (DeviceCommands.SetItemInScale)]
        void SetItemInScale (string code, string name, double price, string barcode, string text, ItemExpirationPeriodProperty expirationPeriod);

        /// <summary>Told before the first item of an export and after its last one (ItemsToScaleDataExporter).</summary>
        [DeviceCommand (DeviceCommands.SetItemsInScaleStarted)]
        void SettingItemsInScaleStarted ();

        [DeviceCommand (DeviceCommands.SetItemsInScaleFinished)]
        void SettingItemsInScaleFinished ();
    }
}
