/*
 * Fiscal-printer add-in driver on FiscalPrinterDriver3 that folds a percentage discount into the
 * line price before the base prints it. Connect sets port, baud rate and the Cyrillic code page
 * only while the connector is disconnected, then defers to the base. Every item reaches the base
 * with department 0.
 */
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;

[Extension("/Warehouse/Business/Drivers")]
sealed class DiscountedItemDriver : FiscalPrinterDriver3, IAddinDriver
{
    /// <summary>
    /// Returns a fresh dictionary on each call, with four boolean entries and the integer 9600.
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        var args = new SerializableDictionary<string, object>();
        args.Add(StringDecoder.GetString(442650061), true);
        args.Add(StringDecoder.GetString(442650084), true);
        args.Add(StringDecoder.GetString(442650001), 9600);
        args.Add(StringDecoder.GetString(442648881), true);
        args.Add(StringDecoder.GetString(442649046), true);
        return args;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo(StringDecoder.GetString(442640591), StringDecoder.GetString(442640700))
        };
    }

    public override void Connect(ConnectParametersCollection args)
    {
        if (!this.Connector.IsConnected)
        {
            this.Connector.SetPortName(args);
            this.Connector.SetBaudRate(args, 9600);
            this.SetEncoding(1251); // Windows-1251 Cyrillic (Windows)
        }

        base.Connect(args);
    }

    /// <summary>
    /// A discounted line is rewritten as one unit costing price times quantity plus the rounded
    /// discount amount, so a negative percent lowers the total. For example, price 10, quantity 3
    /// and discount -10 give 30 + (-3) = 27 at quantity 1.
    /// </summary>
    public override void AddItem(string itemCode, string itemName, double quantity, string measureUnit,
        double priceWithoutTaxes, double taxPercent, double discountPercent, FiscalPrinterTaxGroup taxGroup, long departmentNumber = 0)
    {
        if (!Number.IsZero(discountPercent))
        {
            priceWithoutTaxes *= quantity;
            priceWithoutTaxes += Currency.Round(priceWithoutTaxes * discountPercent / 100, default(PriceType));
            quantity = 1;
        }

        // The discount percent is still passed on unchanged alongside the adjusted price, and
        // departmentNumber is replaced by 0.
        base.AddItem(itemCode, itemName, quantity, measureUnit, priceWithoutTaxes, taxPercent, discountPercent, taxGroup, 0);
    }
}
