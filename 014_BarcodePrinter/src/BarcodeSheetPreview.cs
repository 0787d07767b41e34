/*
 * Shows a print preview of barcode labels for one sale, with docked panels for sheet settings and
 * label selection around the preview. InitializeForm builds the LabelPrintJob from the last-used
 * sheet and label, creates the two panels and moves the preview control into a DockFrame whose
 * layout is loaded from a workstation file. Changes from the panels, orientation, printer or an
 * edited sale all go through UpdatePreview, which re-runs the job and reprints the preview when
 * asked to. Closing the page saves the layout and last choices, flushes caches, disposes the job
 * and sets the closed flag so any later refresh is skipped.
 */
using System;
using System.ComponentModel;
using Gtk;
using MonoDevelop.Components.Docking;
using Warehouse.BarcodePrinter;
using Warehouse.BarcodePrinter.Dialogs;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;

internal sealed class BarcodeSheetPreview : WbpPrintPreview
{
    /// <summary>
    /// Raised from OnWindowVisibilityChanged when a docked panel is shown or hidden. Callers attach
    /// through AddVisibilityChanged and RemoveVisibilityChanged.
    /// </summary>
    private event EventHandler<WindowVisibilityEventArgs> windowVisibilityChanged;

    /// <summary>
    /// The sale whose details feed the labels. btnEditSale_Clicked replaces it when the edited sale
    /// is saved.
    /// </summary>
    private Sale sale;

    private LabelPrintJob printJob;

    private DockFrame dockFrame;

    private SheetSettingsForm sheetSettings;

    private LabelSelectionForm labelSelection;

    private Button btnEditSale;

    private Button btnQuickPrintSetups;

    /// <summary>
    /// Set in OnPageClose after printJob is disposed. UpdatePreview then returns at once, for
    /// example when an edit page opened from here closes later.
    /// </summary>
    private bool closed;

    /// <summary>
    /// File that docking layouts are loaded from on open and saved to on close or reset.
    /// </summary>
    private readonly string layoutsFile = ConfigFileBackupPaths.GetDefaultBackupPath();

    public BarcodeSheetPreview(Sale sale)
    {
        this.sale = sale;
        // A property change on the job's label or sheet re-syncs the orientation and reprints the
        // preview through PrintJob_PropertyChanged.
        printJob.GetLabel().PropertyChanged += PrintJob_PropertyChanged;
        printJob.GetSheet().PropertyChanged += PrintJob_PropertyChanged;
    }

    public void AddVisibilityChanged(EventHandler<WindowVisibilityEventArgs> handler)
    {
        windowVisibilityChanged += handler;
    }

    public void RemoveVisibilityChanged(EventHandler<WindowVisibilityEventArgs> handler)
    {
        windowVisibilityChanged -= handler;
    }

    public string HelpFile
    {
        get
        {
            return ResourceStrings.GetString(-458252252);
        }
    }

    public override string PageTitle
    {
        get
        {
            return Translator.GetString(ResourceStrings.GetString(-458244914));
        }
    }

    public override string PageDescription
    {
        get
        {
            return ResourceStrings.GetString(-458252219);
        }
    }

    public override string DefaultPrinter
    {
        get
        {
            return BarcodePrinterConfig.Addin.BarcodePrinter;
        }
    }

