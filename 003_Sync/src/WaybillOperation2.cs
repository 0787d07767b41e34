/*
 * Read-only waybill operation built from a waybill description. The constructor fills the details
 * and marks them loaded, and the reload hook does nothing, so the details come only from that
 * description.
 */
using System.Linq;
using Warehouse.Business.Operations;
using Warehouse.Data.DataBinding;
using Warehouse.Sync.Common.RsGe;
using RsGeWaybillDetailDescription = Warehouse.Sync.Common.RsGe.RsGeWaybillDetailDescription;

internal sealed class WaybillOperation2 : Operation<RsGeWaybillItem>
{
	public WaybillOperation2 ()
	{
	}
	public WaybillOperation2 (Warehouse.Sync.Common.RsGe.RsGeWaybillDescription waybill)
	{
		partnerName = waybill.SellerName;
		// A null or empty detail array gives an empty list, never null.
		if (waybill.Details != null && waybill.Details.Length > 0) {
			this.details = new BindList<RsGeWaybillItem> (waybill.Details.Select ((RsGeWaybillDetailDescription description) => new RsGeWaybillItem (description)));
		} else {
			this.details = new BindList<RsGeWaybillItem> ();
		}
		detailsLoaded = true;
	}
	protected override void LoadDetailsInternal (bool forceReload)
	{
	}
}
