/*
 * Cash-receipt driver that builds each receipt in memory as a ReceiptRequest. OpenFiscal starts a
 * request, AddItem appends rounded and clamped lines and keeps per-VAT totals, Payment splits
 * amounts into cash and cashless parts, and CloseFiscal hands the request to SubmitReceipt.
 * SignSale drives that whole sequence from a Sale and its payments. The driver is also a license
 * consumer: Initialize looks up an active license and registers the driver, and without a license
 * AddItem rejects receipts beyond fixed limits. Connect stores taxpayer and phone values from its
 * arguments and switches the encoding to UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Extension("/Warehouse/Business/Drivers")]
sealed partial class FiscalReceiptDriver : CashReceiptPrinterBase<EmptyDeviceConnector>, IAddinDriver, ILicenseConsumer, ISalesDataController, IConnectableDevice, IDisposable
{
    /// <summary>
    /// Line name used when SignSale prints the sale as a single total line; it is translated once,
    /// in the constructor.
    /// </summary>
    private readonly string totalProductName;

    /// <summary>
    /// These three hold the taxpayer number, dial code and phone number read from the arguments in
    /// Connect.
    /// </summary>
    private string unp;
    private string dc;
    private string pn;
    /// <summary>
    /// Set to null by InternalClearSalesData, which runs on Disconnect and Dispose.
    /// </summary>
    private string salesData;

    private bool? signalHeavyLoad;
    /// <summary>
    /// Receipt being assembled between OpenFiscal and CloseFiscal. AddItem and Payment dereference
    /// it, so they need OpenFiscal to have run first.
    /// </summary>
    private ReceiptRequest workingSession;
    private FiscalDocumentInfo lastSession;
    private HashSet<DeviceCommands> supportedCommands;
    /// <summary>
    /// Null when no active license was found. That null switches Status to Invalid and turns on the
    /// limits in AddItem.
    /// </summary>
    private License license;

    public FiscalReceiptDriver()
    {
        totalProductName = Translator.GetString(StringDecoder.GetString(442634807), null);
    }

    /// <summary>
    /// New dictionary on each call, with seven boolean entries and two decoded string values.
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        var args = new SerializableDictionary<string, object>();
        args.Add(StringDecoder.GetString(442647688), true);
        args.Add(StringDecoder.GetString(442630561), true);
        args.Add(StringDecoder.GetString(442630762), StringDecoder.GetString(442634811));
        args.Add(StringDecoder.GetString(442634794), true);
        args.Add(StringDecoder.GetString(442648955), true);
        args.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442635005));
        args.Add(StringDecoder.GetString(442634983), true);
        args.Add(StringDecoder.GetString(442648881), true);
        args.Add(StringDecoder.GetString(442649046), true);
        return args;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo(StringDecoder.GetString(442634893), StringDecoder.GetString(442634940))
        };
    }

    /// <summary>
    /// Unlike the FiscalPrinter-based drivers, this set does not start from base.SupportedCommands.
    /// It is built once on first read and then shared.
    /// </summary>
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            if (supportedCommands == null)
            {
                this.supportedCommands = new HashSet<DeviceCommands>
                {
                    (DeviceCommands)51,
                    (DeviceCommands)55,
                    (DeviceCommands)57,
                    (DeviceCommands)58,
                    (DeviceCommands)62,
                    (DeviceCommands)80,
                    (DeviceCommands)81,
                    (DeviceCommands)133
                };
            }
            return this.supportedCommands;
        }
    }

    public string Name
    {
        get { return StringDecoder.GetString(442634913); }
    }

    public string Description
    {
        get { return String.Format(Translator.GetString(StringDecoder.GetString(442635078), null), StringDecoder.GetString(442635033)); }
    }

    public string LicenseType
    {
        get { return Translator.GetString(StringDecoder.GetString(442649155), StringDecoder.GetString(442649209)); }
    }

    public LicenseConsumerStatus Status
    {
        get { return this.license != null ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid; }
    }

    /// <summary>
    /// Replaces the stored license with the current lookup result even when that result is null, so
    /// a license that disappears puts the driver back into limited mode.
    /// </summary>
    public void Reinit()
    {
        var licenseFactory = new LicenseManager ();
        this.license = licenseFactory.FindActiveLicense (false);
    }

    /// <summary>
    /// Storage is prepared before the license lookup. Because Connect calls this method on every
    /// connection, registration with BusinessDomain repeats each time; Dispose unregisters the
    /// driver.
    /// </summary>
    public override void Initialize()
    {
        this.InitializeStorage();
        this.Reinit();
        BusinessDomain.RegisterLicenseConsumer(this);
    }

    public override void Connect(ConnectParametersCollection args)
    {
        // Each argument is cast to string, so a value of another type throws InvalidCastException
        // here, before encoding, initialization or base.Connect run.
        this.unp = (string)args[ConnectParameters.TaxpayerNumber];
        this.dc = (string)args[ConnectParameters.DialCode];
        this.pn = (string)args[ConnectParameters.PhoneNumber];

        base.SetEncoding(Encoding.UTF8);
        this.Initialize();
        base.Connect(args);
    }

    /// <summary>
    /// Only clears the sales data; base.Disconnect is not called.
    /// </summary>
    public override void Disconnect()
    {
        this.InternalClearSalesData();
    }

    /// <summary>
    /// WaitForPendingReceipt runs before workingSession is replaced by a fresh, empty request.
    /// </summary>
    public override void OpenFiscal()
    {
        this.WaitForPendingReceipt();
        this.workingSession = new ReceiptRequest();
    }

    public override void AddItem(string itemCode, string itemName, double quantity, string measureUnit,
        double priceWithoutTaxes, double taxPercent, double discountPercent, FiscalPrinterTaxGroup taxGroup, long departmentNumber = 0)
    {
        // Lines with zero or negative price are dropped silently and affect neither the sums nor
        // the VAT buckets.
        if (priceWithoutTaxes <= 0)
        {
            return;
        }

        // Unlicensed mode, checked in this order: a sixth line is refused because five are already
        // present, then a price of 10 or more, then a quantity of 3 or more.
        if (license == null)
        {
            if (this.workingSession.Items.Count >= 5)
            {
                throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649199), HardwareErrorSeverity.Error));
            }
            else if (priceWithoutTaxes >= 10)
            {
                throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649089), HardwareErrorSeverity.Error));
            }
            else if (quantity >= 3)
            {
                throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649147), HardwareErrorSeverity.Error));
            }
        }

        ReceiptItem2 item = new ReceiptItem2();
        item.ItemName = Str.FilterControlCharacters(itemName);
        item.ItemCode = String.IsNullOrWhiteSpace(itemCode) ? StringDecoder.GetString(442649926) : Str.FilterControlCharacters(itemCode);
        // Price is rounded to 2 decimals, with midpoints away from zero, then capped at 99999999.
        priceWithoutTaxes = Math.Round(priceWithoutTaxes, 2, MidpointRounding.AwayFromZero);
        priceWithoutTaxes = Math.Min(priceWithoutTaxes, 99999999);

        // Only negative percentages act as discounts: positive ones are clamped to 0, and the
        // floor is -99.99. For example, price 12.50 with discount -10 gives discountAmount -1.25,
        // item.Discount 1.25 and a unit price of 11.25.
        if (!Number.IsZero(discountPercent))
        {
            discountPercent = Math.Round(discountPercent, 2, MidpointRounding.AwayFromZero);
            discountPercent = Math.Min(discountPercent, 0);
            discountPercent = Math.Max(discountPercent, -99.99);

            double discountAmount = Number.Round(priceWithoutTaxes * discountPercent / 100, 2);
            item.Discount = (-1) * discountAmount;
            priceWithoutTaxes = Number.Round(priceWithoutTaxes + discountAmount, 2);
        }

        item.Price = priceWithoutTaxes;

        // Quantity is rounded to 3 decimals and clamped to the range 0 to 99999999.
        quantity = Math.Round(quantity, 3, MidpointRounding.AwayFromZero);
        quantity = Math.Min(quantity, 99999999);
        quantity = Math.Max(quantity, 0);
        item.Quantity = quantity;

        // The line total is the discounted unit price times quantity, for example 11.25 × 2 =
        // 22.50. The same amount is added to the receipt sum and to the VAT bucket for taxPercent.
        double priceWithTaxes = Number.Round(priceWithoutTaxes * quantity, 2);
        item.Total = priceWithTaxes;
        item.VatPercent = taxPercent;

        this.workingSession.Items.Add(item);
        this.workingSession.Sum += priceWithTaxes;

        // One VatSummary is kept per percent value, matched with Number.IsEqualTo; the first line
        // with a new percent creates its bucket.
        VatSummary vatSummary = this.workingSession.VatAmounts.FirstOrDefault(v => Number.IsEqualTo(v.VatPercent, taxPercent));
        if (vatSummary != null)
        {
            vatSummary.VatSum += priceWithTaxes;
            return;
        }

        this.workingSession.VatAmounts.Add(new VatSummary { VatPercent = taxPercent, VatSum = priceWithTaxes });
    }

    /// <summary>
    /// Credits at most the amount still unpaid, and paymentNumber is not used. For cash, the full
    /// tendered amount also goes into IncomingSum. For example, a receipt sum of 20 paid with 50 in
    /// cash gives CashSum 20 and IncomingSum 50.
    /// </summary>
    public override void Payment(double money, BasePaymentType type, long paymentNumber = 0)
    {
        double totalSum = money;

        double notPaidSum = this.workingSession.Sum - this.workingSession.CashSum - this.workingSession.CashlessSum;
        money = Math.Min(money, notPaidSum);

        if (type == BasePaymentType.Cash)
        {
            this.workingSession.CashSum += money;
            this.workingSession.IncomingSum += totalSum;
        }
        else
        {
            this.workingSession.CashlessSum += money;
        }
    }

    /// <summary>
    /// Submits the assembled request; uniqueSaleNumber is always returned as null.
    /// </summary>
    public override void CloseFiscal(out string uniqueSaleNumber)
    {
        this.SubmitReceipt();
        uniqueSaleNumber = null;
    }

    /// <summary>
    /// Sales with no details, or with a total that is not positive, produce no receipt and never
    /// call OpenFiscal.
    /// </summary>
    public void SignSale(Sale sale, BindList<Payment> payments)
    {
        if (sale.Details.Count == 0 || sale.TotalPlusVAT <= 0.0)
        {
            return;
        }

        this.OpenFiscal();

        // If printTotalOnly is set, or any line has a non-positive quantity or price, the whole
        // sale becomes one line: quantity 1 at TotalPlusVAT, using the last detail's VAT percent
        // and code.
        if (this.printTotalOnly || sale.Details.Any(y => (y.Quantity <= 0) || (y.OriginalPriceOutPlusVAT <= 0)))
        {
            var lastDetail = sale.Details.Last();
            this.AddItem(StringDecoder.GetString(442649926), totalProductName, 1, String.Empty, sale.TotalPlusVAT, lastDetail.VatPercent, 0, lastDetail.VatCodeValue);
        }
        else
        {
            foreach (SaleDetail detail in sale.Details)
            {
                // The discount is negated because AddItem treats only negative percents as
                // discounts. A detail discount of 10 arrives as -10 and lowers the price by 10%.
                this.AddItem(detail.ItemCode, detail.LocalizedItemName2, detail.Quantity, detail.MUnitName, detail.OriginalPriceOutPlusVAT, detail.VatPercent, -1 * detail.Discount, detail.VatCodeValue);
            }
        }

        foreach (Payment payment in payments)
        {
            this.Payment(payment.Quantity, payment.Type.BaseType);
        }

        string id;
        this.CloseFiscal(out id);
    }

    public void SignReturn(Operation @operation, Sale relatedSale, BindList<Payment> payments)
    {
    }

    public void SignCreditNote(Operation @operation, Sale relatedSale, BindList<Payment> payments)
    {
    }

    public void SetHeaderLines(string Line1, string Line2, string Line3)
    {
    }

    public void GetHeaderLines(out string Line1, out string Line2, out string Line3)
    {
        Line1 = String.Empty;
        Line2 = String.Empty;
        Line3 = String.Empty;
    }

    private void InternalClearSalesData()
    {
        this.salesData = null;
    }

    /// <summary>
    /// Clears the sales data and unregisters the license consumer before the base disposal runs.
    /// </summary>
    public override void Dispose()
    {
        this.InternalClearSalesData();
        BusinessDomain.UnregisterLicenseConsumer(this);
        base.Dispose();
    }
}
