/*
 * Drives a virtual fiscal device: sales are numbered locally, signed as XML with an installed
 * X.509 certificate whose thumbprint equals the device serial, and posted to a web service by a
 * background thread. Connect stores the serials and calls Initialize, which loads or activates the
 * registration and starts the worker. SignSale marks each receipt APPROVED and wakes the worker
 * through workEvent. The worker logs in, sends pending receipts, reactivates when the service
 * reports AUTH and, on ACK, sends Z reports that CreateZReports queued as internal log entries.
 * Receipt progress lives in ECRFMemoryID, and shared Counters change only under Counters.SyncRoot.
 */
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.EventLog;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Hardware.Obrarix.Receipts;
using Warehouse.Hardware.Obrarix.Tanzania;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

/// <summary>
/// Registered as an add-in under the drivers path and created through the parameterless
/// constructor. The base printer class gets an EmptyDeviceConnector; every call to the service in
/// this class goes through HttpWebRequest instead.
/// </summary>
[Extension("/Warehouse/Business/Drivers")]
internal sealed class TanzaniaVfdDriver : CashReceiptPrinterBase<EmptyDeviceConnector>, IAddinDriver, ISalesDataController
{
    /// <summary>
    /// Auto-reset signal for the worker thread. SignSale, CreateZReports and Disconnect set it so
    /// that the next WaitOne in ProcessReceipts returns at once instead of sleeping out its
    /// timeout; each Set releases a single wait.
    /// </summary>
    private readonly AutoResetEvent workEvent = new AutoResetEvent(false);
    /// <summary>
    /// Fixes number text to a dot decimal separator and no grouping whatever the machine culture,
    /// so 1234.5 formatted with F2 is written as 1234.50 in every XML and report field.
    /// </summary>
    private NumberFormatInfo numberFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = string.Empty };
    /// <summary>
    /// Count of short 5-second waits left before the worker falls back to 30-second waits; set to 3
    /// after each signed sale and each sent receipt.
    /// </summary>
    private int fastRetries;
    /// <summary>
    /// Registration returned by activation and persisted per device serial. It is null until
    /// loaded, and most members here read it without a null check, so they need Connect to have run
    /// first.
    /// </summary>
    protected RegistrationResponse registration;
    /// <summary>
    /// Token from the login call; cleared on a 403 from the service and after reactivation, so that
    /// EnsureLoggedIn asks for a new one.
    /// </summary>
    protected WarehouseTokenResponse authToken;
    private Thread workerThread;
    private bool stopRequested;
    /// <summary>
    /// Device serial from the connect parameters; it keys the stored registration and must equal
    /// the thumbprint of the signing certificate.
    /// </summary>
    private string deviceSerial;
    /// <summary>
    /// Sent as REGID when activating and printed as CertSerial on Z and period reports.
    /// </summary>
    private string manufacturerSerial;
    /// <summary>
    /// Sent as TIN in the activation request.
    /// </summary>
    private string providerSerial;
    /// <summary>
    /// Last Status and Error-Code header values seen on a login response. ERROR makes SignSale
    /// refuse sales, AUTH triggers reactivation in the worker and ACK allows queued Z reports to be
    /// sent.
    /// </summary>
    private string deviceStatus;
    private string deviceErrorCode;
    /// <summary>
    /// Consecutive failed Z report confirmations; reset on success and used to choose the log
    /// severity.
    /// </summary>
    private int confirmationErrors;
    /// <summary>
    /// Doubles after each failed confirmation, capped at one hour, and returns to one minute after
    /// a confirmed report.
    /// </summary>
    private int confirmationRetryInterval = 1000 * 60; // time-out interval in milliseconds
    /// <summary>
    /// Cache for SupportedCommands, built on first read.
    /// </summary>
    private HashSet<DeviceCommands> supportedCommands;

    public TanzaniaVfdDriver()
    {
        // parameterless constructor required for instantiation from Mono.Addins
    }
    /// <summary>
    /// Each endpoint getter passes its production and test URL to SelectUrl; when a service URL
    /// override is configured only the path of the chosen URL is kept.
    /// </summary>
    private string GetActivateUrl()
    {
        return SelectUrl("https://api.vfd-provider.example/Invoice/API/b2t/Activate", "https://api-test.vfd-provider.example/Invoice/API/b2t/Activate");
    }
    private string GetLoginUrl()
    {
        return SelectUrl("https://api.vfd-provider.example/Invoice/API/b2t/Login", "https://api-test.vfd-provider.example/Invoice/API/b2t/Login");
    }
    private string GetFiscalizeUrl()
    {
        return SelectUrl("https://api.vfd-provider.example/Invoice/API/b2t/Fiscalize", "https://api-test.vfd-provider.example/Invoice/API/b2t/Fiscalize");
    }
    private string GetZReportUrl()
    {
        return SelectUrl("https://api.vfd-provider.example/Invoice/API/b2t/TestFiscalize", "https://api-test.vfd-provider.example/Invoice/API/b2t/TestFiscalize");
    }
    private string GetVerificationUrl()
    {
        // Base of the verification link placed in the receipt QR text; SignSale appends /v21 and
        // the query to it.
        return SelectUrl("https://efdms.tra.go.tz/", "https://virtual.tra.go.tz/efdmsRctVerify/");
    }
    /// <summary>
    /// Test mode picks the test URL. A configured service URL replaces scheme and host: its
    /// trailing slashes are trimmed and the AbsolutePath of the chosen URL is appended, so the
    /// request keeps the endpoint path but goes to the configured host.
    /// </summary>
    private string SelectUrl(string productionUrl, string testUrl)
    {
        string url = BusinessDomain.TanzaniaVFDTestMode ? testUrl : productionUrl;
        // the TanzaniaVFDServiceUrl setting, where set, points the calls at another host
        string serviceUrl = BusinessDomain.AppConfiguration.TanzaniaVFDServiceUrl;
        // A null or empty setting leaves the chosen URL unchanged; only the path of that URL is
        // carried over, not its query.
        return string.IsNullOrEmpty(serviceUrl) ? url : serviceUrl.TrimEnd('/') + new Uri(url).AbsolutePath;
    }

    /// <summary>
    /// Builds a new dictionary of fixed values on every call; nothing in it depends on connection
    /// state, so it can be read before Connect.
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        var result = new SerializableDictionary<string, object>();
        result.Add("$Manufacturer", "Obrarix");
        result.Add("$IsVirtual", true);
        result.Add("$IsChangingPrinterAvailable", true);
        result.Add("$ProviderName", "VLAB");
        result.Add("DiscountSupported", true);
        result.Add("$Driver.ProviderSerial", "Tanzania");
        result.Add("VATIncluded", true);
        return result;
    }
    /// <summary>
    /// One supported model, given with its icon resource name.
    /// </summary>
    public override DeviceInfo[] GetSupportedDevices()
    {
        return new[] { new DeviceInfo("Models.TanzaniaFiscalPrinter", "Tanzania.ico") };
    }
    /// <summary>
    /// The set lists the report, header and custom-action commands this driver answers to; it is
    /// created once and the same instance is returned afterwards.
    /// </summary>
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            HashSet<DeviceCommands> hashSet = supportedCommands;
            if (hashSet == null)
            {
                hashSet = (supportedCommands = new HashSet<DeviceCommands>
                {
                    DeviceCommands.DailyReception,
                    DeviceCommands.DailyZReport,
                    DeviceCommands.XReport,
                    DeviceCommands.ShortFMReportByDates,
                    DeviceCommands.HeaderAndFooter,
                    DeviceCommands.ReprintZReport,
                    DeviceCommands.ProviderCustomAction1,
                    DeviceCommands.ProviderCustomAction2
                });
            }
            return hashSet;
        }
    }
    /// <summary>
    /// Loading happens only while registration is null, so later calls go straight to the
    /// certificate check and worker start. A stored registration missing Serial or ReceiptCode
    /// triggers activation, which needs the certificate and the network and throws on failure.
    /// ReceiptForm then gets the registration and its header lines, or empty header lines when
    /// there is still no registration.
    /// </summary>
    public override void Initialize()
    {
        if (registration == null)
        {
            this.registration = RegistrationResponse.Load(this.deviceSerial);

            if (this.registration == null || string.IsNullOrEmpty(this.registration.Serial) || string.IsNullOrEmpty(this.registration.ReceiptCode))
            {
                this.WithCertificate(this.Activate); // activate the device with the provider
            }

            ReceiptForm.RegistrationInfo = this.registration;
            ReceiptForm.HeaderLinesInfo = this.registration != null ? HeaderLines.Load(this.registration) : new HeaderLines();
        }
        // The empty action still runs the lookup in WithCertificate, so Initialize throws when the
        // signing certificate is absent even if the registration was already loaded.
        WithCertificate(delegate (X509Certificate2 _)
        {
        });
        // The worker starts once per connection; Disconnect nulls this field so a later Initialize
        // starts a fresh thread. stopRequested is cleared first because a previous Disconnect left
        // it true.
        if (workerThread == null)
        {
            stopRequested = false;
            workerThread = new Thread(ProcessReceipts)
            {
                Name = "Obrarix.Receipts"
            };
            workerThread.Start();
        }
    }
    /// <summary>
    /// The serials must be stored before Initialize, which loads the registration and finds the
    /// certificate by deviceSerial. base.Connect runs only after initialization returns, so an
    /// activation or certificate error stops the connection.
    /// </summary>
    public override void Connect(ConnectParametersCollection parameters)
    {
        deviceSerial = (string)parameters[ConnectParameters.DeviceSerial];
        manufacturerSerial = (string)parameters[ConnectParameters.ManufacturerPSSerial];
        providerSerial = (string)parameters[ConnectParameters.ProviderPSSerial];

        Initialize();

        base.Connect(parameters);
    }
    /// <summary>
    /// Prepares the fiscal data of a sale and leaves sending to the worker. The receipt gets ECRID
    /// set to the registration serial and ECRFMemoryID set to APPROVED, the state the worker polls
    /// for. A sale without lines is ignored, and a device last reported in ERROR state is refused
    /// before anything changes.
    /// </summary>
    public void SignSale(Sale sale, BindList<Payment> payments)
    {
        if (sale.Details.Count == 0)
            return;

        if (deviceStatus == "ERROR")
            throw new HardwareErrorException(
                new ErrorState("ErrorDeviceJam", HardwareErrorSeverity.Critical),
                new Exception("The device has been packed in an error state: " + (deviceErrorCode ?? "Unspecified error.")));

        sale.SubtractChange();

        // Reuses the receipt already on the sale, or the stored fiscal receipt of the operation,
        // so signing the same sale twice keeps one receipt and its number; a new receipt is
        // created only when neither exists.
        var eCRReceipt = sale.Receipt
            ?? ECRReceipt.GetForOperation(sale).FirstOrDefault(receipt => receipt.ReceiptType == ECRReceiptType.FiscalReceipt)
            ?? new ECRReceipt();

        eCRReceipt.ECRID = registration.Serial;
        eCRReceipt.ECRFMemoryID = "APPROVED";
        sale.Receipt = eCRReceipt;

        // The time stamp is taken from the stored copy of the sale when there is one, so the
        // fiscal time matches the saved sale rather than the in-memory value.
        Sale dummySale = Sale.GetById(sale.Id);

        if (dummySale != null)
        {
            sale.TimeStamp = dummySale.TimeStamp;
        }

        Counters counters;
        // thread-safe selection of the new receipt to be sent
        lock (Counters.SyncRoot)
        {
            // A receipt without a number gets the next fiscal id for this device, then the number
            // is raised to at least the registration's GlobalCounter. With a GlobalCounter of 500,
            // a new id of 320 becomes 500, so numbering continues from the service's count.
            if (eCRReceipt.ReceiptId == 0)
            {
                eCRReceipt.ReceiptId = Operation.CreateNewFiscalSaleId(registration.Serial);
            }
            if (eCRReceipt.ReceiptId < registration.GlobalCounter)
            {
                eCRReceipt.ReceiptId = registration.GlobalCounter;
            }

            // Counters are loaded inside the lock so no other thread can number a receipt in
            // between; a false result from SetForNewReceipt is reported as a counter overflow and
            // the sale is refused.
            counters = Counters.Load(registration);

            if (!counters.SetForNewReceipt(registration, sale))
                throw new HardwareErrorException(
                    new ErrorState("ErrorCounterOverflow", HardwareErrorSeverity.Critical), null);
        }

        // Sum of the passed payment quantities, handed to the receipt-created event as the paid
        // amount.
        var totalSaleAmount = payments.Sum(payment => payment.Quantity);
        ECRReceipt.OnCashReceiptCreated(sale, eCRReceipt, ECRReceiptType.FiscalReceipt, null, totalSaleAmount);

        // Only the partner's first document property is examined. A filled ID, passport, alien ID
        // or foreign registration document sets its own type code and number; without one the
        // partner's Bulstat is used, and with neither the type is 6 and the id is empty. A missing
        // partner falls through to that last case.
        var partner = Partner.Cache.GetById(sale.PartnerId);
        var partnerDocumentProperty = ((partner != null) ? partner.Properties.OfType<PartnerDocumentProperty>().FirstOrDefault() : null);
        string customerIdType;
        string customerId;
        if (partnerDocumentProperty != null && partnerDocumentProperty.Type == PartnerDocumentProperty.DocumentType.ID && !string.IsNullOrWhiteSpace(partnerDocumentProperty.Number))
        {
            customerIdType = "1";
            customerId = partnerDocumentProperty.Number;
        }
        else if (partnerDocumentProperty != null && partnerDocumentProperty.Type == PartnerDocumentProperty.DocumentType.Passport && !string.IsNullOrWhiteSpace(partnerDocumentProperty.Number))
        {
            customerIdType = "4";
            customerId = partnerDocumentProperty.Number;
        }
        else if (partnerDocumentProperty != null && partnerDocumentProperty.Type == PartnerDocumentProperty.DocumentType.AlienID && !string.IsNullOrWhiteSpace(partnerDocumentProperty.Number))
        {
            customerIdType = "2";
            customerId = partnerDocumentProperty.Number;
        }
        else if (partnerDocumentProperty != null && partnerDocumentProperty.Type == PartnerDocumentProperty.DocumentType.BulstatForeign && !string.IsNullOrWhiteSpace(partnerDocumentProperty.Number))
        {
            customerIdType = "3";
            customerId = partnerDocumentProperty.Number;
        }
        else if (!string.IsNullOrWhiteSpace(partner?.Bulstat))
        {
            customerIdType = "TIN";
            customerId = partner.Bulstat;
        }
        else
        {
            customerIdType = "6";
            customerId = string.Empty;
        }

        // Values printed on the receipt. DailyReceiptId counts from the first receipt of the
        // current Z period: ReceiptId 105 with DailyCounterStart 101 gives 105 - 101 + 1 = 5. The
        // QR text is the verification URL, /v21?param=, the verification code, the literal $#$ and
        // the time stamp as yyyyMMddHHmmss.
        sale.Signature = new SaleSignature
        {
            ReceiptId = eCRReceipt.ReceiptId,
            ZReportId = counters.CurrentZReportNumber,
            DailyReceiptId = eCRReceipt.ReceiptId - counters.DailyCounterStart + 1,
            FiscalDateTime = sale.TimeStamp,
            CompanyName = registration.Name,
            CompanyAddress = registration.Address,
            CustomerName = partner?.Name2,
            CustomerIdType = customerIdType,
            CustomerId = customerId,
            CustomerTelephone = partner?.Telephone2,
            CustomerTaxNumber = partner?.TaxNumber,
            ReceiptVerificationCode = eCRReceipt.ECRReceiptID,
            ReceiptVerificationQRCode = string.Format("{0}/v21?param={1}$#${2:yyyyMMddHHmmss}", GetVerificationUrl(), eCRReceipt.ECRReceiptID, sale.TimeStamp),
            ReceiptInfo = string.Format("TIN: {0}\r\nReceipt Date: {1:yyyy-MM-dd HH:mm:ss}\r\nReceipt Number: {2}\r\nReceived Amount: {3} TZS {4:dd-MM-yyyy HH:mm}  {5}", registration.UIN, sale.TimeStamp, registration.Serial, sale.Total.ToString("F2", CultureInfo.InvariantCulture), sale.TimeStamp, sale.Id)
        };

        // Three short 5-second waits follow, and Set wakes the worker now, so the new APPROVED
        // receipt is picked up without sitting out a 30-second sleep.
        fastRetries = 3;
        workEvent.Set();
    }
    public void SignReturn(Operation operation, Sale sale, BindList<Payment> payments)
    {
    }
    public void SignCreditNote(Operation operation, Sale sale, BindList<Payment> payments)
    {
    }
    /// <summary>
    /// Saves the three lines for this registration and replaces the copy ReceiptForm prints from,
    /// so the change shows on the next receipt without reconnecting.
    /// </summary>
    public void SetHeaderLines(string line1, string line2, string line3)
    {
        HeaderLines hl = new HeaderLines { Line1 = line1, Line2 = line2, Line3 = line3 };
        hl.CommitChanges(registration);
        ReceiptForm.HeaderLinesInfo = hl;
    }
    /// <summary>
    /// Prefers the copy on ReceiptForm and loads from storage only when that is null; a missing
    /// object or line comes back as an empty string, never null.
    /// </summary>
    public void GetHeaderLines(out string line1, out string line2, out string line3)
    {
        var hl = ReceiptForm.HeaderLinesInfo;
        if (hl == null)
        {
            hl = HeaderLines.Load(registration);
        }
        line1 = hl?.Line1 ?? string.Empty;
        line2 = hl?.Line2 ?? string.Empty;
        line3 = hl?.Line3 ?? string.Empty;
    }
    /// <summary>
    /// Each tax code of the registration is turned into a printer tax group through
    /// VATGroup.GetVATCodeValue; when the registration is not VAT registered every rate is reported
    /// as 0. Two codes mapping to one group would make ToDictionary throw on the duplicate key.
    /// </summary>
    public override void GetVATRatesInfo(out Dictionary<FiscalPrinterTaxGroup, double> rates)
    {
        bool isVatRegistered = registration.IsVatRegistered;
        rates = registration.GetTaxCodes().ToDictionary((KeyValuePair<string, double> code) => VATGroup.GetVATCodeValue(code.Key), (KeyValuePair<string, double> code) => isVatRegistered ? code.Value : 0.0);
    }
    /// <summary>
    /// reportNumber and totals always come back empty and closeDay is not read; the work is done by
    /// CreateZReports, which runs with the signing certificate and throws when it is missing or no
    /// report is due.
    /// </summary>
    public override void DailyZReport(bool closeDay, out string reportNumber, out Dictionary<FiscalPrinterTaxGroup, double> totals)
    {
        reportNumber = string.Empty;
        totals = new Dictionary<FiscalPrinterTaxGroup, double>();

        // daily report for the whole device
        WithCertificate(CreateZReports);
    }
    /// <summary>
    /// Creates every Z report still missing, up to the one before the newest number, one per loop
    /// pass, all under Counters.SyncRoot so SignSale cannot number a receipt while the counters
    /// move. Each report is saved, printed when a form printer is available, and queued as an
    /// internal log entry holding the signed document for the worker to send.
    /// </summary>
    private void CreateZReports(X509Certificate2 certificate)
    {
        lock (Counters.SyncRoot)
        {
            var counters = Counters.Load(registration);

            // Without a current Z number no report date can be worked out, so the call stops here.
            if (counters.CurrentZReportNumber == 0)
            {
                throw new HardwareErrorException(
                    new ErrorState("ErrorCountersNotReadFromDevice", HardwareErrorSeverity.Critical), null);
            }

            if (counters.LastCreatedZReportNumber == 0)
            {
                // the first time after installation we initiate the first Z report
                counters.LastCreatedZReportNumber = Counters.GetPrevZReportNumber(counters.CurrentZReportNumber);
            }

            // GetZReportNumber without a date gives the newest number, and prevZNumber, the one
            // before it, is the last report that may be created. When LastCreatedZReportNumber has
            // already reached it the call throws, so a second request in the same period fails.
            var lastKnownCountersZReportNumber = Counters.GetZReportNumber();
            var prevZNumber = Counters.GetPrevZReportNumber(lastKnownCountersZReportNumber);
            if (counters.LastCreatedZReportNumber >= prevZNumber)
            {
                throw new HardwareErrorException(
                    new ErrorState("ErrorCountersNotReadFromDevice", HardwareErrorSeverity.Critical), null);
            }

            // Example: with the last created report for day N and prevZNumber being the number of
            // day N+2, the loop builds day N+1, then day N+2, and stops because
            // LastCreatedZReportNumber has reached prevZNumber.
            do
            {
                //identify the next date for z-report
                var currentZReportData = Counters.GetZReportDate(counters.LastCreatedZReportNumber).AddDays(1);
                counters.LastCreatedZReportNumber = Counters.GetZReportNumber(currentZReportData);

                counters.CurrentZReportNumber = counters.LastCreatedZReportNumber;
                // Receipts of this device dated on that single day, in receipt number order, each
                // joined to its sale with non-cashless payments loaded. Receipts whose sale no
                // longer exists drop out of the sales list but are still counted as receipts.
                var receipts = ECRReceipt.Get(null, null, registration.Serial, null, null, currentZReportData, currentZReportData)
                                         .OrderBy(receipt => receipt.ReceiptId).ToList();

                var sales = receipts.Select(receipt =>
                {
                    var sale = Sale.GetById(receipt.OperationId);
                    if (sale != null)
                    {
                        sale.Receipt = receipt;
                        sale.Payments.AddRange(Warehouse.Business.Entities.Payment.GetForOperation(sale, PaymentMode.NonCashless));
                    }
                    return sale;
                }).Where(sale => sale != null).ToList();

                TanzaniaZReport zReport;
                // BuildZReport also refreshes the running totals in counters and returns the whole
                // signed document as text; that text is what gets queued and sent.
                string totalSignature = BuildZReport(certificate, counters, receipts, sales, out zReport);

                zReport.CommitChanges(registration);

                // The report is printed only when the customer order printer supports form
                // objects; otherwise it is still saved and queued, just without a printout.
                BusinessDomain.DeviceManager.TryReceiptPrinterCommand(
                    response =>
                    {
                        var printer = BusinessDomain.DeviceManager.CustomerOrderPrinter as ICashReceiptPrinterController;
                        if (printer != null && printer.SupportedCommands.Contains(DeviceCommands.PrintFormObject))
                        {
                            printer.TryPrintFormObject(zReport);
                        }
                    }, false, true, MessageButtons.All);

                // The entry text is the queue for the worker: serial, Z number, certificate serial
                // and the signed document, joined by slashes. ProcessReceipts parses the last two
                // parts back out and deletes the entry once the service confirms it.
                InternalLogEntry.AddNew("Z report #" + registration.Serial + "/" + zReport.ZNumber + "/" + certificate.SerialNumber + "/" + totalSignature);

                // Wakes the worker so the queued report is sent without waiting out its sleep.
                workEvent.Set();

                // receipts covered by the Z report are moved to their final state
                foreach (ECRReceipt current in receipts)
                {
                    // Receipts already sent (0) become COMPLETED. Receipts still APPROVED become
                    // NOT FOUND; the worker still sends those, and SendSale then moves them
                    // straight to COMPLETED because their Z report exists.
                    if (current.ECRFMemoryID == "0")
                    {
                        current.ECRFMemoryID = "COMPLETED";
                        current.CommitChanges();
                    }
                    else if (current.ECRFMemoryID == "APPROVED")
                    {
                        current.ECRFMemoryID = "NOT FOUND";
                        current.CommitChanges();
                    }
                }
                // Execution time and counter changes are saved once per created report, so a
                // failure in a later pass keeps the earlier reports counted.
                counters.LastZReportExecution = BusinessDomain.Now;
                counters.CommitChanges(registration);
            }
            while (counters.LastCreatedZReportNumber < prevZNumber);
        }
    }
    /// <summary>
    /// Produces two forms of one day's Z report: the signed EFDMS XML, returned as text for
    /// sending, and the TanzaniaZReport object passed out for storage and printing. Both draw on
    /// the same per-VAT-group sums, payment totals and refreshed running counters.
    /// </summary>
    private string BuildZReport(X509Certificate2 certificate, Counters counters, List<ECRReceipt> receipts, List<Sale> sales, out TanzaniaZReport report)
    {
        var generationDateTime = BusinessDomain.Now;
        var receiptCount = receipts.Count(receipt => receipt.ReceiptType == ECRReceiptType.FiscalReceipt);
        // Every line's discount value is summed and the total is rounded to 2 places once at the
        // end.
        var totalDiscount = Number.Round(sales.Sum(sale => sale.Details.Sum(detail => detail.DiscountValue)), 2);

        // Per-VAT-group sums of the day's lines, each line rounded to 2 places before adding. The
        // TaxBase slot receives the VAT amount and the Tax slot the amount without VAT; the report
        // fields below read them back in that sense.
        var reportGroupCaption = sales.SelectMany(sale => sale.Details)
            .GroupBy(detail => detail.VatGroup.Id, detail => detail).Select(group =>
        {
            var summary = new ReceiptSummary();
            summary.SetNumber(group.Key);
            summary.SetTaxBase(group.Sum(detail => Number.Round(detail.TotalVAT, 2)));
            summary.SetTax(group.Sum(detail => Number.Round(detail.TotalWithoutVAT, 2)));
            summary.SetTotal(group.Sum(detail => Number.Round(detail.TotalPlusVAT, 2)));
            return summary;
        }).ToList();

        // Every VAT group whose code is one of the listed codes or empty, and for which the
        // registration has a rate, gets its label and rate set; such a group with no sales that
        // day is added with zero amounts so all rates appear. Groups with other codes keep no
        // label.
        foreach (VATGroup current in VATGroup.GetAll())
        {
            var taxCode = current.Code;

            if (taxCode == "ПТ") // backward compatible code of the exempt group
                taxCode = "PT-Exempt";

            double taxRate;
            if (taxCode.IsIn("A", "B", "C", "D", "PT-Exempt", string.Empty) && registration.GetTaxCodes().TryGetValue(taxCode, out taxRate))
            {
                var groupCaption = reportGroupCaption.FirstOrDefault(summary => summary.GetNumber() == current.Id);
                if (groupCaption == null)
                {
                    var summary = new ReceiptSummary();
                    summary.SetNumber(current.Id);
                    summary.SetLabel(taxCode);
                    summary.SetAmount(taxRate);
                    reportGroupCaption.Add(summary);
                }
                else
                {
                    groupCaption.SetLabel(taxCode);
                    groupCaption.SetAmount(taxRate);
                }
            }
        }

        // Sorting by label puts unlabelled groups first; they are printed with the caption A.
        reportGroupCaption = reportGroupCaption.OrderBy(summary => summary.GetLabel()).ToList();

        // Payment totals keyed by base payment type; a type without payments is absent from the
        // dictionary and is printed as 0.00.
        var paymentTypesAmounts = sales.SelectMany(sale => sale.Payments)
                               .GroupBy(payment => payment.Type.BaseType, payment => payment.Quantity)
                               .ToDictionary(group => group.Key, group => group.Sum());

        var grandTotal = Number.Round(sales.Sum(sale => sale.TotalPlusVAT), 2);

        // When any running gross total is still null the counters are rebuilt from every approved
        // operation of this device in the database; otherwise only this day's sales are added to
        // the stored totals.
        if (counters.TotalGrossA == null || counters.TotalGrossB == null || counters.TotalGrossC == null || counters.TotalGrossD == null || counters.TotalGrossE == null)
        {
            refreshDailyDeviceCounters(counters);
        }
        else
        {
            refreshDailyDeviceCountersOnLocal(counters, sales);
        }

        // Every header line is an element named Name: company name, address when present, TIN,
        // mobile, then city and country.
        var zReportNodes = new List<object>();
        zReportNodes.Add(new XElement("Name", registration.Name));

        if (!string.IsNullOrWhiteSpace(registration.Address))
        {
            zReportNodes.Add(new XElement("Name", registration.Address));
        }

        zReportNodes.Add(new XElement("Name", "TIN: " + registration.TIN));
        zReportNodes.Add(new XElement("Name", "Mobile: " + registration.Mobile));
        zReportNodes.Add(new XElement("Name", registration.City + ", " + registration.Country));

        // Shared out variable for the payment lookups below. Present amounts are written with
        // numberFormat but without F2, so 1500.5 is written as 1500.5, while absent types are
        // written as 0.00.
        double amount;
        // The Z element is signed on its unformatted text, so any change to element order, names
        // or number formatting changes the signature. Time is the date computed for the current Z
        // number, and FiscalDateTime is the certificate's NotBefore.
        var xelement = new XElement("Z", new object[]
        {
            new XElement("Time", Counters.GetZReportDate(counters.CurrentZReportNumber).ToString("yyyy-MM-dd HH:mm:ss")),
            new XElement("ReportType", "ZReport"),
            new XElement("Header", zReportNodes.ToArray()),
            new XElement("VRN", registration.VRN),
            new XElement("TIN", registration.TIN),
            new XElement("TaxOffice", registration.TaxOffice),
            new XElement("RegID", registration.RegId),
            new XElement("EFDSeq", counters.CurrentZReportNumber),
            new XElement("EFDSerial", registration.Serial),
            new XElement("FiscalDateTime", certificate.NotBefore.ToString("yyyy-MM-dd HH:mm:ss")),
            new XElement("UIN", registration.UIN),
            new XElement("ServerTime", "N/A"),
            new XElement("Summary", new object[]
            {
                new XElement("IEC", grandTotal.ToString("F2", numberFormat)),
                new XElement("IET", counters.GrossSales.ToString("F2", numberFormat)),
                new XElement("IED", "0.00"),
                new XElement("EDD", totalDiscount.ToString("F2", numberFormat)),
                new XElement("ED", "0.00"),
                new XElement("RCT", "0"),
                new XElement("RCN", "0.00"),
                new XElement("RCC", receiptCount.ToString(numberFormat)),
                new XElement("Notch", "0")
            }),
            new XElement(
                "TaxRates", reportGroupCaption
                .SelectMany(summary =>
                {
                    // A blank label is written as A, so a group with an empty code shares the A
                    // caption.
                    string rateCaption = string.IsNullOrWhiteSpace(summary.GetLabel()) ? "A" : summary.GetLabel();
                    return new XElement[] {
                        new XElement("Rate", rateCaption + "/" + summary.GetAmount().ToString("F2", numberFormat)),
                        new XElement("Turnover", summary.GetTax().ToString("F2", numberFormat)),
                        new XElement("Tax", summary.GetTaxBase().ToString("F2", numberFormat))
                    };
               })),
            new XElement("Payments", new object[]
            {
                new XElement("Type", "Cash"),
                new XElement("Amount", paymentTypesAmounts.TryGetValue(BasePaymentType.Cash, out amount) ? amount.ToString(numberFormat) : "0.00"),
                new XElement("Type", "Cards"),
                new XElement("Amount", paymentTypesAmounts.TryGetValue(BasePaymentType.Cards, out amount) ? amount.ToString(numberFormat) : "0.00"),
                new XElement("Type", "EMoney"),
                new XElement("Amount", paymentTypesAmounts.TryGetValue(BasePaymentType.EMoney, out amount) ? amount.ToString(numberFormat) : "0.00"),
                new XElement("Type", "Invoice"),
                new XElement("Amount", paymentTypesAmounts.TryGetValue(BasePaymentType.Invoice, out amount) ? amount.ToString(numberFormat) : "0.00")
            }),
            new XElement("DiscountCodeTotals", new object[]
            {
                new XElement("DiscountCaption", "0"),
                new XElement("DiscountGrossAmount", "0")
            }),
            new XElement("VOID_INFO"),
            new XElement("NONSALE_INFO", "NONE"),
            new XElement("ReportEndDate", "N/A")
        });

        // The signature covers only the Z element; the EFDMS wrapper carries it beside that
        // element as EFDMS_SIGNATURE.
        string signature = Sign(certificate, xelement.ToString(SaveOptions.DisableFormatting));

        XDocument xdocument = new XDocument(new object[]
        {
            new XElement("EFDMS", new object[]
            {
                xelement,
                new XElement("EFDMS_SIGNATURE", signature)
            })
        });

        // The printable report repeats the XML figures as strings; its generation time is the
        // current time, not the date of the report.
        report = new TanzaniaZReport(registration)
        {
            FiscalDateTimeValue = generationDateTime
        };
        report.ZNumber = counters.CurrentZReportNumber.ToString(numberFormat);
        // Empty when no previous execution time is stored, as on the first report.
        report.PreviousZReportExecution = counters.LastZReportExecution?.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;
        // First and last receipt times come from the counters stored with each receipt; a receipt
        // without them counts as the current local time, and an empty list leaves both fields
        // empty.
        report.FirstReceiptDateTime = receipts.Count <= 0 ? string.Empty : receipts.Min(receipt => Counters.TryGetReceiptCounters(receipt, out _, out _, out DateTime value) ? value : DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss");
        report.LastReceiptDateTime = receipts.Count <= 0 ? string.Empty : receipts.Max(receipt => Counters.TryGetReceiptCounters(receipt, out _, out _, out DateTime value) ? value : DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss");
        report.RegistrationDate = certificate.NotBefore.ToString("yyyy-MM-dd HH:mm:ss");
        report.DailyTotalAmount = grandTotal.ToString("F2", numberFormat);
        report.Gross = counters.GrossSales.ToString("F2", numberFormat);
        report.Corrections = "0.00";
        report.Discounts = totalDiscount.ToString("F2", numberFormat);
        report.Surcharges = "0.00";
        report.TicketsVoid = "0";
        report.TicketsVoidTotal = "0.00";
        report.TicketsFiscal = receiptCount.ToString(numberFormat);
        report.TicketsNonFiscal = "0";
        report.CertSerial = manufacturerSerial;
        report.PaymentDetails = new List<TanzaniaReportPaymentDetail>()
        {
            new TanzaniaReportPaymentDetail {
                PaymentType = "Cash",
                Amount = paymentTypesAmounts.TryGetValue(BasePaymentType.Cash, out amount) ? amount.ToString(numberFormat) : "0.00"
            },
            new TanzaniaReportPaymentDetail {
                PaymentType = "Cards",
                Amount = paymentTypesAmounts.TryGetValue(BasePaymentType.Cards, out amount) ? amount.ToString(numberFormat) : "0.00"
            },
            new TanzaniaReportPaymentDetail {
                PaymentType = "EMoney",
                Amount = paymentTypesAmounts.TryGetValue(BasePaymentType.EMoney, out amount) ? amount.ToString(numberFormat) : "0.00"},
            new TanzaniaReportPaymentDetail {
                PaymentType = "Invoice",
                Amount = paymentTypesAmounts.TryGetValue(BasePaymentType.Invoice, out amount) ? amount.ToString(numberFormat) : "0.00"}
        };

        // Rows are numbered from 1 in label order, so the first group, captioned A with rate 18,
        // gives the text 1.#-A/18.00. Groups captioned D or PT-Exempt are collected as exempt.
        var indexN = 1;
        var exemptVatCodesIds = new HashSet<long>();
        foreach (ReceiptSummary current2 in reportGroupCaption)
        {
            string caption = string.IsNullOrWhiteSpace(current2.GetLabel()) ? "A" : current2.GetLabel();
            report.TaxDetails.Add(new TanzaniaZReportTaxDetail
            {
                TaxRate = (string.Format("{0}.#-{1}/{2}", indexN++, caption, current2.GetAmount().ToString("F2", numberFormat))),
                Turnover = (current2.GetTotal().ToString("F2", numberFormat)),
                NetAmount = (current2.GetTax().ToString("F2", numberFormat)),
                TaxAmount = (current2.GetTaxBase().ToString("F2", numberFormat))
            });
            if (caption.IsIn("D", "PT-Exempt"))
            {
                exemptVatCodesIds.Add(current2.GetNumber());
            }
        }

        // Taxable totals cover every group not marked exempt; the exempt turnover covers only the
        // D and PT-Exempt groups.
        report.TaxTotalTurnover = (reportGroupCaption.Where(summary => !exemptVatCodesIds.Contains(summary.GetNumber())).Sum(summary => summary.GetTotal()).ToString("F2", numberFormat));
        report.TaxTotalNet = (reportGroupCaption.Where(summary => !exemptVatCodesIds.Contains(summary.GetNumber())).Sum(summary => summary.GetTax()).ToString("F2", numberFormat));
        report.TaxTotalVat = (reportGroupCaption.Where(summary => !exemptVatCodesIds.Contains(summary.GetNumber())).Sum(summary => summary.GetTaxBase()).ToString("F2", numberFormat));
        report.TaxTotalExemptTurnover = (reportGroupCaption.Where(summary => exemptVatCodesIds.Contains(summary.GetNumber())).Sum(summary => summary.GetTotal()).ToString("F2", numberFormat));

        // The gross totals hold values here because both refresh paths assign them.
        report.TotalGrossA = counters.TotalGrossA.Value.ToString("F2", numberFormat);
        report.TotalNetA = counters.TotalNetA.ToString("F2", numberFormat);
        report.TotalTaxA = counters.TotalTaxA.ToString("F2", numberFormat);

        report.TotalGrossB = counters.TotalGrossB.Value.ToString("F2", numberFormat);
        report.TotalNetB = counters.TotalNetB.ToString("F2", numberFormat);
        report.TotalTaxB = counters.TotalTaxB.ToString("F2", numberFormat);

        report.TotalGrossC = counters.TotalGrossC.Value.ToString("F2", numberFormat);
        report.TotalNetC = counters.TotalNetC.ToString("F2", numberFormat);
        report.TotalTaxC = counters.TotalTaxC.ToString("F2", numberFormat);

        report.TotalGrossD = counters.TotalGrossD.Value.ToString("F2", numberFormat);
        report.TotalGrossE = counters.TotalGrossE.Value.ToString("F2", numberFormat);

        return xdocument.ToString(SaveOptions.DisableFormatting);
    }
    /// <summary>
    /// Builds a period report from the receipts dated between from and to and prints it when a form
    /// printer supports it; nothing is signed, sent or stored, and no counters change.
    /// </summary>
    public override void ShortFMReportByDates(DateTime from, DateTime to)
    {
        // get all the receipts inside defined date period
        var receiptsForGivenDates = ECRReceipt.Get(null, null, registration.Serial, null, null, from, to).OrderBy(receipt => receipt.ReceiptId).ToList();
        var salesForGivenDates = receiptsForGivenDates.Select(receipt =>
        {
            var sale = Sale.GetById(receipt.OperationId);
            if (sale != null)
            {
                sale.Receipt = receipt;
                sale.Payments.AddRange(Warehouse.Business.Entities.Payment.GetForOperation(sale, PaymentMode.NonCashless));
            }
            return sale;
        }).Where(sale => sale != null).ToList();

        TanzaniaZReport2 fmReport = BuildShortReport(receiptsForGivenDates, salesForGivenDates, from, to);

        BusinessDomain.DeviceManager.TryReceiptPrinterCommand(
           delegate (HardwareErrorResponse hr)
           {
               var printer = BusinessDomain.DeviceManager.CustomerOrderPrinter as ICashReceiptPrinterController;
               if (printer != null && printer.SupportedCommands.Contains(DeviceCommands.PrintFormObject))
               {
                   printer.TryPrintFormObject(fmReport);
               }
           }, false, true, MessageButtons.All);
    }

    /// <summary>
    /// Reprints the stored Z report for the day, looked up by its yyyy-MM-dd text; a day without a
    /// stored report throws with PreviousZReportDoesNotExist. Without a form-capable printer the
    /// delegate prints nothing.
    /// </summary>
    public override void ReprintZReport(DateTime date)
    {
        string dateText = date.ToString("yyyy-MM-dd");
        var zReport = TanzaniaZReport.Load(registration, dateText);

        if (zReport == null)
        {
            throw new HardwareErrorException(
                    new ErrorState("ErrorCountersNotReadFromDevice", HardwareErrorSeverity.Critical) { Errors = { "PreviousZReportDoesNotExist" } }, null);
        }
        BusinessDomain.DeviceManager.TryReceiptPrinterCommand(
                   delegate (HardwareErrorResponse hr)
                   {
                       var printer = BusinessDomain.DeviceManager.CustomerOrderPrinter as ICashReceiptPrinterController;
                       if (printer != null && printer.SupportedCommands.Contains(DeviceCommands.PrintFormObject))
                       {
                           printer.TryPrintFormObject(zReport);
                       }
                   }, false, true, MessageButtons.All);
    }

    /// <summary>
    /// Same grouping, labelling, payment and tax totals as BuildZReport, but without running
    /// counters, XML or a signature; from and to are printed as given.
    /// </summary>
    private TanzaniaZReport2 BuildShortReport(List<ECRReceipt> receipts, List<Sale> sales, DateTime from, DateTime to)
    {
        var genTime = BusinessDomain.Now;
        var receiptCount = receipts.Count(receipt => receipt.ReceiptType == ECRReceiptType.FiscalReceipt);
        double totalDiscount = Number.Round(sales.Sum(sale => sale.Details.Sum(detail => detail.DiscountValue)), 2);

        var reportGroupCaption = sales.SelectMany(sale => sale.Details)
                    .GroupBy(detail => detail.VatGroup.Id, detail => detail).Select(group =>
                    {
                        var summary = new ReceiptSummary();
                        summary.SetNumber(group.Key);
                        summary.SetTaxBase(group.Sum(detail => Number.Round(detail.TotalVAT, 2)));
                        summary.SetTax(group.Sum(detail => Number.Round(detail.TotalWithoutVAT, 2)));
                        summary.SetTotal(group.Sum(detail => Number.Round(detail.TotalPlusVAT, 2)));
                        return summary;
                    }).ToList();

        foreach (VATGroup current in VATGroup.GetAll())
        {
            var taxCode = current.Code;

            if (taxCode == "ПТ") // backward compatible code of the exempt group
                taxCode = "PT-Exempt";

            double rate;
            if (taxCode.IsIn("A", "B", "C", "D", "PT-Exempt", string.Empty) && registration.GetTaxCodes().TryGetValue(taxCode, out rate))
            {
                var groupCaption = reportGroupCaption.FirstOrDefault(summary => summary.GetNumber() == current.Id);
                if (groupCaption == null)
                {
                    var summary = new ReceiptSummary();
                    summary.SetNumber(current.Id);
                    summary.SetLabel(taxCode);
                    summary.SetAmount(rate);
                    reportGroupCaption.Add(summary);
                }
                else
                {
                    groupCaption.SetLabel(taxCode);
                    groupCaption.SetAmount(rate);
                }
            }
        }

        reportGroupCaption = reportGroupCaption.OrderBy(summary => summary.GetLabel()).ToList();

        var paymentTypesAmounts = sales.SelectMany(sale => sale.Payments)
                               .GroupBy(payment => payment.Type.BaseType, payment => payment.Quantity)
                               .ToDictionary(group => group.Key, group => group.Sum());

        var grandTotal = Number.Round(sales.Sum(sale => sale.TotalPlusVAT), 2);
        // As in the Z report, a receipt without stored counters counts as the current time.
        var firstReceiptTime = receipts.Count <= 0 ? string.Empty : receipts.Min(receipt => Counters.TryGetReceiptCounters(receipt, out _, out _, out DateTime value) ? value : DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss");
        var lastReceiptTime = receipts.Count <= 0 ? string.Empty : receipts.Max(receipt => Counters.TryGetReceiptCounters(receipt, out _, out _, out DateTime value) ? value : DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss");

        double amount;
        TanzaniaZReport2 report = new TanzaniaZReport2(registration)
        {
            FiscalDateTimeValue = genTime,
            FirstReceiptDateTime = firstReceiptTime,
            LastReceiptDateTime = lastReceiptTime,
            FromDate = from.ToString("yyyy-MM-dd HH:mm:ss"),
            ToDate = to.ToString("yyyy-MM-dd HH:mm:ss"),
            DailyTotalAmount = grandTotal.ToString("F2", numberFormat),
            Discounts = totalDiscount.ToString("F2", numberFormat),
            TicketsFiscal = receiptCount.ToString(numberFormat),
            CertSerial = manufacturerSerial,
            PaymentDetails = new List<TanzaniaReportPaymentDetail>()
            {
                new TanzaniaReportPaymentDetail {
                    PaymentType = "Cash",
                    Amount = paymentTypesAmounts.TryGetValue(BasePaymentType.Cash, out amount) ? amount.ToString(numberFormat) : "0.00"
                },
                new TanzaniaReportPaymentDetail {
                    PaymentType = "Cards",
                    Amount = paymentTypesAmounts.TryGetValue(BasePaymentType.Cards, out amount) ? amount.ToString(numberFormat) : "0.00"
                },
                new TanzaniaReportPaymentDetail {
                    PaymentType = "EMoney",
                    Amount = paymentTypesAmounts.TryGetValue(BasePaymentType.EMoney, out amount) ? amount.ToString(numberFormat) : "0.00"
                },
                new TanzaniaReportPaymentDetail {
                    PaymentType = "Invoice",
                    Amount = paymentTypesAmounts.TryGetValue(BasePaymentType.Invoice, out amount) ? amount.ToString(numberFormat) : "0.00"
                }
            }
        };

        int index = 1;

        var exemptVatCodesIds = new HashSet<long>();
        foreach (ReceiptSummary current2 in reportGroupCaption)
        {
            string caption = string.IsNullOrWhiteSpace(current2.GetLabel()) ? "A" : current2.GetLabel();
            report.TaxDetails.Add(new TanzaniaZReportTaxDetail {
                TaxRate = string.Format("{0}.#-{1}/{2}", index++, caption, current2.GetAmount().ToString("F2", numberFormat)),
                Turnover = current2.GetTotal().ToString("F2", numberFormat),
                NetAmount = current2.GetTax().ToString("F2", numberFormat),
                TaxAmount = current2.GetTaxBase().ToString("F2", numberFormat)
            });
            if (caption.IsIn("D", "PT-Exempt"))
            {
                exemptVatCodesIds.Add(current2.GetNumber());
            }
        }

        report.TaxTotalTurnover = reportGroupCaption.Where(summary => !exemptVatCodesIds.Contains(summary.GetNumber())).Sum(summary => summary.GetTotal()).ToString("F2", numberFormat);
        report.TaxTotalNet = reportGroupCaption.Where(summary => !exemptVatCodesIds.Contains(summary.GetNumber())).Sum(summary => summary.GetTax()).ToString("F2", numberFormat);
        report.TaxTotalVat = reportGroupCaption.Where(summary => !exemptVatCodesIds.Contains(summary.GetNumber())).Sum(summary => summary.GetTaxBase()).ToString("F2", numberFormat);
        report.TaxTotalExemptTurnover = reportGroupCaption.Where(summary => exemptVatCodesIds.Contains(summary.GetNumber())).Sum(summary => summary.GetTotal()).ToString("F2", numberFormat);

        return report;
    }
    /// <summary>
    /// Worker loop, running until Disconnect sets stopRequested. Each pass sends pending receipts,
    /// reactivates or reloads the registration, sends queued Z reports when the device status is
    /// ACK, then sleeps 5 or 30 seconds or until workEvent is set. An exception ends the pass, is
    /// logged, and the thread waits five minutes before the next one.
    /// </summary>
    private void ProcessReceipts()
    {
        while (!stopRequested)
        {
            try
            {
                // Nothing can be sent without a registration, so the loop only waits and checks
                // again.
                if (registration == null)
                {
                    workEvent.WaitOne(1000 * 30);
                    continue;
                }

                if (this.EnsureLoggedIn())
                {
                    // Pending receipts are those still APPROVED or NOT FOUND, sent in receipt
                    // number order; Union drops an entry that appears in both lists.
                    var receipts = ECRReceipt.Get(null, null, registration.Serial, "APPROVED", null, null, null)
                        .Union(ECRReceipt.Get(null, null, registration.Serial, "NOT FOUND", null, null, null))
                        .OrderBy(receipt => receipt.ReceiptId).ToList();
                    foreach (ECRReceipt current in receipts)
                    {
                        // Receipts of other operation types are marked WRONG_RECEIPT and those
                        // whose sale is gone SALE_NOT_FOUND, so neither is picked up again. A
                        // receipt with no positive OperationId is left pending.
                        if (!current.OperationType.IsIn(OperationType.Sale, OperationType.ReceptionOrMovement))
                        {
                            current.ECRFMemoryID = "WRONG_RECEIPT";
                            current.CommitChanges();
                        }
                        else if (current.OperationId > 0)
                        {
                            Sale sale = Sale.GetById(current.OperationId);
                            if (sale == null)
                            {
                                current.ECRFMemoryID = "SALE_NOT_FOUND";
                                current.CommitChanges();
                            }
                            else
                            {
                                sale.Receipt = current;
                                // An exception from SendSale that reaches this loop ends the pass,
                                // so later receipts wait for the next pass after the five-minute
                                // pause.
                                WithCertificate(delegate (X509Certificate2 certificate)
                                {
                                    this.SendSale(certificate, sale);
                                });

                                fastRetries = 3;
                            }
                        }
                    }
                }
                if (this.deviceStatus == "AUTH")
                {
                    // the device is not registered any more, it must be activated again
                    this.WithCertificate(this.Activate); // activate the device with the provider
                    // Dropping the token makes EnsureLoggedIn log in again at once with the
                    // credentials of the new registration.
                    this.authToken = null;
                    this.EnsureLoggedIn();
                }
                else
                {
                    // Reloaded from storage on every pass that did not reactivate.
                    registration = RegistrationResponse.Load(deviceSerial);
                }

                ReceiptForm.RegistrationInfo = this.registration;
                ReceiptForm.HeaderLinesInfo = this.registration != null ? HeaderLines.Load(this.registration) : new HeaderLines();

                // Queued Z reports are sent only while the last login reported ACK, in order of
                // their message text.
                if (deviceStatus == "ACK" && registration != null)
                {
                    foreach (InternalLogEntry current in InternalLogEntry.GetAll(
                                 "Z report #" + this.registration.Serial + "/").OrderBy(entry => entry.Message))
                    {
                        // Entries look like Z report #serial/number/certSerial/document. After #
                        // the pattern skips two slash-free parts, takes the certificate serial as
                        // SerNbr and everything after the next slash, newlines included because of
                        // (?s), as ReportNbr, so slashes inside the document do not cut it short.
                        var match = Regex.Match(current.Message, @"(?s)#[^/]*/[^/]*/(?<SerNbr>[^/]*)/(?<ReportNbr>.*)");
                        if (match.Success)
                        {
                            try
                            {
                                if (SendZReport(match.Groups["SerNbr"].Value, match.Groups["ReportNbr"].Value))
                                {
                                    InternalLogEntry.Delete(new[] { current.Id });
                                    // A confirmed report resets the failure count and puts the
                                    // retry interval back to one minute.
                                    this.confirmationErrors = 0;
                                    this.confirmationRetryInterval = 60000;
                                }
                            }
                            catch (Exception e)
                            {
                                // increment warning counter.
                                confirmationErrors++;

                                // log it as exception
                                if (confirmationErrors == 1 || confirmationErrors % 10 == 0)
                                {
                                    // The first failure and every tenth one are logged as errors,
                                    // the others as warnings, which keeps a long outage from
                                    // filling the log with errors.
                                    ErrorHandling.LogException(e, "Z report confirmation error counter = " + confirmationErrors.ToString() + ".", ErrorSeverity.Error);
                                }
                                else
                                {
                                    ErrorHandling.LogException(e, "Z report confirmation error counter = " + confirmationErrors.ToString() + ".", ErrorSeverity.Warning);
                                }

                                // the thread waits for the retry interval and then iterates.
                                if (this.workEvent.WaitOne(this.confirmationRetryInterval))
                                {
                                    // if the event is set, there is certainly more work to be done, not only the existing records in the database.
                                    this.workEvent.Set();
                                }

                                // Doubling from one minute gives 60000, 120000, 240000, 480000,
                                // 960000, 1920000, then 3840000 capped to 3600000. break leaves
                                // the remaining entries for the next pass.
                                this.confirmationRetryInterval = Math.Min(this.confirmationRetryInterval * 2, 3600000);
                                break;
                            }
                        }
                    }
                }
                // Short waits while fastRetries lasts, 30-second waits afterwards; a Set on
                // workEvent ends either wait early.
                if (fastRetries > 0)
                {
                    fastRetries--;
                    workEvent.WaitOne(1000 * 5);
                }
                else
                {
                    workEvent.WaitOne(1000 * 30);
                }
            }
            catch (Exception e)
            {
                // Any other failure in the pass is logged and followed by a five-minute wait
                // before the loop tries again.
                ErrorHandling.LogException(e, null, ErrorSeverity.Error);
                workEvent.WaitOne(1000 * 60 * 5);
            }
        }
    }

    /// <summary>Initializes EFDMS device SN.</summary>
    private void Activate(X509Certificate2 cert)
    {
        // Posts a signed REGDATA document with the provider serial as TIN and the manufacturer
        // serial as REGID. The certificate serial travels as Base64 of its ASCII bytes in the
        // CertSerial header. Network failures, an empty body and any AckCode other than 0 or ACK
        // all throw, leaving the previous registration in place.
        var theWebReq = (HttpWebRequest)WebRequest.Create(new Uri(GetActivateUrl()));
        theWebReq.Method = "POST";
        theWebReq.ContentType = "application/json";
        theWebReq.Headers["CertSerial"] = Convert.ToBase64String(Encoding.ASCII.GetBytes(cert.SerialNumber));
        theWebReq.Headers["AppAuthorization"] = "Bearer <APP_AUTHORIZATION_TOKEN>";

        RegistrationResponse response = null;

        try
        {
            var jsonRequest = BuildRegistrationData(cert);

            Byte[] blockBytes = Encoding.UTF8.GetBytes(jsonRequest);
            using (Stream postData = theWebReq.GetRequestStream())
            {
                postData.Write(blockBytes, 0, blockBytes.Length);
                postData.Close();
            }

            using (var webResponse = theWebReq.GetResponse())
            {
                var responseStream = webResponse.GetResponseStream();
                if (responseStream != null)
                {
                    using (StreamReader sr = new StreamReader(responseStream))
                    {
                        string body = sr.ReadToEnd();
                        response = RegistrationResponse.Parse(body);
                    }
                }
            }
        }
        catch (WebException we)
        {
            throw new HardwareErrorException(
                new ErrorState("ErrorDeviceJam", HardwareErrorSeverity.Critical), we);
        }

        if (response == null)
            throw new HardwareErrorException(
                new ErrorState("ErrorDeviceJam", HardwareErrorSeverity.Critical),
                new Exception("Null response."));

        if (response.AckCode != "0" && response.AckCode != "ACK")
        {
            throw new HardwareErrorException(
               new ErrorState("ErrorDeviceJam", HardwareErrorSeverity.Critical),
               new Exception("Obrarix service responded with error '" + response.AckCode + "'. Message: " + response.AckMessage));
        }

        // Only an accepted response replaces the registration, and it is saved under the device
        // serial before the VAT groups are touched.
        registration = response;
        registration.CommitChanges(deviceSerial);

        // Each tax code of the registration becomes a local VAT group with the same code: missing
        // groups are created and groups with a different rate updated, every rate being 0 when not
        // VAT registered. One information message is raised if anything changed.
        bool vatGroupsCreated = false;
        bool isVatRegistered = registration.IsVatRegistered;
        foreach (KeyValuePair<string, double> keyValuePair in registration.GetTaxCodes())
        {
            double vatRate = isVatRegistered ? keyValuePair.Value : 0.0;

            var vatGroup = VATGroup.Cache.GetByCode(keyValuePair.Key);
            if (vatGroup == null)
            {
                new VATGroup { Code = keyValuePair.Key, VatValue = vatRate, Name = keyValuePair.Key }.CommitChanges();
                vatGroupsCreated = true;
            }
            else if (!Number.IsEqualTo(vatGroup.VatValue, vatRate))
            {
                vatGroup.VatValue = vatRate;
                vatGroup.CommitChanges();
                vatGroupsCreated = true;
            }
        }
        if (vatGroupsCreated)
        {
            BusinessDomain.OnErrorMessage(new MessageEventArgs(Translator.GetString("TaxGroupsCreated"), ErrorSeverity.Information));
        }
    }

    /// <summary>
    /// The signature covers the unformatted REGDATA element and sits beside it inside EFDMS, the
    /// same layout as receipts and Z reports.
    /// </summary>
    private string BuildRegistrationData(X509Certificate2 cert)
    {
        var node = new XElement("REGDATA",
            new XElement("TIN", this.providerSerial),
            new XElement("REGID", manufacturerSerial));

        string signature = Sign(cert, node.ToString(SaveOptions.DisableFormatting));

        XDocument xdocument = new XDocument(new object[]
        {
            new XElement("EFDMS",
            node,
            new XElement("EFDMS_SIGNATURE", signature))
        });

        return xdocument.ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// Returns false without a registration and true while the current token has not expired.
    /// Otherwise it posts a password grant with the registration's URL-encoded credentials and
    /// reads the status headers from the response, whether the login succeeds or fails.
    /// </summary>
    private bool EnsureLoggedIn()
    {
        if (registration == null)
            return false;

        if (authToken != null && !authToken.IsExpired)
        {
            return true;
        }

        var theWebReq = (HttpWebRequest)WebRequest.Create(new Uri(GetLoginUrl()));
        theWebReq.Method = "POST";
        theWebReq.ContentType = "application/x-www-form-urlencoded";

        try
        {
            // attempt login
            using (Stream stream = theWebReq.GetRequestStream())
            {
                string parameters = "grant_type=password&username=" + WebUtility.UrlEncode(registration.UserName) + "&password=" + WebUtility.UrlEncode(registration.Password) + "&";
                byte[] bytes = Encoding.UTF8.GetBytes(parameters);
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();
            }

            using (var webResponse = theWebReq.GetResponse())
            {
                this.ReadStatusHeaders(webResponse);
                Stream responseStream = webResponse.GetResponseStream();
                if (responseStream != null)
                {
                    using (StreamReader sr = new StreamReader(responseStream))
                    {
                        this.authToken = JsonConvert.DeserializeObject<WarehouseTokenResponse>(sr.ReadToEnd());
                    }
                }
            }
        }
        catch (WebException we)
        {
            // A failed login that still carried both status headers does not throw: the status
            // stays set for the worker, such as AUTH, and the method returns whether a valid token
            // exists. A failure without them throws.
            if (!this.ReadStatusHeaders(we.Response))
                throw new HardwareErrorException(new ErrorState("ErrorDeviceJam", HardwareErrorSeverity.Critical), we);
        }

        return authToken != null && !authToken.IsExpired;
    }
    /// <summary>
    /// Both fields are overwritten on every call, so a response without the headers, or no
    /// response, clears them; the result is true only when both headers are present.
    /// </summary>
    private bool ReadStatusHeaders(WebResponse response)
    {
        // unfortunatelly, the aplication returns the device statuses through HTTP headers, that's why this planned solution came
        this.deviceStatus = response != null ? response.Headers["Status"] : null;
        this.deviceErrorCode = response != null ? response.Headers["Error-Code"] : null;

        return this.deviceStatus != null && this.deviceErrorCode != null;
    }
    /// <summary>
    /// Sends one receipt. Nothing is sent when login fails or the receipt has no stored counters,
    /// and the receipt then stays pending for a later pass.
    /// </summary>
    private void SendSale(X509Certificate2 certificate, Sale sale)
    {
        if (!EnsureLoggedIn())
        {
            // cannot log in. must stop!
            return;
        }

        var theWebReq = (HttpWebRequest)WebRequest.Create(new Uri(GetFiscalizeUrl()));
        theWebReq.Method = "POST";
        theWebReq.ContentType = "application/json";
        theWebReq.Headers["AppAuthorization"] = "Bearer <APP_AUTHORIZATION_TOKEN>";
        theWebReq.Headers["CertSerial"] = Convert.ToBase64String(Encoding.ASCII.GetBytes(certificate.SerialNumber));
        // Built from the token type and access token of the login response, joined by a space.
        theWebReq.Headers["Authorization"] = this.authToken.TokenType + " " + this.authToken.AccessToken;

        var json = BuildSaleData(certificate, sale);

        if (json == null)
            return;

        WebResponse webResponse;
        Byte[] blockBytes = Encoding.UTF8.GetBytes(json);
        using (Stream postData = theWebReq.GetRequestStream())
        {
            postData.Write(blockBytes, 0, blockBytes.Length);
            postData.Close();
        }

        XmlConfig response = null;

        try
        {
            using (webResponse = theWebReq.GetResponse())
            {
                var responseStream = webResponse.GetResponseStream();
                if (responseStream != null)
                {
                    using (StreamReader sr = new StreamReader(responseStream))
                    {
                        response = XmlConfig.Parse(sr.ReadToEnd());
                    }
                }
            }
        }
        catch (WebException we) when ((we.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden)
        {
            // this is a temporary error. must re-login.
            this.authToken = null;
            // After the token is dropped the exception is rethrown, so the worker's outer catch
            // logs it and pauses, and the next login fetches a fresh token.
            ErrorHandling.LogError("Time Limit for Operation with EFDMS Virtual!!! Expired. Will try to re-login!", ErrorSeverity.Warning);
            throw;
        }

        if (response == null)
            throw new HardwareErrorException(
                new ErrorState("ErrorDeviceJam", HardwareErrorSeverity.Critical),
                new Exception("Response is null!"));

        // A fourth value of 0 means accepted; anything else throws with the service code and
        // message. The request body is added to the message only when the message contains Invalid
        // or invalid.
        if (response.GetFourthValue() != "0")
        {
            string requestDump = string.Empty;
            if (response.GetFifthValue().Contains("Invalid") || response.GetFifthValue().Contains("invalid"))
            {
                requestDump = " Request: " + json;
            }
            throw new HardwareErrorException(
                new ErrorState("ErrorDeviceJam", HardwareErrorSeverity.Critical),
                new Exception("Response with error '" + response.GetFourthValue() + "'. Message: " + response.GetFifthValue() + requestDump));
        }

        // the receipt is marked as sent
        var current = sale.Receipt;
        // A NOT FOUND receipt already belongs to a created Z report, so it goes straight to
        // COMPLETED; others become 0, the sent state that CreateZReports later turns into
        // COMPLETED.
        current.ECRFMemoryID = current.ECRFMemoryID == "NOT FOUND" ? "COMPLETED" : "0";
        current.CommitChanges();
    }

    /// <summary>
    /// Returns null when the receipt has no stored counters, which SendSale treats as not ready.
    /// Otherwise it builds the EFDMS_RECEIPT_INFO element from the sale, customer, lines, payments
    /// and per-code tax split, signs it and wraps it with its signature.
    /// </summary>
    private string BuildSaleData(X509Certificate2 certificate, Sale sale)
    {
        // thread-safe getting of the receipt counters
        if (!Counters.TryGetReceiptCounters(sale.Receipt, out string globalCounter, out string dailyCounter, out DateTime fiscalDateTime))
        {
            return null;
        }
        var customer = Partner.Cache.GetById(sale.PartnerId);
        var partnerDocumentProperty = customer?.Properties.OfType<PartnerDocumentProperty>().FirstOrDefault();
        string customerIdType;
        string customerId;
        // Same precedence as when signing the sale: first document property, then Bulstat, then
        // type 6 with an empty id.
        if (partnerDocumentProperty != null && partnerDocumentProperty.Type == PartnerDocumentProperty.DocumentType.ID && !string.IsNullOrWhiteSpace(partnerDocumentProperty.Number))
        {
            customerIdType = "2";
            customerId = partnerDocumentProperty.Number;
        }
        else if (partnerDocumentProperty != null && partnerDocumentProperty.Type == PartnerDocumentProperty.DocumentType.Passport && !string.IsNullOrWhiteSpace(partnerDocumentProperty.Number))
        {
            customerIdType = "3";
            customerId = partnerDocumentProperty.Number;
        }
        else if (partnerDocumentProperty != null && partnerDocumentProperty.Type == PartnerDocumentProperty.DocumentType.AlienID && !string.IsNullOrWhiteSpace(partnerDocumentProperty.Number))
        {
            customerIdType = "4";
            customerId = partnerDocumentProperty.Number;
        }
        else if (partnerDocumentProperty != null && partnerDocumentProperty.Type == PartnerDocumentProperty.DocumentType.BulstatForeign && !string.IsNullOrWhiteSpace(partnerDocumentProperty.Number))
        {
            customerIdType = "5";
            customerId = partnerDocumentProperty.Number;
        }
        else if (!string.IsNullOrWhiteSpace(customer?.Bulstat))
        {
            customerIdType = "1";
            customerId = customer.Bulstat;
        }
        else
        {
            customerIdType = "6";
            customerId = string.Empty;
        }

        // Payments are loaded from storage only when the sale carries none.
        if (sale.Payments.Count == 0)
        {
            sale.Payments.AddRange(Warehouse.Business.Entities.Payment.GetForOperation(sale, PaymentMode.NonCashless));
        }

        double vatOutTotal = 0.0;
        double priceOutTotal = 0.0;

        var totalDiscVatByVatCode = new Dictionary<string, double>(); // VAT total discount per VAT group
        var totalDiscByVatCode = new Dictionary<string, double>(); // price without VAT total discount per VAT group

        // Each line falls into one of A, B, C, D or PT-Exempt, with a null group or any other code
        // counted as A. Undiscounted VAT and net amounts, per-unit value times quantity, are
        // summed per code and overall.
        foreach (SaleDetail saleDetail in sale.Details)
        {
            string vatCode;
            switch (saleDetail.VatGroup?.Code)
            {
                case "B":
                case "C":
                case "D":
                case "PT-Exempt":
                    vatCode = saleDetail.VatGroup?.Code;
                    break;

                case "ПТ": // backward compatible support for ПТ.
                    vatCode = "PT-Exempt";
                    break;

                default:
                    vatCode = "A";
                    break;
            }

            {
                // calc VAT
                var amount = saleDetail.VATOut * saleDetail.Quantity;
                if (totalDiscVatByVatCode.ContainsKey(vatCode))
                {
                    totalDiscVatByVatCode[vatCode] += amount;
                }
                else
                {
                    totalDiscVatByVatCode[vatCode] = amount;
                }

                vatOutTotal += amount;
            }

            {
                // calc price out
                var amount = saleDetail.PriceOutWithoutVAT * saleDetail.Quantity;
                if (totalDiscByVatCode.ContainsKey(vatCode))
                {
                    totalDiscByVatCode[vatCode] += amount;
                }
                else
                {
                    totalDiscByVatCode[vatCode] = amount;
                }

                priceOutTotal += amount;
            }
        }

        var taxCodeAmounts = new SortedDictionary<string, double>();
        var totalDiscountByVatCode = new Dictionary<string, double>();

        // If the lines' sum is zero, the rate is forced to 0. This avoids a division by zero, and every
        // group then keeps its undiscounted amount.
        var discountRate = Number.IsZero(vatOutTotal) ? 0 : (sale.VAT - vatOutTotal) / vatOutTotal;
        // The same scaling for amounts without VAT against sale.Total: lines worth 100 against a
        // total of 90 give -0.1, and a group with 40 becomes 36.
        var priceWithoutVATDiscountRate = Number.IsZero(priceOutTotal) ? 0 : (sale.Total - priceOutTotal) / priceOutTotal;

        // distribute the discount over the VAT groups.
        foreach (var catAmount in totalDiscVatByVatCode)
        {
            // discountRate is (sale.VAT - sum of undiscounted VAT) / sum of undiscounted VAT, so it is
            // zero or negative when there is a discount. Scaling by (1 + rate) spreads the discount
            // proportionally over each group, and the groups add up to sale.VAT. Example: undiscounted
            // VAT is 20, sale.VAT is 18, so the rate is -0.1 and a group with 12 gets 12 × 0.9 = 10.8.
            var discountedTaxAmount = (1 + discountRate) * catAmount.Value;
            // Rounded per group with the sale's price type, so the group figures can differ from
            // the sale totals by rounding.
            taxCodeAmounts.Add(catAmount.Key,
                Currency.Round(discountedTaxAmount, sale.TotalsPriceType));

            var discountedPriceWithoutVat = (1 + priceWithoutVATDiscountRate) * totalDiscByVatCode[catAmount.Key];
            totalDiscountByVatCode.Add(catAmount.Key, Currency.Round(discountedPriceWithoutVat, sale.TotalsPriceType));
        }

        // Only the digits of the partner phone are sent; a null phone becomes an empty element.
        string customerPhone = customer?.Telephone;
        customerPhone = customerPhone == null ? null : Str.Filter(customerPhone, char.IsDigit);

        // Element order here is the order signed and sent. Time and report date come from the
        // fiscal time stored with the receipt counters, not from the sale, and the receipt id is
        // written both as OperationID and TaxClinicCode.
        var receiptNodes = new List<object>()
        {
            new XElement("Time", fiscalDateTime.ToString("yyyy-MM-dd HH:mm:ss")),
            new XElement("ReportType", fiscalDateTime.ToString("yyyy-MM-dd")),
            new XElement("TIN", registration.TIN),
            new XElement("RegID", registration.RegId),
            new XElement("EFDSerial", registration.Serial),
            new XElement("CustomerIdType", customerIdType),
            new XElement("CustomerId", customerId),
            new XElement("BussinessName", Sanitize(customer?.Name ?? string.Empty)),
            new XElement("CustomerPhone", customerPhone ?? string.Empty),
            new XElement("OperationID", sale.Receipt.ReceiptId),
            new XElement("EFDSEQ", globalCounter),
            new XElement("TaxClinicCode", sale.Receipt.ReceiptId),
            new XElement("IOTEFDS", dailyCounter),
            new XElement("TaxClinicName", sale.Receipt.ECRReceiptID),
            new XElement("ArticleList", sale.Details.Select(delegate (SaleDetail detail)
            {
                // Loads the item and keeps it on the line when it was not loaded yet. A blank item
                // code is sent as 1, and the price is the original price with VAT before discount,
                // the discount appearing once in the summary.
                Item item = detail.Item ?? (detail.Item = Item.Cache.GetById(detail.ItemId));

                string taxCode;
                // B, C and D become 2, 3 and 4, both exempt codes become 5, and anything else,
                // including a null group, becomes 1.
                switch (detail.VatGroup?.Code)
                {
                    case "B":
                        taxCode = "2";
                        break;
                    case "C":
                        taxCode = "3";
                        break;
                    case "D":
                        taxCode = "4";
                        break;
                    case "PT-Exempt":
                    case "ПТ":
                        taxCode = "5";
                        break;
                    default:
                        taxCode = "1";
                        break;
                }
                return new XElement("Article",
                    new XElement("ArticleCode", (string.IsNullOrWhiteSpace(item.Code) ? "1" : item.Code)),
                    new XElement("ArticleName", Sanitize(item.Name2)),
                    new XElement("ArticleQuantity", detail.Quantity.ToString("F3", numberFormat)),
                    new XElement("ArticleTaxCode", taxCode),
                    new XElement("ArticlePrice", detail.OriginalPriceOutPlusVAT.ToString("F2", numberFormat))
                );
            })),
            new XElement("Summary", new object[]
            {
                new XElement("TotalTaxExcl", sale.Total.ToString("F2", numberFormat)),
                new XElement("TotalTaxIncl", sale.TotalPlusVAT.ToString("F2", numberFormat)),
                new XElement("Discount", Currency.Round(sale.Details.Sum(detail => detail.GetWithVAT(detail.DiscountValue, false)), PriceType.Purchase).ToString("F2", numberFormat))
            }),
            new XElement("Payments", sale.Payments.Where(payment => payment.Mode == PaymentMode.NonCashless).GroupBy(payment => payment.Type.BaseType).SelectMany(delegate (IGrouping<BasePaymentType, Payment> group)
            {
                // Only non-cashless payments are listed, one Type and Amount pair per base type;
                // types other than invoice, e-money and cards are reported as Cash.
                string paymentType;
                switch (group.Key)
                {
                    case BasePaymentType.Invoice:
                        paymentType = "Invoice";
                        break;
                    case BasePaymentType.EMoney:
                        paymentType = "EMoney";
                        break;
                    case BasePaymentType.Cards:
                        paymentType = "Cards";
                        break;
                    default:
                        paymentType = "Cash";
                        break;
                }

                return new XElement[]
                {
                    new XElement("Type", paymentType),
                    new XElement("Amount", group.Sum(payment => payment.Quantity).ToString("F2", numberFormat))
                };
            })),
            new XElement("TaxRates", taxCodeAmounts.SelectMany(delegate (KeyValuePair<string, double> taxCode)
            {
                // Rates come out in code order from the sorted dictionary; Turnover is the
                // discounted amount without VAT and Tax the discounted VAT of that code.
                return new XElement[]
                {
                    new XElement("Rate", taxCode.Key),
                    new XElement("Turnover", totalDiscountByVatCode[taxCode.Key].ToString("F2", numberFormat)),
                    new XElement("Tax", taxCodeAmounts[taxCode.Key].ToString("F2", numberFormat))
                };
            }))
        };

        var xelement = new XElement("EFDMS_RECEIPT_INFO", receiptNodes);

        string signature = Sign(certificate, xelement.ToString(SaveOptions.DisableFormatting));

        return new XDocument(new object[]
        {
            new XElement("EFDMS", new object[]
            {
                xelement,
                new XElement("EFDMS_SIGNATURE", signature)
            })
        }).ToString(SaveOptions.DisableFormatting);
    }
    /// <summary>
    /// Replaces every tilde with a space in names placed in the receipt XML.
    /// </summary>
    private string Sanitize(string text)
    {
        return text.Replace('~', ' ');
    }
    /// <summary>
    /// Rebuilds the running totals from the database: net, VAT and net plus VAT summed per VAT
    /// group over every approved operation whose ECRID is this device serial. Each total is reset
    /// to 0 first, then filled from the row of the group coded A, B, C, D or PT-Exempt, and
    /// GrossSales becomes the sum of those grosses.
    /// </summary>
    private void refreshDailyDeviceCounters(Counters counters)
    {
        DataProvider dataAccessProvider = BusinessDomain.DataAccessProvider;
        FieldTranslationCollection fieldsTable = dataAccessProvider.FieldsTable;
        fieldsTable.UseAltNames = BusinessDomain.AppConfiguration.VATIncluded;
        List<ObjectsContainer<long, double, double, double>> list = dataAccessProvider.ExecuteList<ObjectsContainer<long, double, double, double>>(
            string.Format("SELECT vg.ID, SUM(td.{0}), SUM(td.{1}), SUM(td.{0} + td.{1}) " +
                "FROM Operation t INNER JOIN OperationDetail td ON (t.ID = td.OperationID) INNER JOIN VATGroup vg ON (vg.ID = td.VatGroup) " +
                "WHERE t.{2} = @serial AND t.Approved = {3} " +
                "GROUP BY vg.ID",
                fieldsTable.GetFieldFullName(DataField.OPD_TotalWithoutVAT), fieldsTable.GetFieldFullName(DataField.OPD_Vat), "ECRID", 1),
            new DbParam("serial", registration.Serial));

        counters.TotalNetA = 0.0;
        counters.TotalTaxA = 0.0;
        counters.TotalGrossA = 0.0;
        counters.GrossSales = 0.0;
        VATGroup vatGroup = VATGroup.Cache.GetByCode("A");
        if (vatGroup != null)
        {
            var totalByTaxType = list.FirstOrDefault(row => row.Value1 == vatGroup.Id);
            if (totalByTaxType != null)
            {
                counters.TotalNetA = Number.Round(totalByTaxType.Value2, 2);
                counters.TotalTaxA = Number.Round(totalByTaxType.Value3, 2);
                counters.TotalGrossA = Number.Round(totalByTaxType.Value4, 2);
                counters.GrossSales = Number.Round(counters.GrossSales + totalByTaxType.Value4, 2);
            }
        }

        counters.TotalNetB = 0.0;
        counters.TotalTaxB = 0.0;
        counters.TotalGrossB = 0.0;

        vatGroup = VATGroup.Cache.GetByCode("B");
        if (vatGroup != null)
        {
            var totalByTaxType = list.FirstOrDefault(row => row.Value1 == vatGroup.Id);
            if (totalByTaxType != null)
            {
                counters.TotalNetB = Number.Round(totalByTaxType.Value2, 2);
                counters.TotalTaxB = Number.Round(totalByTaxType.Value3, 2);
                counters.TotalGrossB = Number.Round(totalByTaxType.Value4, 2);
                counters.GrossSales = Number.Round(counters.GrossSales + totalByTaxType.Value4, 2);
            }
        }

        counters.TotalNetC = 0.0;
        counters.TotalTaxC = 0.0;
        counters.TotalGrossC = 0.0;

        vatGroup = VATGroup.Cache.GetByCode("C");
        if (vatGroup != null)
        {
            var totalByTaxType = list.FirstOrDefault(row => row.Value1 == vatGroup.Id);
            if (totalByTaxType != null)
            {
                counters.TotalNetC = Number.Round(totalByTaxType.Value2, 2);
                counters.TotalTaxC = Number.Round(totalByTaxType.Value3, 2);
                counters.TotalGrossC = Number.Round(totalByTaxType.Value4, 2);
                counters.GrossSales = Number.Round(counters.GrossSales + totalByTaxType.Value4, 2);
            }
        }

        // Groups D and PT-Exempt keep only a gross total.
        counters.TotalGrossD = 0.0;

        vatGroup = VATGroup.Cache.GetByCode("D");
        if (vatGroup != null)
        {
            var totalByTaxType = list.FirstOrDefault(row => row.Value1 == vatGroup.Id);
            if (totalByTaxType != null)
            {
                counters.TotalGrossD = Number.Round(totalByTaxType.Value4, 2);
                counters.GrossSales = Number.Round(counters.GrossSales + totalByTaxType.Value4, 2);
            }
        }

        counters.TotalGrossE = 0.0;

        vatGroup = VATGroup.Cache.GetByCode("PT-Exempt");
        if (vatGroup != null)
        {
            var totalByTaxType = list.FirstOrDefault(row => row.Value1 == vatGroup.Id);
            if (totalByTaxType != null)
            {
                counters.TotalGrossE = Number.Round(totalByTaxType.Value4, 2);
                counters.GrossSales = Number.Round(counters.GrossSales + totalByTaxType.Value4, 2);
            }
        }
    }
    /// <summary>
    /// Adds one day's sales to the running totals instead of recomputing them, counting only sales
    /// whose receipt is sent (0) or pending (APPROVED). Per group the VAT goes to the tax total,
    /// the amount without VAT to the net total and the gross to both its gross total and
    /// GrossSales, each rounded to 2 places. Example: TotalGrossA of 1000.00 plus a day with 118.00
    /// in group A gives 1118.00.
    /// </summary>
    private void refreshDailyDeviceCountersOnLocal(Counters counters, List<Sale> sales)
    {
        var dataByTaxType = sales
            .Where(sale => sale.Receipt?.ECRFMemoryID == "0" || sale.Receipt?.ECRFMemoryID == "APPROVED")
            .SelectMany(sale => sale.Details)
            .GroupBy(detail => detail.VatGroup.Id, detail => detail)
            .Select(group => new ObjectsContainer<long, double, double, double>(
                group.Key,
                group.Sum(detail => Number.Round(detail.TotalVAT, 2)),
                group.Sum(detail => Number.Round(detail.TotalWithoutVAT, 2)),
                group.Sum(detail => Number.Round(detail.TotalPlusVAT, 2))))
            .ToList();

        VATGroup vatGroup = VATGroup.Cache.GetByCode("A");
        if (vatGroup != null)
        {
            var totalByTaxType = dataByTaxType.FirstOrDefault(row => row.Value1 == vatGroup.Id);
            if (totalByTaxType != null)
            {
                counters.TotalTaxA = Number.Round(counters.TotalTaxA + totalByTaxType.Value2, 2);
                counters.TotalNetA = Number.Round(counters.TotalNetA + totalByTaxType.Value3, 2);

                counters.TotalGrossA = Number.Round((totalByTaxType.Value4 + counters.TotalGrossA).GetValueOrDefault(), 2);
                counters.GrossSales = Number.Round(counters.GrossSales + totalByTaxType.Value4, 2);
            }
        }

        vatGroup = VATGroup.Cache.GetByCode("B");
        if (vatGroup != null)
        {
            var totalByTaxType = dataByTaxType.FirstOrDefault(row => row.Value1 == vatGroup.Id);
            if (totalByTaxType != null)
            {
                counters.TotalTaxB = Number.Round(counters.TotalTaxB + totalByTaxType.Value2, 2);
                counters.TotalNetB = Number.Round(counters.TotalNetB + totalByTaxType.Value3, 2);

                counters.TotalGrossB = Number.Round((totalByTaxType.Value4 + counters.TotalGrossB).GetValueOrDefault(), 2);
                counters.GrossSales = Number.Round(counters.GrossSales + totalByTaxType.Value4, 2);
            }
        }

        vatGroup = VATGroup.Cache.GetByCode("C");
        if (vatGroup != null)
        {
            var totalByTaxType = dataByTaxType.FirstOrDefault(row => row.Value1 == vatGroup.Id);
            if (totalByTaxType != null)
            {
                counters.TotalTaxC = Number.Round(counters.TotalTaxC + totalByTaxType.Value2, 2);
                counters.TotalNetC = Number.Round(counters.TotalNetC + totalByTaxType.Value3, 2);

                counters.TotalGrossC = Number.Round((totalByTaxType.Value4 + counters.TotalGrossC).GetValueOrDefault(), 2);
                counters.GrossSales = Number.Round(counters.GrossSales + totalByTaxType.Value4, 2);
            }
        }

        vatGroup = VATGroup.Cache.GetByCode("D");
        if (vatGroup != null)
        {
            var totalByTaxType = dataByTaxType.FirstOrDefault(row => row.Value1 == vatGroup.Id);
            if (totalByTaxType != null)
            {
                counters.TotalGrossD = Number.Round((totalByTaxType.Value4 + counters.TotalGrossD).GetValueOrDefault(), 2);
                counters.GrossSales = Number.Round(counters.GrossSales + totalByTaxType.Value4, 2);
            }
        }

        vatGroup = VATGroup.Cache.GetByCode("PT-Exempt");
        if (vatGroup != null)
        {
            var totalByTaxType = dataByTaxType.FirstOrDefault(row => row.Value1 == vatGroup.Id);
            if (totalByTaxType != null)
            {
                counters.TotalGrossE = Number.Round((totalByTaxType.Value4 + counters.TotalGrossE).GetValueOrDefault(), 2);
                counters.GrossSales = Number.Round(counters.GrossSales + totalByTaxType.Value4, 2);
            }
        }
    }

    /// <summary>
    /// Posts a queued, already signed Z document, with the certificate serial taken from the log
    /// entry rather than the current certificate. Returns false only when no login is possible;
    /// every other failure throws, so the worker keeps the entry and backs off. On success the send
    /// time is stored under the counters lock.
    /// </summary>
    private bool SendZReport(string certificateSerial, string report)
    {
        if (!EnsureLoggedIn())
        {
            return false;
        }

        var theWebReq = (HttpWebRequest)WebRequest.Create(new Uri(GetZReportUrl()));
        theWebReq.Method = "POST";
        theWebReq.ContentType = "application/json";

        theWebReq.Headers["AppAuthorization"] = "Bearer <APP_AUTHORIZATION_TOKEN>";
        theWebReq.Headers["CertSerial"] = Convert.ToBase64String(Encoding.ASCII.GetBytes(certificateSerial));
        theWebReq.Headers["Authorization"] = this.authToken.TokenType + " " + this.authToken.AccessToken;
        DriverSettings response = null;
        String responseText = null;
        try
        {
            Byte[] blockBytes = Encoding.UTF8.GetBytes(report);
            using (Stream postData = theWebReq.GetRequestStream())
            {
                postData.Write(blockBytes, 0, blockBytes.Length);
                postData.Close();
            }
            using (var webResponse = theWebReq.GetResponse())
            {
                using (var responseStream = webResponse.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        using (StreamReader sr = new StreamReader(responseStream))
                        {
                            responseText = sr.ReadToEnd();
                            response = DriverSettings.Parse(responseText);
                        }
                    }
                }
            }
        }
        catch (WebException we) when ((we.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden)
        {
            // this is a temporary error. must re-login.
            this.authToken = null;
            // The token is dropped and the exception rethrown, so the next attempt logs in again.
            ErrorHandling.LogError("Time Limit for Operation with EFDMS Virtual!!! Expired. Will try to re-login!", ErrorSeverity.Warning);
            throw;
        }
        catch (WebException we)
        {
            // Any other network failure is logged as a warning and turned into a device error,
            // which keeps the entry queued.
            ErrorHandling.LogError($"Z Report with Serial Number {this.registration?.Serial} Response Message: {we.Message}", ErrorSeverity.Warning);
            throw new HardwareErrorException(
                new ErrorState("ErrorDeviceJam", HardwareErrorSeverity.Critical), we);
        }
        // The full response text is logged either way, at information level when it parsed and at
        // error level when it did not.
        if (response != null)
        {
            ErrorHandling.LogError($"Z Report with Serial Number {this.registration?.Serial} Printed. Code: {response.GetFourthLine()}, {response.GetFirstLine()} / {response.GetSecondLine()} / {response.GetThirdLine()}, Message: {response.GetFifthLine()}. Response Message: {responseText}", ErrorSeverity.Information);
        }
        else
        {
            ErrorHandling.LogError($"Cannot get z-report confirmation of the z report with serial number {this.registration?.Serial}. Response Message: {responseText}", ErrorSeverity.Error);
        }
        if (response == null)
            throw new HardwareErrorException(
                new ErrorState("ErrorDeviceJam", HardwareErrorSeverity.Critical),
                new Exception("Response is null!"));

        // A fourth line other than 0 is a rejection and throws, so the entry stays queued.
        if (response.GetFourthLine() != "0")
        {
            throw new HardwareErrorException(
                new ErrorState("ErrorDeviceJam", HardwareErrorSeverity.Critical),
                new Exception("Z report response with error '" + response.GetFourthLine() + "'. Message: " + response.GetFifthLine()));
        }

        // remember when the last Z report was confirmed
        lock (Counters.SyncRoot)
        {
            var counters = Counters.Load(registration);
            counters.LastZReportSent = BusinessDomain.Now;
            counters.CommitChanges(registration);
        }

        return true;
    }
    /// <summary>
    /// Signs the UTF-8 text with the certificate's RSA private key: SHA-1 hash, PKCS#1 v1.5
    /// padding, Base64 result. A certificate without an accessible RSA private key throws
    /// ErrorDeviceJam.
    /// </summary>
    private static string Sign(X509Certificate2 certificate, string data)
    {
        RSA rsa;

        try
        {
            rsa = certificate.GetRSAPrivateKey();
        }
        catch (CryptographicException inner)
        {
            throw new HardwareErrorException("ErrorDeviceJam", HardwareErrorSeverity.Critical, inner);
        }

        if (rsa == null)
            throw new HardwareErrorException("ErrorDeviceJam", HardwareErrorSeverity.Critical, null);

        byte[] hash = ComputeHash(data);

        return Convert.ToBase64String(rsa.SignHash(hash, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
    }

    // look for the certificate in the Windows certificate storage
    private void WithCertificate(Action<X509Certificate2> action)
    {
        // Runs the action with the installed certificate whose thumbprint equals the device
        // serial. A blank serial or no matching certificate throws, so every caller needs that
        // certificate installed.
        bool certificateFound = false;

        if (!string.IsNullOrWhiteSpace(deviceSerial))
        {
            certificateFound = BusinessDomain.DeviceManager.TryFindInstalledX509Certificate(certificate => certificate.Thumbprint == deviceSerial, action);
        }

        if (!certificateFound)
            throw new HardwareErrorException("Cannot find certificate for USB signing", HardwareErrorSeverity.Critical, null);
    }
    /// <summary>
    /// SHA-1 of the UTF-8 bytes of the text, the hash Sign passes to SignHash.
    /// </summary>
    private static byte[] ComputeHash(string data)
    {
        using (var hashAlgorithm = new SHA1Managed())
        {
            return hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(data));
        }
    }

    /// <summary>
    /// Asks the worker to stop and wakes it from any wait; the thread gets five seconds to finish
    /// its pass before it is aborted. The registration and token are kept, so a later Initialize
    /// only starts a new thread.
    /// </summary>
    public override void Disconnect()
    {
        stopRequested = true;
        workEvent.Set();

        if (workerThread == null)
            return;

        // if the thread is not complete in 5000 milliseconds, forcibly abort it.
        if (!this.workerThread.Join(5000))
            this.workerThread.TryAbort();

        this.workerThread = null;
    }

    /// <summary>
    /// Removes this device's counters, header lines and stored registration, keyed by the serial
    /// from the parameters, before the base data; without a stored registration only the base data
    /// is deleted.
    /// </summary>
    public override void Delete(ConnectParametersCollection parameters)
    {
        this.deviceSerial = (string)parameters[ConnectParameters.DeviceSerial];
        registration = RegistrationResponse.Load(deviceSerial);

        if (registration != null)
        {
            Counters.Delete(registration);
            HeaderLines.Delete(registration);
            registration.Delete(deviceSerial);
        }

        // delete the base data
        base.Delete(parameters);
    }
    /// <summary>
    /// Reports AVAIL when the current token has not expired and OFFLINE otherwise, together with
    /// the last Z report send time, the counts of pending (APPROVED or NOT FOUND) and sent (0 or
    /// COMPLETED) receipts, the access token and TEST in test mode. Receipts in any other state are
    /// not counted.
    /// </summary>
    public override void GetStatus()
    {
        var conn = authToken?.IsExpired == false ? "AVAIL" : "OFFLINE";

        // read counters
        var counters = Counters.Load(registration);
        long pendingCount = 0;
        long completedCount = 0;

        // count the receipts waiting to be sent and all successfully sent receipts.
        var receipts = ECRReceipt.Get(null, null, registration.Serial, null, null, null, null);
        foreach (ECRReceipt current in receipts)
        {
            string eCRFMemoryID = current.ECRFMemoryID;
            if (eCRFMemoryID == "APPROVED" || eCRFMemoryID == "NOT FOUND")
            {
                pendingCount++;
                continue;
            }
            if (eCRFMemoryID == "0" || eCRFMemoryID == "COMPLETED")
            {
                completedCount++;
            }
        }

        var testModeLabel = BusinessDomain.TanzaniaVFDTestMode ? "TEST" : string.Empty;

        BusinessDomain.OnErrorMessage(new MessageEventArgs(string.Format(
            "Device status = {0}\r\nLast Z report = {1}\r\nCount of approved receipts = {2}\r\nCount of completed receipts = {3}\r\nX-Cisp-Session:  = {4}\r\nServer:   {5}",
            conn,
            counters?.LastZReportSent?.ToString("yyyy-MM-dd HH:mm:ss"),
            pendingCount,
            completedCount,
            authToken?.AccessToken,
            testModeLabel), ErrorSeverity.Information));
    }
}
