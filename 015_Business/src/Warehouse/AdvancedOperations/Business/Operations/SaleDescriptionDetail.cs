/*
 * Extends a sale line with the kind of stock change read from the StockChangeType column; the
 * value is nullable, so rows without one give null, and it is left out of JSON output.
 */
namespace Warehouse.AdvancedOperations.Business.Operations
{
    using Warehouse.Business.Operations;
    using Newtonsoft.Json;
    using Warehouse.Data;

    public class SaleDescriptionDetail : SaleDetail
    {
        private OperationType? operationType;

        public SaleDescriptionDetail()
        {
        }

        [DbColumn(DataField.StockChangeType, true), JsonIgnore]
        public OperationType? OperationType
        {
            get
            {
                return this.operationType;
            }
            set
            {
                this.operationType = value;
            }
        }
    }
}
