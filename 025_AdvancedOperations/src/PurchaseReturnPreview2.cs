/*
 * A preview panel for purchase return operations, registered as an add-in at the preview extension
 * path. The constructor shows an empty preview by passing null. LoadOperation takes the purchase
 * return out of a credit note document and runs the same refresh of partner, location, user,
 * totals, grid columns and bound rows, in that order.
 */
using Gtk;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation.OS;
using Warehouse.Presentation.Preview;
using Table = Gtk.Table;

[Extension(Path = "/Warehouse/Presentation/PreviewOperation")]
internal sealed class PurchaseReturnPreview2 : PreviewOperation<PurchaseReturn, PurchaseReturnDetail>, IAdditionalPreviewOperation
{
  /// <summary>
  /// Initializes new instance of the purchase return preview class
  /// </summary>
  public PurchaseReturnPreview2()
  {
    UpdatePurchaseReturnPreview();
  }

  private void UpdatePurchaseReturnPreview()
  {
    UpdatePurchaseReturnPreview(null);
  }

  public override void LoadOperation(object po)
  {
    // A null document gives a null operation and so an empty preview. Any object other than a
    // CreditNoteDocument throws at the cast.
    UpdatePurchaseReturnPreview(((CreditNoteDocument)po)?.GetOperation<PurchaseReturn, PurchaseReturnDetail>());
  }

  private void UpdatePurchaseReturnPreview(PurchaseReturn item)
  {
    operation = item;
    SetPartner();
    SetLocation();
    SetUser();
    SetOperationTotalAndEditMode();
    InitializeGrid();
    BindGrid();
  }

  protected override void InitializePurchasePriceColumn(ColumnController reps)
  {
    // No column initialization
  }

  public OperationType OperationType => OperationType.Any;
}
