/*
 * Describes a write-off line that takes stock out, works with saved lots and chooses between
 * purchase and retail pricing.
 */
namespace Warehouse.AdvancedOperations.Business.Operations
{
    using Warehouse.Business.Operations;
    using Warehouse.Business;
    using Warehouse.Business.Entities;
    using static Configuration;
    using Data;

    public class WriteOffDetail : PriceInOperationDetail
    {
        public WriteOffDetail()
        {
            this.sign = (int) MovementType.Out;
            // With lot management on, the line starts with the no-lot id; otherwise it starts with
            // the default lot.
            this.lotId = BusinessDomain.AppConfiguration.ItemsManagementUseLots ? Warehouse.Business.Entities.Lot.NoLotId : Warehouse.Business.Entities.Lot.DefaultId;
        }

        public override bool UsesSavedLots
        {
            get
            {
                return true;
            }
        }

        public override bool GetUsePriceIn()
        {
            // When usePriceIn is unset, the purchase price is used unless the logged-in user's
            // purchase prices are hidden.
            return this.usePriceIn ?? !BusinessDomain.LoggedInUser.HideItemsPurchasePrice;
        }
    }
}
