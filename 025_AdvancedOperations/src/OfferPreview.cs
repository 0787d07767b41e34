/*
 * Add-in preview for Offer operations built on the generic preview base. The constructor builds an
 * empty preview by passing null. LoadOperation casts its argument to Offer, which throws for any
 * other type, and then rebuilds the preview. The rebuild stores the offer, fills partner,
 * location, user, totals and edit mode, then sets up and binds the grid.
 */
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Widgets;


[Extension("/Warehouse/Presentation/PreviewOperation")]
sealed class OfferPreview : PreviewOperation<Offer, OfferDetail>, IAdditionalPreviewOperation
{
    public OfferPreview() : base()
    {
        OfferPreviewOperation ();
    }
    void OfferPreviewOperation ()
	{
		FormOperation (null);
	}

    public override void LoadOperation(object operationObject)
    {
        FormOperation((Offer)operationObject);
    }

    void FormOperation(Offer offer)
    {
        this.operation = offer;
        
		SetPartner();
		SetLocation();
		SetUser();
		SetOperationTotalAndEditMode();
        InitializeGrid();
        BindGrid();
    }

    /// <summary>
    /// Has no body, so no purchase-price column setup runs for offers.
    /// </summary>
    protected override void InitializePurchasePriceColumn(ColumnController column)
    {
    }

    /// <summary>
    /// Identifies this preview to callers of IAdditionalPreviewOperation as the one for offers.
    /// </summary>
    public OperationType OperationType
    {
        get { return OperationType.Offer; }
    }
}
