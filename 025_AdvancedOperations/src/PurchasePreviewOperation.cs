/*
 * Previews a purchase and is registered as an add-in extension under the preview-operation path.
 * An invoice loads the purchase it holds, and any other source loads null. Loading stores the
 * purchase and then refreshes the partner, location, user, totals and grid in that order.
 */
using System.Linq;
using Mono.Addins;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;

#nullable disable

[Extension("/Warehouse/Presentation/PreviewOperation")]
internal sealed class PurchasePreviewOperation :
  PreviewOperation<Purchase, PurchaseDetail>,
  IAdditionalPreviewOperation
{
  public PurchasePreviewOperation()
  {
    // A new instance starts with a null purchase, using the same path as any other load.
    this.InitializeEmpty();
  }

  private void InitializeEmpty() => this.LoadPurchase((Purchase) null);

  public override void LoadOperation(object source)
  {
    Purchase purchase;
    // Any source that is not an Invoice, null included, loads a null purchase.
    if (!(source is Invoice invoice))
    {
      purchase = (Purchase) null;
    }
    else
    {
      purchase = invoice.GetOperation<Purchase, PurchaseDetail>();
    }
    this.LoadPurchase(purchase);
  }

  private void LoadPurchase(Purchase purchase)
  {
    // The operation is assigned before the setters and the grid steps that follow.
    this.operation = purchase;
    this.SetPartner();
    this.SetLocation();
    this.SetUser();
    this.SetOperationTotalAndEditMode();
    this.InitializeGrid();
    this.BindGrid();
  }

  /// <summary>
  /// Left empty, so the sale-price column gets no setup here.
  /// </summary>
  protected override void InitializeSalePriceColumn(ColumnController column)
  {
  }

  /// <summary>
  /// Reports PurchaseReturn as its operation type.
  /// </summary>
  public OperationType OperationType => OperationType.PurchaseReturn;
}
