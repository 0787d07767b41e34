/*
 * Adapts a priced sale detail for warranty cards, storing the warranty serial number in Lot and
 * the warranty period in Note.
 */
using Warehouse.Business.Operations;

namespace Warehouse.AdvancedOperations.Operations
{
    public class WarrantyCardDetail : PriceOutOperationDetail
    { 
        public WarrantyCardDetail () {
            base.Lot = string.Empty;
        }
        
        /// <summary>
        /// Copies its fields from another detail through the overridden Populate.
        /// </summary>
        public WarrantyCardDetail (OperationDetail saleDetail) {
        	Populate (saleDetail);
        }
        
        public string WarrantySerialNumber {
            get { return this.Lot; }
            set { this.Lot = value; }
        }
        
        public string Period {
            get { return this.Note; }
            set { this.Note = value; }
        }

        protected override void Populate (OperationDetail detail, params string[] skipFields) {
            base.Populate (detail, skipFields);
            var wcDetail = detail as WarrantyCardDetail;
            // A source that is itself a warranty card detail passes on its warranty serial; any
            // other detail passes on its SerialNumber.
            this.WarrantySerialNumber = wcDetail != null ? wcDetail.WarrantySerialNumber : detail.SerialNumber;
        }
    }
}
