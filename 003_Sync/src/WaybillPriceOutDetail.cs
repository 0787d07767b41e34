/*
 * Price-out detail created from one waybill line, copying its name, unit and quantity.
 */
using Warehouse.Business.Operations;
using Warehouse.Data.DataBinding;
using Warehouse.Sync.Common.RsGe;
using RsGeWaybillDescription = Warehouse.Sync.Common.RsGe.RsGeWaybillDescription;
using RsGeWaybillDetailDescription = Warehouse.Sync.Common.RsGe.RsGeWaybillDetailDescription;

internal sealed class WaybillPriceOutDetail : PriceOutOperationDetail
{
	public WaybillPriceOutDetail ()
	{
	}
	public WaybillPriceOutDetail (RsGeWaybillDetailDescription descriptor)
	{
		ItemName = descriptor.ItemName;
		MUnitName = descriptor.ItemUnit;
		quantity = (double)descriptor.Quantity;
		// The price is total divided by quantity; for example 25 / 4 = 6.25. A zero quantity falls
		// back to the line's Price, which avoids a division by zero.
		PriceOut = (double)(descriptor.Quantity != 0 ? descriptor.Total / descriptor.Quantity : descriptor.Price);
	}
}
