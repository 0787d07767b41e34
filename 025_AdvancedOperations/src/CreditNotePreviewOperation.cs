/*
 * Plugs into the preview pane as an extension and shows a credit note with its partner, location,
 * user, total and detail grid. The constructor runs the load sequence with null, so the preview
 * starts out empty. LoadOperation runs the same sequence again for each credit note passed in. The
 * purchase price column is never added, because its initializer is overridden to do nothing.
 */
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Preview;
using Mono.Addins;

[Extension("/Warehouse/Presentation/PreviewOperation")]
internal sealed class CreditNotePreviewOperation : PreviewOperation<CreditNote, CreditNoteDetail>, IAdditionalPreviewOperation
{
    public CreditNotePreviewOperation()
    {
        InitializeComponents();
    }

    private void InitializeComponents()
    {
        LoadOperationInternal(null);
    }

    public override void LoadOperation(object o)
    {
        // A null argument passes the cast and clears the preview. An object of any other type
        // throws InvalidCastException.
        LoadOperationInternal((CreditNote)o);
    }

    private void LoadOperationInternal(CreditNote o)
    {
        operation = o;

        SetPartner();
        SetLocation();
        SetUser();

        SetOperationTotalAndEditMode();

        InitializeGrid();
        BindGrid();
    }

    protected override void InitializePurchasePriceColumn(Warehouse.Component.ListView.ColumnController o)
    {
    }

    public OperationType OperationType
    {
        get
        {
            return OperationType.CreditNote;
        }
    }
}
