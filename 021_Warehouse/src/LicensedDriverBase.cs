using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

/// <summary>
/// Represents common class for fiscal printer drivers that depend on a license
/// </summary>
internal abstract class LicensedDriverBase<T> : FiscalPrinterBase4<T>, ILicenseConsumer where T : DeviceConnector, new()
{
    /// <summary>
    /// Stays null when neither an active license nor a trial is returned, which switches AddItem to
    /// its limited mode.
    /// </summary>
    private License license;
    protected LicensedDriverBase()
    {
    }

    #region Properties

    /// <summary>
    /// Gets name of the driver.
    /// </summary>
    public virtual string Name
    {
        get
        {
            return "Obrarix";
        }
    }

    /// <summary>
    /// Gets translated description of the driver.
    /// </summary>
    public virtual string Description
    {
        get
        {
            return Translator.GetString("Obrarix description");
        }
    }

    /// <summary>
    /// The License type
    /// </summary>
    public string LicenseType
    {
        get
        {
            return Translator.GetString("Business.Licensing.License.Name", "WarehouseExtension");
        }
    }

    /// <summary>
    /// Status of LicenseConsumer
    /// </summary>
    public LicenseConsumerStatus Status
    {
        get
        {
            // Enabled exactly when Reinit found an active or trial license.
            return license != null ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid;
        }
    }

    #endregion

    /// <summary>
    /// Method to load license for driver
    /// </summary>
    public void Reinit()
    {
        // The active license is checked first and the trial is used only as a fallback.
        LicenseManager license = new LicenseManager ();
        this.license = license.FindActiveLicense (true) ?? license.FindTrialLicense ();
    }
    /// <summary>
    /// Inits this device, while you must do it somewhere in your explicit overridden Connect method after Connector initialization.
    /// </summary>
    public override void Initialize()
    {
        // The license must be loaded before registering, so the consumer reports a correct Status
        // from the start.
        Reinit();
        // Registration is undone in Dispose; every Initialize call registers this instance again.
        BusinessDomain.RegisterLicenseConsumer(this);
    }

    /// <summary>
    /// Adds an item, applying the trial limits when no license is available.
    /// </summary>
    public override void AddItem(string itemName, string barcode, double qty, string configSBC, double newChangeDueAmount, double price, double signedPrice,
        FiscalPrinterTaxGroup taxGroup, long itemCode = 0)
    {
        // Without any license, a sale is limited to a few lines, a small change due amount and a
        // small quantity per item.
        if (license == null)
        {
            // ItemCount is checked before this item is added, so up to five items pass this check.
            if (ItemCount > 4)
            {
                throw new HardwareErrorException(new ErrorState("Line exceeds max length",
                    HardwareErrorSeverity.Error));
            }

            // Limits are exclusive: 9.99 passes and 10 is refused, and the same holds for qty,
            // where 2.5 passes and 3 is refused.
            if (newChangeDueAmount >= 10)
            {
                throw new HardwareErrorException(new ErrorState("Total check sum exceeds limit",
                    HardwareErrorSeverity.Error));
            }

            if (qty >= 3)
            {
                throw new HardwareErrorException(new ErrorState("Product quantity exceeds limit",
                    HardwareErrorSeverity.Error));
            }

        }
        base.AddItem(itemName, barcode, qty, configSBC, newChangeDueAmount, price, signedPrice, taxGroup);
    }

    /// <summary>
    /// Disposes Driver and all its internal objects
    /// </summary>
    public override void Dispose()
    {
        // Unregister before base disposal so the domain never holds a consumer whose connector is
        // already released.
        BusinessDomain.UnregisterLicenseConsumer(this);
        base.Dispose();
    }
}
