/*
 * Wraps a serial printer as a license consumer that refuses items beyond trial limits when no
 * active license was found. Initialize runs the base setup, looks up the license and registers
 * with BusinessDomain, and Dispose unregisters. OpenFiscal resets a per-receipt counter, and every
 * AddItem goes through CheckTrialLimits, which tests that counter and the item's price and
 * quantity before anything reaches the printer.
 */
using System;
using System.Text;
using Warehouse.Business.Devices;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Data;
using Warehouse.Business.Licensing;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data.DataBinding;
using Warehouse.Business.Operations;

internal class LicensedPrinter : ICLPrinter<SerialDeviceConnector>, IAddinDriver, ILicenseConsumer, IExternalDisplayController
{
    private License _licenseInfo;
    private int _paymentCommandCounter;

    #region ILicenseConsumer Members

    public string Name
    {
        get { return "TanzaniaFDMP_LocalizedCP"; }
    }

    public string Description
    {
        get { return Translator.GetString(TXT.KB_DRIVER_LicConTZFDMPLocalizedCPDesc); }
    }

    public string LicenseType
    {
        get { return Translator.GetString(StringDecoder.GetString(442649155), StringDecoder.GetString(442649209)); }
    }

    public LicenseConsumerStatus Status
    {
        get
        {
            // Reflects only the license cached by the last Reinit; reading it never queries the
            // license manager again.
            return (_licenseInfo != null) ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid;
        }
    }

    #endregion

    public void Reinit()
    {
        // Called from Initialize and callable again to refresh the cached license. A null result
        // switches the driver to trial limits.
        _licenseInfo = new LicenseManager ().FindActiveLicense (false);
    }

    #region Overriden Work Methods

    public override void Initialize()
    {
        base.Initialize();

        Reinit();

        BusinessDomain.RegisterLicenseConsumer(this);
    }

    public override void OpenFiscal()
    {
        base.OpenFiscal();
        // Reset after the base call, so each fiscal receipt starts its own item count.
        _paymentCommandCounter = 0;
    }

    public override void AddItem(string name, string code, double price, string barCode, double quantity,
        double quantityStep, double vatRate, FiscalPrinterTaxGroup taxGroup, long discount = 0)
    {
        // Runs before the base call, so a refused item is never sent to the printer.
        CheckTrialLimits(price, quantity);
        base.AddItem(name, code, price, barCode, quantity, quantityStep, vatRate, taxGroup);
    }

    protected void CheckTrialLimits(double price, double quantity)
    {
        // Without a license, a sixth item in one receipt is refused: after OpenFiscal the counter
        // is 0, and five accepted items bring it to 5. A quantity of 10 or more, or a price of 3
        // or more, is refused at any position.
        if (_licenseInfo == null)
        {
            if (_paymentCommandCounter >= 5)
                throw new HardwareErrorException(
                    new ErrorState(StringDecoder.GetString(442649199), HardwareErrorSeverity.Error), null);

            if (quantity >= 10)
                throw new HardwareErrorException(
                    new ErrorState(StringDecoder.GetString(442649089), HardwareErrorSeverity.Error), null);

            if (price >= 3)
                throw new HardwareErrorException(
                    new ErrorState(StringDecoder.GetString(442649147), HardwareErrorSeverity.Error), null);
        }

        // Incremented with or without a license, and only when none of the checks threw.
        _paymentCommandCounter++;
    }

    #endregion

    #region IDisposable overrides
    public override void Dispose()
    {
        // Unregisters before the base disposal, reversing the order used in Initialize.
        BusinessDomain.UnregisterLicenseConsumer(this);
        base.Dispose();
    }
    #endregion

    #region IExternalDisplayController
    /// <summary>
    /// The explicit interface member just forwards the base class value.
    /// </summary>
    int IExternalDisplayController.DisplayCharsPerLine => base.DisplayCharsPerLine;
    #endregion
}
