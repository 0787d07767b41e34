/*
 * Describes a warranty card line that reuses base fields: the serial number is kept in Lot and the
 * period in Note.
 */
namespace Warehouse.AdvancedOperations.Business.Operations
{
    using Warehouse.Business.Operations;

    public class WarrantyCardDetail : PriceOutOperationDetail
    {
        public WarrantyCardDetail()
        {
            // Only the parameterless constructor sets an empty Lot; the copying constructor gets
            // its value from Populate.
            this.Lot = string.Empty;
        }

        public WarrantyCardDetail(OperationDetail saleDetail, bool fullCopy)
        {
            this.Populate(saleDetail, fullCopy);
        }

        public string WarrantySerialNumber
        {
            get
            {
                return this.Lot;
            }
            set
            {
                this.Lot = value;
            }
        }

        public string Period
        {
            get
            {
                return this.Note;
            }
            set
            {
                this.Note = value;
            }
        }

        protected override void Populate(OperationDetail detail, bool fullCopy)
        {
            base.Populate(detail, fullCopy);

            var warrantyCardDetail = detail as WarrantyCardDetail;

            // Copying from another warranty line keeps its warranty serial number; copying from
            // any other detail, such as a sale line with serial "SN7", takes "SN7" from its
            // SerialNumber.
            this.WarrantySerialNumber = warrantyCardDetail != null ? warrantyCardDetail.WarrantySerialNumber : detail.SerialNumber;
        }
    }
}
