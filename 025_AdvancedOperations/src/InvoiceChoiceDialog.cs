using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;

/// <summary>The chooser of the issued invoices (of sales): to edit one, reprint or annul them. InvoiceChoiceDialog2 lists the received ones.</summary>
sealed class InvoiceChoiceDialog : DocumentChoiceDialog
{
    public InvoiceChoiceDialog(DocumentChoiceType choiceType) : base(choiceType)
    {
    }

    public override string EditPermissionKey => OperationType.Sale.GetKeyword();

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        dlgChoose.Title = Translator.GetString(choiceType == DocumentChoiceType.Print ? "Print Invoices" : "Issued Invoices");
    }

    protected override PreviewOperation GetPreviewWidget() => new SalePreviewOperation();

    protected override void GetEntities()
    {
        entities = Invoice.GetAllIssued(GetFilter());
        entities.FilterProperties.Add("NumberString");
        entities.FilterProperties.Add("RecipientName");
        ((ISortable)entities).Sort("NumberString", SortDirection.Descending);
    }

    protected override void AnnulOperation(Invoice invoice)
    {
        invoice.Annul();
    }
}
