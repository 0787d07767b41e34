/*
 * Builds a printable receipt from a PurchaseReturn operation. The constructor keeps the operation
 * and copies its header, partner, location, totals and detail lines into the receipt fields
 * through FillObjects. The document reports itself as localizable, so SetLocalizationInternal
 * later switches the stored operation to the chosen currency and reruns FillObjects, rebuilding
 * every field in that currency.
 */
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    public class PurchaseReturnDocument : Receipt
    {
        private readonly PurchaseReturn purchaseReturn;

        public PurchaseReturnDocument()
        {
        }

        /// <summary>
        /// The values 1 and null are the starting currency id and localization given to FillObjects
        /// before any localization is applied.
        /// </summary>
        public PurchaseReturnDocument(PurchaseReturn ret) : this()
        {
            purchaseReturn = ret;
            FillObjects(ret, 1, null);
        }

        public override string Name
        {
            get { return Translator.GetString("Devizna primka"); }
        }

        public override string FormName
        {
            get { return "PurchaseReturnDocument"; }
        }

        [FormMemberMapping("receiptSubTitle")]
        public override string ReceiptSubTitle
        {
            get { return Translator.GetString("primka nabavne storne"); }
        }

        public override bool IsLocalizeable => true;

        protected override void SetLocalizationInternal(long currencyId, double currencyRate, string localization)
        {
            base.SetLocalizationInternal(currencyId, currencyRate, localization);
            // The currency must be set on the operation before refilling, because FillObjects
            // reads Total, VAT and the details straight from it.
            purchaseReturn.SetCurrency(currencyId, currencyRate);
            FillObjects(purchaseReturn, currencyId, localization);
        }

        private void FillObjects(PurchaseReturn ret, long currencyId, string localization)
        {
            this.FillGeneralProperties(ret);
            this.FillRecipient(ret.PartnerId, false);
            this.FillSupplier(ret.LocationId);
            this.Location = ret.Location2;
            double vat = ret.VAT;
            // Total always ends up net and TotalPlusVat gross. With VAT included, a Total of 120
            // and VAT of 20 give 100 and 120. Otherwise, a Total of 100 and VAT of 20 also give
            // 100 and 120.
            if (BusinessDomain.AppConfiguration.VATIncluded)
            {
                this.Total = ret.Total - vat;
                this.Vat = vat;
                this.TotalPlusVat = ret.Total;
            }
            else
            {
                this.Total = ret.Total;
                this.Vat = vat;
                this.TotalPlusVat = ret.Total + vat;
            }
            // Lines receive true as their price flag, while the sales order and return documents
            // pass false.
            LoadReceiptDetails(ret.Details.Select(det => new ReceiptDetail(det, true, currencyId, localization, ret.LocationId)));
        }
    }
}
