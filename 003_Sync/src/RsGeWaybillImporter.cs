/*
 * Imports items from waybills received through an RS.GE connector, as a data exchanger that uses
 * no file, folder, email, encoding or property map and supports only Item types. Import checks the
 * license, asks how many days back to look, and loads the connector settings from local config. It
 * then downloads the received waybills on a background action under a pulsing progress dialog and
 * sorts them. After asking whether services should become items, it loads each waybill's details
 * in turn and lets HandleItems fill a shared item list and partner dictionary. The collected items
 * are returned as an object array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Gdk;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.RsGe;
using Item = Warehouse.Business.Entities.Item;

/// <summary>
/// Imports items from the waybills received through the RS.GE connector.
/// </summary>
[Extension ("/Warehouse/Business/Exchange")]
internal sealed partial class RsGeWaybillImporter : IDataImporter, IDataExchanger
{
    #region IDataExchanger Members

    /// <see cref="IDataExchanger.ExchangeId" />
    public string ExchangeId
    {
        get { return StringResources.GetString (-1678097990); }
    }

    /// <see cref="IDataExchanger.ExchangeType" />
    public string ExchangeType
    {
        // Uses the same resource key as ExchangeId, but translated.
        get { return Translator.GetString (StringResources.GetString (-1678097990)); }
    }

    /// <see cref="IDataExchanger.FileMasks" />
    public string[] FileMasks
    {
        // Returns an empty array rather than null, since this importer reads no file.
        get { return new string[0]; }
    }

    /// <see cref="IDataExchanger.DefaultFileExtension" />
    public string DefaultFileExtension
    {
        get { return string.Empty; }
    }

    /// <see cref="IDataExchanger.DefaultFileName" />
    public string DefaultFileName
    {
        get { return null; }
    }

    /// <see cref="IDataExchanger.IsAvailable" />
    public bool IsAvailable
    {
        // Offered only when a replica id exists and a local RS.GE connector description can be
        // loaded; Import checks the description again.
        get { return SharedDocumentExchange2.HasReplicaId () && RsGeConnectorDescription.GetFromLocalConfig () != null; }
    }

    /// <see cref="IDataExchanger.UsesFile" />
    public bool UsesFile
    {
        get { return false; }
    }

    /// <see cref="IDataExchanger.AllowExportedFileOpen" />
    public bool AllowExportedFileOpen
    {
        get { return false; }
    }

    /// <see cref="IDataExchanger.AllowFileFormat" />
    public bool AllowFileFormat
    {
        get { return false; }
    }

    /// <see cref="IDataExchanger.UsesFolder" />
    public bool UsesFolder
    {
        get { return false; }
    }

    /// <see cref="IDataExchanger.UsesEmail" />
    public bool UsesEmail
    {
        get { return false; }
    }

    /// <see cref="IDataExchanger.UsesEmailMessage" />
    public bool UsesEmailMessage
    {
        get { return false; }
    }

    /// <see cref="IDataExchanger.Separator" />
    public string Separator
    {
        get { return null; }
    }

    /// <see cref="IDataExchanger.GetCustomWidget" />
    public object GetCustomWidget (DataExchangeSet set)
    {
        return null;
    }

    /// <see cref="IDataExchanger.SupportsType" />
    public bool SupportsType (Type type)
    {
        // True for Item and for any type derived from it.
        return typeof (Item).IsAssignableFrom (type);
    }

    /// <see cref="IDataExchanger.UsesPropertyMap" />
    public bool UsesPropertyMap
    {
        get { return false; }
    }

    /// <see cref="IDataExchanger.UsesEncoding" />
    public bool UsesEncoding
    {
        get { return false; }
    }

    /// <see cref="IDataExchanger.GetDataHeaders" />
    public string[] GetDataHeaders (ImportSettings set)
    {
        // This exchanger type does not use headers if data
        return null;
    }

    /// <see cref="IDataImporter.ImportWithPropertyMap" />
    public void ImportWithPropertyMap (ImportSettings set, out string[][] data)
    {
        // This exchanger type does not use a property map
        throw new NotSupportedException ();
    }

    #endregion

    public void Import (ImportSettings set, out object[] data)
    {
        // Assigned first so that every early return leaves an empty array.
        data = new object[0];

        // Without a license the import throws before any dialog is shown.
        if (WarehouseLicenseConsumer.GetInstance ().Status == LicenseConsumerStatus.NoLicense)
            throw new LicenseLimitationException (string.Format (Translator.GetString (StringResources.GetString (-1678098018)), DataHelper.ProductName) + Warehouse.Licensing.LicenseHelper.GetLicenseLimitationWarningAddon ());

        MessageComboBox dialog = new MessageComboBox (Translator.GetString (StringResources.GetString (-1678098399)), StringResources.GetString (-1678074671),
            Translator.GetString ("Acquire waybills of"), StringResources.GetString (-1678077371));

        int downloadedDays;
        try
        {
            // The entries are 1 day and then 5, 10, up to 60 days, thirteen in all; 30 is passed
            // as the last argument of Load.
            List<KeyValuePair<int, string>> daysOffset = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string> (1, Translator.GetString ("The last day"))
            };

            for (int day = 5; day <= 60; day += 5)
            {
                daysOffset.Add (new KeyValuePair<int, string> (day, string.Format (Translator.GetString ("During the last {0} days"), day)));
            }

            dialog.ComboBox.Load (daysOffset, "Key", "Value", 30);

            if ((int) dialog.Run () != (int) ResponseType.Ok)
                return;

            // The selected Key, which is the day count.
            downloadedDays = (int) dialog.ComboBox.GetSelectedValue ();
        }
        finally
        {
            dialog.Dispose ();
        }

        RsGeConnectorDescription description = RsGeConnectorDescription.GetFromLocalConfig ();
        if (description == null)
        {
            MessageError.ShowDialog (Translator.GetString ("Appropriate RS.GE - connector has not been found on this computer. Please, check you Vendout connector settings."), ErrorSeverity.Normal);
            return;
        }

        RsGeConnector connector = new RsGeConnector (description.ServiceUser, description.ServicePassword, description.SellerId, description.UserId);
        // For 30 days the range runs from today minus 30 days to today.
        DateTime startDate = BusinessDomain.Today.AddDays (-downloadedDays);
        DateTime endDate = BusinessDomain.Today;
        RsGeWaybillDescription[] waybills = null;
        Exception requestException = null;

        MessageProgress progress = new MessageProgress (Translator.GetString ("Import Progress"), Translator.GetString ("Waiting for the last waybills..."), StringResources.GetString (-1678074680), false);
        try
        {
            progress.Show ();

            // get all waybills
            ComponentHelper.RunBackgroundAction (() =>
                {
                    try
                    {
                        // Runs in the background. An exception is kept in requestException and
                        // reported after the action returns, instead of escaping it.
                        waybills = connector.GetAllReceivedWaybills (startDate, endDate, null, null, null, null, null);
                        if (waybills == null || waybills.Length == 0)
                            return;

                        // Sorts by start time, falling back to creation time when BeganAt is null,
                        // then by number; this order is the order of import.
                        waybills = waybills
                            .OrderBy (waybill => waybill.BeganAt ?? waybill.CreatedAt)
                            .ThenBy (waybill => waybill.Number)
                            .ToArray ();
                    }
                    catch (Exception ex)
                    {
                        requestException = ex;
                    }
                },
                progress.PulseCallback);
        }
        finally
        {
            progress.Dispose ();
        }

        // When GetAllReceivedWaybills threw, waybills is still null, so the no-waybill message
        // follows this error.
        if (requestException != null)
            MessageError.ShowDialog (Translator.GetString ("Error happened during waybill downloading."), ErrorSeverity.Normal, requestException);

        if (waybills == null || waybills.Length == 0)
        {
            MessageError.ShowDialog (
                string.Format (Translator.GetString ("No waybill received for {0}.", StringResources.GetString (-1678097669)), downloadedDays == 1 ? Translator.GetString ("The last day") : string.Format (Translator.GetString ("During the last {0} days"), downloadedDays)),
                ErrorSeverity.Normal);
            return;
        }

        // ask for including service items
        bool includeServices = false;
        // Choosing to include services also switches ShowInItemPartnerSettings on if it was off.
        if ((int) Message.ShowQuestionDialog (Translator.GetString ("Confirm creating new items"), Translator.GetString ("Do you want to create services rendered as items in Warehouse and import them as well?")) == (int) ResponseType.Yes)
        {
            includeServices = true;
            if (!BusinessDomain.AppConfiguration.ShowInItemPartnerSettings)
                BusinessDomain.AppConfiguration.ShowInItemPartnerSettings = true;
        }

        List<Item> items = new List<Item> ();
        Dictionary<string, Partner> partners = new Dictionary<string, Partner> ();
        // Set by any response of the progress dialog; the loop polls it to stop early.
        ManualResetEvent doneEvent = new ManualResetEvent (false);

        MessageProgress nextProgress = new MessageProgress (Translator.GetString ("Import Progress"), Translator.GetString ("Waiting for items..."), StringResources.GetString (-1678074680), false);
        try
        {
            nextProgress.CustomProgressText = true;
            nextProgress.Response += (o, args) => doneEvent.Set ();
            nextProgress.DisableStopWhenPressed = true;
            nextProgress.Show ();

            for (int i = 0; i < waybills.Length; i++)
            {
                // Waits 1 ms for a stop. After a stop the loop ends, and the items collected so
                // far are still returned.
                if (doneEvent.WaitOne (1))
                    break;

                nextProgress.ProgressText = string.Format (Translator.GetString (@"Item {0} of {1}"), i + 1, waybills.Length);
                // For example, waybill 3 of 8 shows 37.5 percent.
                nextProgress.Progress = (i + 1d) / waybills.Length * 100;
                int waybillId = waybills [i].Id;
                // waybillId is copied into a local so the lambda captures this waybill's id and
                // not the shared loop variable; no callback is given.
                ComponentHelper.RunBackgroundAction (() => HandleOneItem (connector, waybillId, includeServices, partners, items), null);
            }
        }
        finally
        {
            nextProgress.Dispose ();
        }


        data = items.Cast<object>().ToArray ();

        // A tracking event is sent only when at least one item was imported.
        if (data.Length > 0)
            BusinessDomain.FeedbackProvider.TrackEvent (StringResources.GetString (-1678098098), "Imported_with_connector");
    }

    private void HandleOneItem (RsGeConnector connector, int waybillId, bool includeServices, Dictionary<string, Partner> partners, List<Item> loadedItems)
    {
        RsGeWaybillDescription waybillDescription;
        try
        {
            // A waybill whose details cannot be loaded is logged and skipped, so one failure does
            // not stop the import of the rest.
            waybillDescription = connector.GetWaybillById (waybillId);
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException (ex, "Error happened while loading waybill description: {0}", ErrorSeverity.Error);
            return;
        }
        
        // HandleItems receives the shared partners dictionary and items list, which gather results
        // across all waybills.
        RsGeWaybillImporter.HandleItems (waybillDescription, includeServices, partners, loadedItems);
    }
}
