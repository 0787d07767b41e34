/*
 * Wraps a printer driver with a license check. Without an active license, each receipt is limited
 * in item count, unit price and quantity. Additions with too many significant digits are folded
 * into the line price. Initialize looks up the license and registers the driver as a license
 * consumer, OpenFiscal resets the per-receipt item counter, and Dispose unregisters the driver.
 */
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Business.Resources;
using Warehouse.Data;
using Mono.Addins;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Business.Entities;

internal abstract class LicensedPrinterDriver2<T> : ICLPrinter<T>, ILicenseConsumer where T : DeviceConnector, new()
{
    private License license;
    /// <summary>
    /// Counts items added since the last OpenFiscal, whether or not a license exists.
    /// </summary>
    private int itemCount;

    #region Virtual Methods
    #region CashReceiptPrinterBase
    public override void AddItem(string barcode, string vcode, double quantity, string unit, double unitPrice, double discount, double addition, FiscalPrinterTaxGroup taxGroup, long discountAmount = 0L)
    {
        //max 5 items
        if (license == null)
        {
            // Unlicensed limits are checked in this order: a sixth item, then a unit price of 10
            // or more, then a quantity of 3 or more. Any of these throws before the item reaches
            // the printer.
            if (itemCount >= 5)
                throw new HardwareErrorException(new ErrorState("Max5Items", HardwareErrorSeverity.Error));

            if (unitPrice >= 10)
                throw new HardwareErrorException(new ErrorState("Max10ItemPrice", HardwareErrorSeverity.Error));

            if (quantity >= 3)
                throw new HardwareErrorException(new ErrorState("Max3ItemQuantity", HardwareErrorSeverity.Error));
        }
        itemCount++;

        // Folds the addition into a single line. For example, price 2, quantity 3 and addition
        // 12.5 give 6 plus a rounded 0.75, sent as quantity 1 with no addition.
        if (Number.GetNumberOfSignificantDigits(addition) > 2)
        {
            unitPrice *= quantity;
            unitPrice += Currency.Round(unitPrice * addition / 100.0, PriceType.SellingExcludingTax);
            addition = 0;
            quantity = 1;
        }

        base.AddItem(barcode, vcode, quantity, unit, unitPrice, discount, addition, taxGroup, 0L); //ignore discount as no % discount is possible
    }

    protected override void ParseStatus(byte[] buffer)
    {
        base.ParseStatus(buffer);
        // When the base parse has set any of these flags as errors, they are cleared and kept as
        // information instead.
        string[] flagsToRemove = new[] { FlagsDescriptor.AccessDenied, FlagsDescriptor.Not24HoursSinceClearing, FlagsDescriptor.Decimerror, FlagsDescriptor.Zeroed };
        foreach (string p in flagsToRemove) {
            if (lastErrorState.Unset(p))
            {
                lastErrorState.SetInformation(p);
            }
        }
    }
    #endregion
    #endregion

    #region ILicenseConsumer
    public string Name { get { return "ICLMQuatevan"; } }
    public string Description { get { return Translator.GetString("ICL Software"); } }
    public string LicenseType { get { return Translator.GetString("Other", "LicenseTypes"); } }
    public LicenseConsumerStatus Status { get { return license == null ? LicenseConsumerStatus.Invalid : LicenseConsumerStatus.Valid; } }
    public void Reinit()
    {
        license = new LicenseManager ().FindActiveLicense (false);
    }
    #endregion
    public override void Initialize()
    {
        base.Initialize();
        Reinit();
        BusinessDomain.RegisterLicenseConsumer(this);
    }

    public override void OpenFiscal()
    {
        base.OpenFiscal();
        itemCount = 0;
    }

    public override void Dispose()
    {
        BusinessDomain.UnregisterLicenseConsumer(this);
        base.Dispose();
    }
}
