/*
 * Imports selling invoices from a MetroMars connector as Item objects through the data-exchange
 * add-in point, with no file, folder or e-mail involved. Import checks the license, asks how many
 * past days to cover, and fetches the invoice list and one sample invoice on a background action.
 * The sample's supplier is matched to or created as one Partner, and that partner is passed with
 * every invoice to ProcessInvoice. Invoices are then fetched one by one under a stoppable progress
 * dialog. The only path that fills returnedData is its hand-off to ProcessInvoice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common.MetroMars;
using ResponseType = Gtk.ResponseType;

[Mono.Addins.Extension("/Warehouse/Business/Exchange")]
internal sealed partial class MetroMarsDataImporter : IDataImporter
{
    #region IDataExchanger Members

    public string ExchangeId
    {
        get { return nameof(MetroMarsDataImporter); }
    }

    public string ExchangeType
    {
        get { return Translator.GetString(nameof(MetroMarsDataImporter)); }
    }

    public string[] FileMasks
    {
        get { return new string[0]; }
    }

    public string DefaultFileExtension
    {
        get { return string.Empty; }
    }

    public string DefaultFileName
    {
        get { return null; }
    }

    /// <summary>
    /// The importer is offered only when this installation has a replica id and the local config
    /// lists at least one MetroMars location.
    /// </summary>
    public bool IsAvailable
    {
        get
        {
            return SharedDocumentExchange2.HasReplicaId()
                && MetroMarsConnectorSettings.GetAllLocationFromLocalConfig().Any();
        }
    }

    /// <summary>
    /// Data comes from the connector, so every file, folder, e-mail and encoding option is reported
    /// as unused.
    /// </summary>
    public bool UsesFile
    {
        get { return false; }
    }

    public bool AllowExportedFileOpen
    {
        get { return false; }
    }

    public bool AllowFileFormat
    {
        get { return false; }
    }

    public bool UsesFolder
    {
        get { return false; }
    }

    public bool UsesEmail
    {
        get { return false; }
    }

    public bool UsesEmailMessage
    {
        get { return false; }
    }

    public string Separator
    {
        get { return null; }
    }

    public object GetCustomWidget(DataExchangeSet settings)
    {
        return null;
    }

    /// <summary>
    /// Accepts Item and any type assignable to it, so derived item types also qualify.
    /// </summary>
    public bool SupportsType(Type type)
    {
        var supported = typeof(Item).IsAssignableFrom(type);

        return supported;
    }

    #endregion

    #region IDataImporter Members

    public bool UsesPropertyMap
    {
        get { return false; }
    }

    public bool UsesEncoding
    {
        get { return false; }
    }

    public string[] GetDataHeaders(ImportSettings settings)
    {
        return null;
    }

    public void ImportWithPropertyMap(ImportSettings settings, out string[][] data)
    {
        throw new NotSupportedException();
    }

    public void Import(ImportSettings settings, out object[] data)
    {
        // The out parameter must be assigned before any early return, so cancelling or finding no
        // invoices yields an empty array rather than null.
        data = new object[0];

        // An invalid license stops the import before any dialog or network call.
        if (WarehouseLicenseConsumer.GetInstance().Status == LicenseConsumerStatus.Invalid)
        {
            throw new LicenseLimitationException(string.Format(Translator.GetString("To enable this operation you should active {0}."), DataHelper.ProductName) + Warehouse.Licensing.LicenseHelper.GetLicenseLimitationWarningAddon());
        }

        int daysCount;

        using (var selector = new MessageComboBox(
            Translator.GetString("MetroMars invoice import"),
            "warehouse_sync_16",
            Translator.GetString("You will import information about processed selling invoices in the past days."),
            "warehouse_sync_48"
        ))
        {
            var componentValues = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(1, Translator.GetString("Today")),
            };

            // C# has no octal literals, so 05, 060 and 030 are plain decimals: this adds keys 5,
            // 10 … 60, and with "Today" (key 1) the list has 13 entries.
            for (var daysLookup = 05; daysLookup <= 060; daysLookup += 5)
            {
                componentValues.Add(new KeyValuePair<int, string>(daysLookup, string.Format(Translator.GetString("{0} days ago"), daysLookup)));
            }

            // The last argument, 30, is the key of the "30 days ago" entry.
            selector.ComboBox.Load(componentValues, "Key", "Value", 030);

            // Any response other than OK ends the import with the empty data set.
            if ((ResponseType)selector.Run() != ResponseType.Ok) return;

            daysCount = (int)selector.ComboBox.GetSelectedValue();
        }

        // Only the first configured location (index 0) is used; a null result ends the import with
        // a warning.
        var connectionSettings = MetroMarsConnectorSettings.GetFromLocalConfig(0);
        if (connectionSettings is null)
        {
            MessageError.ShowDialog(Translator.GetString("No MetroMars connection configuration is found. Import is not possible."), ErrorSeverity.Warning, null);
            return;
        }
        var connector = connectionSettings.CreateConnector();

        // Example: daysCount 30 gives from = Today − 30 and to = Today; choosing "Today" (1) still
        // starts from yesterday.
        var from = BusinessDomain.Today.AddDays(-daysCount);
        var to = BusinessDomain.Today;
        MetroMarsInvoice[] invoices = null;
        MetroMarsInvoice sample = null;
        Exception requestException = null;

        using (var progress = new MessageProgress(Translator.GetString("Retreiving data"), Translator.GetString("Get document list"), "warehouse_sync_16", false))
        {
            progress.Show();

            // The background delegate hands its results back only through the captured locals
            // invoices, sample and requestException, which are read after the progress dialog is
            // disposed.
            ComponentHelper.RunBackgroundAction(delegate
            {
                try
                {
                    invoices = connector.GetAllInvoices(from, to);
                    if (invoices != null && invoices.Length > 0)
                    {
                        // Sorting by date, then number, makes invoices[0] the oldest invoice, and
                        // only that one is fetched in full as the sample for partner detection.
                        invoices = invoices.OrderBy(invoice => invoice.Date).ThenBy(invoice => invoice.Number).ToArray();

                        sample = connector.GetInvoiceById(invoices[0].Id);
                    }

                    connector.EnsureArticlesCache();
                }
                catch (Exception ex)
                {
                    requestException = ex;
                }
            }, progress.PulseCallback, 100);
        }

        // A request failure is reported, but execution continues to the empty-list check, which
        // then ends the import.
        if (requestException != null)
            MessageError.ShowDialog(Translator.GetString("Fail to contact metroMars service"), ErrorSeverity.Warning, requestException);

        if (invoices is null || invoices.Length == 0)
        {
            MessageError.ShowDialog(string.Format(Translator.GetString("There are no invoices in the past {0}", StringResources.GetString(-1678097669)), daysCount == 1 ? Translator.GetString("Today") : string.Format(Translator.GetString("{0} days ago"), daysCount)), ErrorSeverity.Warning);
            return;
        }
        Partner partnerFromFirstInvoice = null;

        // The supplier is matched by tax number first, then by name. The user is asked to create a
        // partner only when neither match succeeds and both fields are present; otherwise the
        // partner stays null.
        if (sample != null)
        {
            if (!string.IsNullOrWhiteSpace(sample.SupplierTaxNumber))
            {
                partnerFromFirstInvoice = Partner.GetByBulstat(sample.SupplierTaxNumber);
            }

            if (partnerFromFirstInvoice is null && !string.IsNullOrWhiteSpace(sample.SupplierName))
            {
                partnerFromFirstInvoice = Partner.GetByName(sample.SupplierName);
            }

            if (partnerFromFirstInvoice is null && !string.IsNullOrWhiteSpace(sample.SupplierTaxNumber) && !string.IsNullOrWhiteSpace(sample.SupplierName))
            {
                var response = Message.ShowQuestionDialog(Translator.GetString("Partner is not recognized"), Translator.GetString("There is no partner with the retreived tax number and name.\nDo you want to add partner?"), string.Empty, "warehouse_partner_48", MessageButtons.YesNo);
                if (response == ResponseType.Yes)
                {
                    partnerFromFirstInvoice = new Partner { Name = sample.SupplierName, Bulstat = sample.SupplierTaxNumber }.CommitChanges();
                }
            }
        }

        // Turns the partner setting on once a partner is known and leaves it unchanged otherwise.
        if (!BusinessDomain.AppConfiguration.ShowInItemPartnerSettings && partnerFromFirstInvoice != null)
        {
            BusinessDomain.AppConfiguration.ShowInItemPartnerSettings = true;
        }

        var returnedData = new List<Item>();

        using (var terminator = new System.Threading.ManualResetEvent(false))
        using (var progress = new MessageProgress(Translator.GetString("Retreiving data"), Translator.GetString("Getting invoice information"), "warehouse_sync_16", false))
        {
            progress.CustomProgressText = true;
            // The stop button only signals terminator; DisableStopWhenPressed keeps the dialog
            // open so the loop can notice the signal itself.
            progress.Response += delegate { terminator.Set(); };
            progress.DisableStopWhenPressed = true;
            progress.Show();

            for (var index = 0; index < invoices.Length; index++)
            {
                // Polls the stop signal with a 1 ms timeout before each invoice, so stopping takes
                // effect between invoices and keeps items already gathered.
                if (terminator.WaitOne(1))
                {
                    break;
                }
                progress.ProgressText = string.Format(Translator.GetString("Retreiving invoice {0} of {1}"), index + 1, invoices.Length);
                // Example: with 4 invoices, index 0 shows "1 of 4" and 25%, and index 3 shows
                // 100%.
                progress.Progress = (index + 1.0) / invoices.Length * 100;

                // Copying the id into a per-iteration local gives each background delegate its own
                // invoice key.
                var invoiceKey = invoices[index].Id;

                // A failed fetch is logged and that invoice is skipped; the loop goes on with the
                // next one.
                ComponentHelper.RunBackgroundAction(delegate
                {
                    MetroMarsInvoice invoiceForImport;
                    try
                    {
                        invoiceForImport = connector.GetInvoiceById(invoiceKey);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandling.LogException(ex, "Can not retreive invoice from MetroMars", ErrorSeverity.Error);
                        return;
                    }

                    ProcessInvoice(invoiceForImport, partnerFromFirstInvoice, connector, returnedData);
                }, null, 100);
            }
        }

        data = returnedData.Cast<object>().ToArray();

        // The usage event is tracked only when at least one item was produced.
        if (data.Length != 0)
        {
            BusinessDomain.FeedbackProvider.TrackEvent(nameof(MetroMarsDataImporter), "import", null);
        }
    }

    #endregion
}
