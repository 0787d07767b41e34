namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A scale that weighs, and may take a unit price and tell the price and amount.
    /// </summary>
    public interface IElectronicScaleController : IConnectableDevice
    {
        void GetWeight (out double weight);

        void SetPrice (double price);

        void GetPrice (out double price);

        void GetAmount (out double amount);

        void GetWeightAndSetPrice (out double weight, double price);
    }
}
