/*
 * Adapts the generic operation chooser to proforma invoices. It supplies the title, icons, help
 * page, permission key, invalidation prompts and preview widget, and it loads entities with the
 * base filter. Preview visibility is read from and written to the add-in configuration, so it
 * persists between openings. The saved query state key embeds the choice type, so each choice type
 * keeps its own state.
 */
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;

internal sealed class ProformaInvoiceChooser : ChooseOperation<ProformaInvoice>
{
    public ProformaInvoiceChooser(DocumentChoiceType choiceType)
        : base(choiceType, OperationType.ProformaInvoice)
    {
    }

    public override string HelpFile => "sales.html#select_a_proforma_invoice";

    public override string EditPermissionKey => OperationType.ProformaInvoice.GetKeyword();

    protected override string GetQueryStateKey(DocumentChoiceType type) => $"Dialog{type}ShowProformaInvoices";

    protected override Gtk.Image GetSmallIcon() => FormHelper.LoadLocalImage("Icons.Invoices.16x16.png");

    protected override Gtk.Image GetIcon() => FormHelper.LoadLocalImage("Icons.Invoices.32x32.png");

    protected override void InitializeFormStrings()
    {
        // The base strings are set first so this specific title replaces the generic one.
        base.InitializeFormStrings();
        dlgChoose.Title = Translator.GetString("Proforma Invoice Selection");
    }

    protected override void GetEntities()
    {
        // The list is assigned before the base call, and PartnerName is added to the filter
        // properties after it, so typed search text also matches partner names.
        entities = ProformaInvoice.GetAll(GetFilter());
        base.GetEntities();
        entities.FilterProperties.Add(nameof(ProformaInvoice.PartnerName));
    }

    protected override void AddPartnerColumn(ColumnController cc)
    {
        // The column shows and sorts by PartnerName and is kept at least 70 wide.
        cc.Add(new Column(Translator.GetString("Business Partner"), nameof(ProformaInvoice.PartnerName), 0.2, nameof(ProformaInvoice.PartnerName)) { MinWidth = 70 });
    }

    protected override void btnOK_Clicked(object sender, System.EventArgs e)
    {
        // Pressing OK with no row selected does nothing, and the base handler is skipped.
        if (SelectedItem is null)
        {
            return;
        }

        base.btnOK_Clicked(sender, e);
    }

    protected override string GetAnnulTitle() => Translator.GetString("Invalidate Proforma Invoice");

    protected override string GetAnnulQuestion() => Translator.GetString("Do you really wish to invalidate the selected Proforma Invoice? The invalidated documents cannot be activated again! This action could not be undone.");

    protected override string GetAnnulMultipleTitle() => Translator.GetString("Invalidate Multiple Proforma Invoices");

    /// <summary>
    /// The count fills {0}, so 3 gives "...Proforma Invoices (3)?".
    /// </summary>
    protected override string GetAnnulMultipleQuestion(int count) => string.Format(Translator.GetString("Do you really wish to invalidate the selected Proforma Invoices ({0})? The invalidated documents cannot be activated again! This action could not be undone."), count);

    /// <summary>
    /// The getter and setter share one configuration property, so toggling the preview is
    /// remembered.
    /// </summary>
    protected override bool GetPreviewVisible() => Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowProformaInvoicesPreview;

    protected override void SetPreviewVisible(bool value) => Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowProformaInvoicesPreview = value;

    protected override PreviewOperation GetPreviewWidget() => new ProformaInvoicePreview();
}
