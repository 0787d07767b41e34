/*
 * Prints a write-off operation as a receipt and accepts any Operation<WriteOffDetail>. The
 * constructor fills, in one pass, the header, the supplier from the location, the recipient from
 * the partner, the location, the net, VAT and gross totals, and the lines. There is no
 * localization override, so currency id 1 and no localization are used throughout, and totals are
 * reported at purchase price.
 */
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    public class WriteOffReceipt : Receipt
    {
        public WriteOffReceipt()
        {
        }

        public WriteOffReceipt(Operation<WriteOffDetail> writeOff)
            : base()
        {
            this.FillGeneralProperties(writeOff);
            this.FillSupplier(writeOff.LocationId);
            this.FillRecipient(writeOff.PartnerId, false);
            this.Location = writeOff.Location2;
            double vat = writeOff.VAT;
            // With VAT included, a Total of 240 and VAT of 40 give a net of 200 and a gross of
            // 240. Without it, a Total of 200 plus VAT of 40 gives a gross of 240.
            if (BusinessDomain.AppConfiguration.VATIncluded)
            {
                this.Total = writeOff.Total - vat;
                this.Vat = vat;
                this.TotalPlusVat = writeOff.Total;
            }
            else
            {
                this.Total = writeOff.Total;
                this.Vat = vat;
                this.TotalPlusVat = writeOff.Total + vat;
            }
            // Lines get price flag true, consistent with TotalsPriceType being PurchasePrice.
            LoadReceiptDetails(writeOff.Details.Select(det => new ReceiptDetail(det, true, 1, null, writeOff.LocationId)));
        }

        public override string Name
        {
            get { return Translator.GetString("Storniranje"); }
        }

        public override string FormName
        {
            get { return "WriteOffReceipt"; }
        }

        public override PriceType TotalsPriceType => PriceType.PurchasePrice;

        [FormMemberMapping("receiptSubTitle")]
        public override string ReceiptSubTitle
        {
            get { return Translator.GetString("za cene"); }
        }
    }
}
