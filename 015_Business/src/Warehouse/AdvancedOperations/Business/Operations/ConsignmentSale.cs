namespace Warehouse.AdvancedOperations.Business.Operations {
    using System;
    using Warehouse.Data;
    using Warehouse.Business.Operations;
    using Warehouse.Business;
    using Warehouse.Business.Entities;
    using Mono.Addins;

    /// <summary>
    /// Output of items from stock because of customer consignment
    /// </summary>
    [Extension("/Warehouse/Business/Operations")]
    public class ConsignmentSale : Sale<ConsignmentSaleDetail>, IAdditionalOperation {

        public ConsignmentSale() {
            this.operationType = OperationType.ConsignmentSale;
        }

        public override bool PricesEditable{
            get { return false; }
        }

        /// <summary>
        /// Get the Sale with the specified Id.
        /// </summary>
        /// <param name="saleId">Id of the Sale.</param>
        /// <returns>Sale having the supplied id or NULL if not found</returns>
        public static ConsignmentSale GetConsignmentSaleById(long saleId) {
            return ConsignmentSale.GetById<ConsignmentSale>(saleId);
        }

        /// <summary>
        /// Get the latest unsaved consignment sale for the specified partner and location or NULL if such a one could not be found.
        /// Together with the passed arguments this method fully identifies the new or modified consignment sale.
        /// </summary>
        /// <param name="pId">Id of the partner.</param>
        /// <param name="lId">Id of the location.</param>
        /// <param name="refDocId">Id of the reference document.</param>
        /// <returns>A new or newly modified consignment sale or NULL if not found</returns>
        public static ConsignmentSale GetPendingConsignmentSale(long pId, long lId, long? refDocId) {
            return ConsignmentSale.GetPending<ConsignmentSale>(pId, lId, refDocId);
        }

        public override Sale GetSale() {
            // Turns the consignment sale into a plain Sale that shares the same receipt.
            Sale s = this.Clone<Sale, SaleDetail>();
            s.Receipt = this.Receipt;
            // Runs backwards so removing zero-quantity lines does not skip entries; the kept lines
            // get sign 0.
            for (int i = s.Details.Count - 1; i >= 0; i--) {
                if (Number.IsZero(s.Details[i].Quantity)) {
                    s.Details.RemoveAt(i);
                } else {
                    s.Details[i].Sign = 0;
                }
            }
            
            return s;
        }

        public OperationType Type {
            get { return this.operationType; }
        }

        public Operation GetByOperationId(long operationId) {
            return GetConsignmentSaleById(operationId);
        }

        public Operation GetPendingOperation(long pId, long lId, long? refDocId) {
            return GetPendingConsignmentSale(pId, lId, refDocId);
        }

        public override void AppendDetail(OperationDetail detail, bool fullCopy) {
            this.details.Add(new ConsignmentSaleDetail(detail, fullCopy));
        }

        /// <summary>
        /// The cancelling flag is always passed as false, so changes are logged as a normal edit.
        /// </summary>
        public override void LogChanges(bool cancellingOperation, bool logNewDetailChanges = true) {
            base.LogChanges(false, logNewDetailChanges);
        }

    }
}
