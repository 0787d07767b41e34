/*
 * Represents one line of a debit note, created empty or copied from another operation detail.
 */
using Warehouse.Business;
using Warehouse.Business.Operations;

namespace Warehouse.AdvancedOperations.Business.Operations
{
    public class DebitNoteDetail : PriceOutOperationDetail
    {
        public DebitNoteDetail()
        {
            // Sign and lot id (-1 with lots on, else 1) are set before the copying constructor's
            // Populate runs.
            sign = -1;
            lotId = BusinessDomain.AppConfiguration.ItemsManagementUseLots ? -1 : 1;
        }

        public DebitNoteDetail(OperationDetail detail, bool fullCopy)
            : this()
            => this.Populate(detail, fullCopy);

        public override bool UsesSavedLots => true;
    }
}
