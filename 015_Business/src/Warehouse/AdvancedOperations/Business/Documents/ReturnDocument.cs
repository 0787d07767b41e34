/*
 * Builds a receipt from a Return operation in the constructor alone, copying header, partner,
 * location, the net, VAT and gross totals, and the detail lines. It keeps no reference to the
 * operation and does not override localization, so the figures stay as they were filled at
 * construction.
 */
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    public class ReturnDocument : Receipt
    {
        public ReturnDocument()
        {
        }

        public ReturnDocument(Return ret)
        {
            this.FillGeneralProperties(ret);
            this.FillRecipient(ret.PartnerId, false);
            this.FillSupplier(ret.LocationId);
            this.Location = ret.Location2;
            double vat = ret.VAT;
            // The stored Total is treated as gross when VAT is included and as net otherwise, the
            // same split the other receipts use.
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
            // Lines use price flag false, currency id 1 and no localization.
            LoadReceiptDetails(ret.Details.Select(det => new ReceiptDetail(det, false, 1, null, ret.LocationId)));
        }

        public override string Name
        {
            get { return Warehouse.Business.Translator.GetString("Injavnica"); }
        }

        public override string FormName
        {
            get { return "ReturnDocument"; }
        }

        [FormMemberMapping("receiptSubTitle")]
        public override string ReceiptSubTitle
        {
            get { return Warehouse.Business.Translator.GetString("storno injavnice"); }
        }
    }
}
