using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Presentation.Preview;
using Warehouse.Sync.Common.RsGe;
using RsGeWaybillDescription = Warehouse.Sync.Common.RsGe.RsGeWaybillDescription;

internal sealed class WaybillPreviewOperation : WaybillPreviewBase<WaybillOperation2, RsGeWaybillItem>
{
	protected override void LoadWaybillOperation (RsGeWaybillDescription ws_operation)
	{
		// A null waybill clears the operation; otherwise details are ensured before wrapping.
		operation = (ws_operation == null ? null : new WaybillOperation2 (EnsureDetails (ws_operation, true)));
	}
	/// <summary>
	/// Left empty, so the sale price column keeps its default setup.
	/// </summary>
	protected override void InitializeSalePriceColumn (ColumnController salePriceColumn)
	{
	}
}
