/*
 * Plugs into the preview pane as an extension and shows a promotion with its user and detail grid.
 * Unlike other previews it sets no partner or location. Its SetOperationTotal override hides both
 * total labels instead of filling them, and no purchase price column is added. The constructor
 * loads null, so the preview starts out empty.
 */
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Preview;
using Mono.Addins;

[Extension("/Warehouse/Presentation/PreviewOperation")]
internal sealed class PromotionPreviewOperation : PreviewOperation<Promotion, PromotionDetail>, IAdditionalPreviewOperation {
	public PromotionPreviewOperation() {			
		InitializeComponents();
	}
	
	private void InitializeComponents() {
		LoadOperationInternal(null);
	}
	
	public override void LoadOperation(object o) {
		LoadOperationInternal((Promotion)o);
	}
	
	private void LoadOperationInternal(Promotion o) {
		operation = o;

		SetUser();
		
		SetOperationTotalAndEditMode();
		
		InitializeGrid();
		BindGrid();
	}

	/// <summary>
	/// Hides the big total and its caption, whatever operation is passed in.
	/// </summary>
	protected override void SetOperationTotal(Operation o) {
		lblBigTotalValue.Hide();
		lblBigTotal.Hide();
	}

	protected override void InitializePurchasePriceColumn(ColumnController o) {
	}

	public OperationType OperationType {
		get {
			return OperationType.Promotion;
		}
	}
}
