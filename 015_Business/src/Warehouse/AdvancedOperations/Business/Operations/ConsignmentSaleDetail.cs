/*
 * Consignment sale line with sign 0 that can be filled from any OperationDetail through Populate.
 * It carries the RemainingConsignedQuantity set by Consignment.LoadConsignment, and its quantity
 * check accepts zero.
 */
namespace Warehouse.AdvancedOperations.Business.Operations {
    using Warehouse.Data;
    using Warehouse.Business.Operations;
    using Warehouse.Business;
    using Warehouse.Business.Entities;

    public class ConsignmentSaleDetail : SaleDetail, IConsignable {

        public ConsignmentSaleDetail() {
            this.sign = 0;
        }

        public ConsignmentSaleDetail(OperationDetail detail, bool fullCopy) : this() {
            this.Populate(detail, fullCopy);
        }

        double remainingConsignedQuantity;
        public double RemainingConsignedQuantity {
            get { return this.remainingConsignedQuantity; }
            set { this.remainingConsignedQuantity = value; }
        }

        protected override bool ValidateQuantityValue() {
            return this.quantity >= 0;
        }
    }
}
