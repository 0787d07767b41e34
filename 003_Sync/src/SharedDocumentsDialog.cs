/*
 * Lists documents shared through the sync service, built on the OperationPreviewChooser dialog.
 * InitializeForm adds the receive icon, the title and a five-column grid. LoadEntities fetches
 * every shared document in one service call and deserializes the JSON reply into the list model.
 * Number, PartnerName and City are then marked as filterable. Whether the preview is shown is read
 * from and written to SyncConfiguration, and previews use SharedDocumentPreview.
 */
using System;
using System.Linq;
using Warehouse.Business.Resources;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Preview;
using Warehouse.Data.Model;
using Newtonsoft.Json;
using Warehouse.Data;
using Warehouse.Sync.Common.Exchange;
using Warehouse.Component;
using Warehouse.Presentation.Reporting;

internal sealed class SharedDocumentsDialog : OperationPreviewChooser<SharedDocumentDescription>
{
    public SharedDocumentsDialog(Operation operation)
        : base(operation)
    {
    }

    public override string HelpFile
    {
        get
        {
            return ApplicationHelpFile.ReceiveReceiptForm;
        }
    }

    protected override void InitializeForm()
    {
        base.InitializeForm();

        Gtk.Image img = FormHelper.LoadImage(ImageResourceNames.DocumentReceive);
        // One image serves both as the window icon and as the widget placed in algDialogIcon.
        this.dlgChoose.Icon = img.Pixbuf;

        this.algDialogIcon.Add(img);
        img.Show();

        this.InitializeFormStrings();
        this.InitializeGrid();
    }

    protected override ReportFilterDateRange GetDateRangeFilter()
    {
        return null;
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        this.dlgChoose.Title = Translator.GetString("New Receipts from Warehouse");
    }

    protected override void InitializeGrid()
    {
        base.InitializeGrid();

        this.grid.ColumnController = new ColumnController
        {
            new Column(Translator.GetString("Number"), new CellTextDocumentNumber("Number"), 0.1) { MinWidth = 70 },
            new Column(Translator.GetString("Date"), new CellTextDate("Date"), 0.1) { MinWidth = 70 },
            new Column(Translator.GetString("Partner name"), new CellText("PartnerName"), 0.5) { MinWidth = 70 },
            new Column(Translator.GetString("City"), new CellText("City"), 0.5) { MinWidth = 70 },
            new Column(Translator.GetString("Total"), new CellTextCurrency(BusinessDomain.AppConfiguration.VATIncluded ? "TotalPlusVAT" : "Total", PriceType.SaleTotal), 0.1) { MinWidth = 70 },
        };
    }

    protected override bool LoadEntities(EventHandler authProcessRefresher)
    {
        var operation = new ServiceResponse();
        // GetAllSharedDocuments is called with no request values.
        operation.Execute(operation.CreateClient().GetAllSharedDocuments, null, true);

        string? error = operation.ExtractErrorMessage();
        // A missing result, a failed call or an extracted error message each abort the load.
        if (operation.GetResult() == null || operation.HasFailed() || error != null)
        {
            // The dialog shows the last error if there is one, otherwise the extracted message
            // wrapped in a new Exception. Returning false reports that no entities were loaded.
            ComponentHelper.Invoke(() => { MessageError.ShowDialog(Translator.GetString("Unable to receive new receipts."), ErrorSeverity.Warning, operation.GetLastError() ?? new Exception(error)); });

            return false;
        }

        // The reply text is expected to be a JSON array of SharedDocumentDescription. This
        // replaces any previously loaded list.
        this.entities = new BindingListModel<SharedDocumentDescription>(JsonConvert.DeserializeObject<SharedDocumentDescription[]>(operation.GetText())!);
        this.entities.FilterProperties.Add("Number", "PartnerName", "City");

        return true;
    }

    protected override bool IsPreviewActive()
    {
        // The preview flag is kept in SyncConfiguration, so it persists beyond this dialog
        // instance.
        return SyncConfiguration.GetInstance().ShowSharedDocumentPreview;
    }

    protected override void OnPreviewActiveChanged(bool value)
    {
        SyncConfiguration.GetInstance().ShowSharedDocumentPreview = value;
    }

    protected override PreviewOperation CreatePreview()
    {
        return new SharedDocumentPreview();
    }
}
