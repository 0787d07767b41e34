/*
 * Warranty card line that reuses the receipt detail and republishes two of its fields under
 * warranty form names: the lot becomes the serial number and the note becomes the warranty period.
 */
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Documents;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    public class WarrantyCardDocumentDetail : ReceiptDetail
    {
        public WarrantyCardDocumentDetail()
        {
        }

        /// <summary>
        /// The location id passed to the base detail is fixed at -1.
        /// </summary>
        public WarrantyCardDocumentDetail(WarrantyCardDetail detail, bool usePriceIn, long currencyId, string localization)
            : base(detail, usePriceIn, currencyId, localization, -1)
        {
        }

        [FormMemberMapping("WarrantySerialNumber")]
        public string WarrantySerialNumber
        {
            get { return Lot; }
        }

        [FormMemberMapping("WarrantyPeriod")]
        public string WarrantyPeriod
        {
            get { return Note; }
        }
    }
}
