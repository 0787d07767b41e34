/*
 * Builds a waybill operation in memory from a waybill description. The buyer becomes the partner
 * name, each description detail becomes a price-out detail, and the details are marked as loaded
 * at once.
 */
using System.Linq;
using Warehouse.Data.DataBinding;
using Warehouse.Sync.Common.RsGe;

internal sealed class WaybillOperation : Warehouse.Business.Operations.Operation<WaybillPriceOutDetail> {
    public WaybillOperation() {
    }

    public WaybillOperation(RsGeWaybillDescription waybillDescription) {
        this.partnerName = waybillDescription.BuyerName;
        // A null or empty detail array yields an empty list, never a null one.
        if(waybillDescription.Details != null && waybillDescription.Details.Length > 0) {
            details = new BindList<WaybillPriceOutDetail>(waybillDescription.Details.Select(detail => new WaybillPriceOutDetail(detail)));
        } else {
            details = new BindList<WaybillPriceOutDetail>();
        }
        detailsLoaded = true;
    }

    /// <summary>
    /// The description constructor already fills the details, so there is nothing left to load
    /// here.
    /// </summary>
    protected override void LoadDetailsInternal(bool throwEx) {
        // This operation details are already loaded
    }
}
