/*
 * Builds a detail row from a waybill line description.
 */
using Warehouse.Data;
using Warehouse.Component;
using Warehouse.Presentation.Widgets;
using Warehouse.Business.Operations;

sealed class RsGeWaybillItem : PriceInOperationDetail
{
	public RsGeWaybillItem()
	{}

	public RsGeWaybillItem(Warehouse.Sync.Common.RsGe.RsGeWaybillDetailDescription description)
	{
		ItemName = description.ItemName;
		MUnitName = description.ItemUnit;
		quantity = (double)description.Quantity;
		// Price is the total divided by the quantity (30 / 4 gives 7.5); a zero quantity falls
		// back to the listed price.
		PriceIn = (double)(description.Quantity != 0 ? description.Total / description.Quantity : description.Price);
	}
}