    private void PrintJob_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Copies the sheet's orientation into the base preview's field so the orientation buttons
        // match the sheet before the reprint.
        paperOrientation = printJob.GetSheet().PageOrientation;
        SetOrientationButtons();
        UpdatePreview(true);
    }

    protected override void InitializeForm()
    {
        // The job gets GetCurrentPrintDocument as a delegate, so it reads PrintDocument when
        // called instead of holding one fixed document.
        printJob = new LabelPrintJob(GetCurrentPrintDocument, BarcodePrinterConfig.Addin.LastSheet, BarcodePrinterConfig.Addin.LastLabel);
        base.InitializeForm();

        // Both panels must exist before InitializeDocking, which hosts their root widgets in dock
        // items.
        sheetSettings = new SheetSettingsForm(printJob.GetSheet());
        labelSelection = new LabelSelectionForm(printJob.GetLabel());
        labelSelection.AddLabelSelected(OnLabelSelected);

        // The preview control is taken out of its original container so it can become the content
        // of the main dock item.
        algPrintPreview.Remove(previewControl);
        InitializeDocking();

        btnEditSale = new PictureButton(Translator.GetString(ResourceStrings.GetString(-458252188)), ResourceStrings.GetString(-458252171));
        btnEditSale.Show();
        btnEditSale.Clicked += btnEditSale_Clicked;
        vboxControls.PackStart(btnEditSale, false, true, 20);

        btnQuickPrintSetups = new PictureButton(Translator.GetString(ResourceStrings.GetString(-458248291)), ResourceStrings.GetString(-458248288));
        btnQuickPrintSetups.Show();
        btnQuickPrintSetups.Clicked += btnQuickPrintSetups_Clicked;
        vboxControls.PackStart(btnQuickPrintSetups, false, true, 0);

        btnDocumentDesigner.Visible = false;
    }

    protected override GtkFormPrintDocument GetPrintDocument(string templateName = null)
    {
        // Before a document is set, an empty Form is wrapped instead of calling the base with no
        // document.
        if (document != null)
            return base.GetPrintDocument(null);

        return new GtkFormPrintDocument(new Form());
    }

    private void OnLabelSelected(object sender, EventArgs e)
    {
        SizeI labelSize = printJob.GetSheet().GetLabelSize();
        // A label under 10 in either dimension gets a warning and no designer page. For example, 8
        // by 40 shows the warning and returns.
        if (labelSize.Width < 10 || labelSize.Height < 10)
        {
            MessageError.ShowDialog(string.Format(Translator.GetString(ResourceStrings.GetString(-458248243)), labelSize.Width, labelSize.Height), ErrorSeverity.Warning, null, MessageButtons.OK);
            return;
        }

        // Opens the template designer as a new page, using the current job and the sale's detail
        // rows.
        PresentationDomain.MainForm.AddNewPage(BarcodeTemplateDesigner.Create(printJob, sale.Details), false);
    }

    private void InitializeDocking()
    {
        dockFrame = new DockFrame();

        // The preview item fills the frame and has no grip, so it stays the fixed centre that the
        // other items are placed around.
        DockItem previewItem = dockFrame.AddItem(ResourceStrings.GetString(-458248364));
        previewItem.Expand = true;
        previewItem.Behavior = DockItemBehavior.NoGrip;
        previewItem.Content = previewControl;

        // The dock item ids are the DockableWindow names. IsWindowVisible, SetWindowVisible and
        // OnWindowVisibilityChanged map between items and enum values through these names.
        DockItem sheetsItem = dockFrame.AddItem(DockableWindow.Sheets.ToString());
        sheetsItem.Label = Translator.GetString(ResourceStrings.GetString(-458248328));
        sheetsItem.Content = sheetSettings.GetRootWidget();
        sheetsItem.DefaultWidth = sheetsItem.Content.SizeRequest().Width;
        // Places the sheets panel relative to the preview item by its id. The labels panel below
        // is placed relative to the sheets panel in the same way.
        sheetsItem.DefaultLocation = string.Format(ResourceStrings.GetString(-458248329), previewItem.Id);
        sheetsItem.VisibleChanged += (sender, e) => OnWindowVisibilityChanged(sheetsItem.Id, sheetsItem.Visible);

        DockItem labelsItem = dockFrame.AddItem(DockableWindow.Labels.ToString());
        labelsItem.Label = Translator.GetString(ResourceStrings.GetString(-458248572));
        labelsItem.Content = labelSelection.GetRootWidget();
        labelsItem.DefaultWidth = labelsItem.Content.SizeRequest().Width;
        labelsItem.DefaultLocation = string.Format(ResourceStrings.GetString(-458248557), sheetsItem.Id);
        labelsItem.VisibleChanged += (sender, e) => OnWindowVisibilityChanged(labelsItem.Id, labelsItem.Visible);

        algPrintPreview.Add(dockFrame);
        dockFrame.Show();
        // The layout is loaded only after all three items exist, so it can position each of them.
        LoadLayout();
    }

    private void LoadLayout()
    {
        dockFrame.LoadWorkstationLayouts(layoutsFile);
        string layoutName = ResourceStrings.GetString(-458248542);
        // The named layout is created on first use, or after ResetLayout has deleted it.
        if (!dockFrame.HasLayout(layoutName))
            dockFrame.CreateLayout(layoutName, false);

        dockFrame.CurrentLayout = layoutName;
    }

    public override void OnPageAdded()
    {
        // Runs the job without reprinting, so the first display uses the base class's own
        // rendering.
        UpdatePreview(false);
        base.OnPageAdded();
    }

    protected override void OnPageClose()
    {
        // The layouts are saved and the last sheet and label names are stored before printJob is
        // disposed, because the names are read from it.
        dockFrame.SaveWorkstationLayouts(layoutsFile);
        BarcodePrinterConfig.Addin.LastSheet = printJob.GetSheet().Name;
        BarcodePrinterConfig.Addin.LastLabel = printJob.GetLabel().Name;
        Sheet.Cleanup();
        Sheet.Flush();
        BarcodeLabel.FlushCache();
        printJob.Dispose();
        closed = true;
        base.OnPageClose();
    }

    public bool IsWindowVisible(DockableWindow window)
    {
        return dockFrame.GetItem(window.ToString()).Visible;
    }

    public void SetWindowVisible(DockableWindow window, bool visible)
    {
        dockFrame.GetItem(window.ToString()).Visible = visible;
    }

    public void ResetLayout()
    {
        // The current layout is deleted and saved, then LoadLayout creates a fresh one under the
        // default name.
        dockFrame.DeleteLayout(dockFrame.CurrentLayout);
        dockFrame.SaveWorkstationLayouts(layoutsFile);
        LoadLayout();
    }

    public void Print()
    {
        btnPrint_Clicked(this, EventArgs.Empty);
    }

    private void UpdatePreview(bool reprint)
    {
        // After the page closes, printJob is disposed and must not be used.
        if (closed)
            return;

        try
        {
            // Regenerates the labels for the current sale on the printer chosen in the combo box.
            // The size check below then runs against the resulting sheet.
            printJob.PrintSaleLabels(sale, GtkExtensions.GetSelectedText(cboPrinter));
            SizeI labelSize = printJob.GetSheet().GetLabelSize();
            if (labelSize.Width < 10 || labelSize.Height < 10)
            {
                MessageError.ShowDialog(string.Format(Translator.GetString(ResourceStrings.GetString(-458248243)), labelSize.Width, labelSize.Height), ErrorSeverity.Warning, null, MessageButtons.OK);
                return;
            }

            // When reprint is false, the job is run but the preview is not redrawn here.
            if (reprint)
                previewControl.PrintDocument(true);
        }
        catch (GLib.GException ex)
        {
            string message;
            // The message depends on whether the GTK error text contains a resource substring,
            // compared without regard to case. Otherwise the message names the configured barcode
            // printer.
            if (ex.Message.IndexOf(ResourceStrings.GetString(-458248528), StringComparison.OrdinalIgnoreCase) >= 0)
                message = string.Format(Translator.GetString(ResourceStrings.GetString(-458248510)), Environment.NewLine);
            else
                message = string.Format(Translator.GetString(ResourceStrings.GetString(-458248590)), BarcodePrinterConfig.Addin.BarcodePrinter);

            MessageError.ShowDialog(message, ErrorSeverity.Error, ex, MessageButtons.OK);
        }
        catch (AccessViolationException ex)
        {
            MessageError.ShowDialog(Translator.GetString(ResourceStrings.GetString(-458248738)), ErrorSeverity.Error, ex, MessageButtons.OK);
        }
    }

    private void OnWindowVisibilityChanged(string itemId, bool visible)
    {
        // The delegate is copied to a local before the null check, so the check and the call use
        // the same handler list.
        EventHandler<WindowVisibilityEventArgs> handler = windowVisibilityChanged;
        if (handler == null)
            return;

        // The item id is the enum name given to AddItem, so Parse recovers the DockableWindow
        // value.
        DockableWindow window = (DockableWindow) Enum.Parse(typeof(DockableWindow), itemId);
        handler(this, new WindowVisibilityEventArgs(window, visible));
    }

    protected override void btnPrint_Clicked(object sender, EventArgs e)
    {
        LicenseConsumer consumer = LicenseConsumer.Current();
        // Printing requires an active license consumer. With none, or an inactive one, only a
        // message is shown.
        if (consumer == null || consumer.Status != LicenseConsumerStatus.Active)
        {
            MessageError.ShowDialog(Translator.GetString(ResourceStrings.GetString(-458251551)));
            return;
        }

        // The margin unit is set to millimetres before the print operation runs. Export does the
        // same.
        printJob.GetSheet().Margins.UnitType = UnitType.Millimeters;
        PrintDocument.Run(PrintOperationAction.Print);
    }

    protected override void btnExport_Clicked(object sender, EventArgs e)
    {
        LicenseConsumer consumer = LicenseConsumer.Current();
        if (consumer == null || consumer.Status != LicenseConsumerStatus.Active)
        {
            MessageError.ShowDialog(Translator.GetString(ResourceStrings.GetString(-458248840)));
            return;
        }

        printJob.GetSheet().Margins.UnitType = UnitType.Millimeters;
        base.btnExport_Clicked(sender, e);
    }

    private void btnEditSale_Clicked(object sender, EventArgs e)
    {
        SalePage page = new SalePage(sale);
        // The sale is replaced and the preview reprinted only if the edit page reports a save.
        // Closing without saving changes nothing.
        page.PageClose += (s, args) =>
        {
            if (page.IsSaved())
            {
                sale = page.GetSale();
                UpdatePreview(true);
            }
        };
        PresentationDomain.MainForm.AddNewPage(page, false);
    }

    private void btnQuickPrintSetups_Clicked(object sender, EventArgs e)
    {
        // Stores the current sheet and label names in the config before the quick-print dialog
        // opens, as OnPageClose does.
        BarcodePrinterConfig.Addin.LastSheet = printJob.GetSheet().Name;
        BarcodePrinterConfig.Addin.LastLabel = printJob.GetLabel().Name;
        using (ChooseEditQuickBarcodePrintSetup dialog = new ChooseEditQuickBarcodePrintSetup(false, null))
            dialog.Run();
    }

    public override void OnSwitchToThisPage()
    {
        base.OnSwitchToThisPage();
        // Reloads the label list on each switch to this page, selecting the last label stored in
        // the config.
        labelSelection.LoadLabels(BarcodePrinterConfig.Addin.LastLabel);
    }

    protected override void OnOrientationChanged()
    {
        // The handler is detached while orientation is written to the sheet. Otherwise the change
        // would fire PrintJob_PropertyChanged and trigger an extra reprint. The refresh here uses
        // UpdatePreview(false).
        printJob.GetSheet().PropertyChanged -= PrintJob_PropertyChanged;
        printJob.GetSheet().PageOrientation = paperOrientation;
        printJob.GetSheet().PropertyChanged += PrintJob_PropertyChanged;
        sheetSettings.SetPaperOrientation(paperOrientation);
        UpdatePreview(false);
    }

    protected override void OnPrinterChanged()
    {
        UpdatePreview(false);
    }

    private GtkFormPrintDocument GetCurrentPrintDocument()
    {
        return PrintDocument;
    }

    /// <summary>
    /// Carries which docked panel changed and its new visibility, read through the Window and
    /// Visible methods.
    /// </summary>
    public sealed class WindowVisibilityEventArgs : EventArgs
    {
        private readonly DockableWindow window;

        private readonly bool visible;

        public WindowVisibilityEventArgs(DockableWindow window, bool visible)
        {
            this.window = window;
            this.visible = visible;
        }

        public DockableWindow Window()
        {
            return window;
        }

        public bool Visible()
        {
            return visible;
        }
    }

    /// <summary>
    /// The member names double as dock item ids.
    /// </summary>
    public enum DockableWindow
    {
        Labels = 0,
        Sheets = 1
    }
}
