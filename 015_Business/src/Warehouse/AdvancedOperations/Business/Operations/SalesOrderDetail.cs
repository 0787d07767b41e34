/*
 * Describes a sales order line that moves no stock: it starts with sign None and the default lot,
 * yet reports an outgoing sign for availability warnings.
 */
namespace Warehouse.AdvancedOperations.Business.Operations
{
    using Warehouse.Business.Operations;
    using Warehouse.Business.Entities;
    using static Configuration;
    using Data;

    public class SalesOrderDetail : PriceOutOperationDetail
    {
        public SalesOrderDetail()
        {
            this.sign = (int)MovementType.None;
            this.lotId = Warehouse.Business.Entities.Lot.DefaultId;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the sign and lot defaults are set before
        /// Populate copies from the given detail.
        /// </summary>
        public SalesOrderDetail(OperationDetail detail, bool fullCopy) : this()
        {
            this.Populate(detail, fullCopy);
        }

        public override int SignForAvailabilityWarning
        {
            get
            {
                return (int)MovementType.Out;
            }
        }
    }
}
