/*
 * Turns a SalesOrder into a printable receipt. The constructor stores the order and fills the
 * fields via FillObjects. SetLocalizationInternal re-prices the stored order in the requested
 * currency and calls FillObjects again, so the header, totals and every detail line are
 * regenerated rather than patched. The form title and the document name come from the same
 * translation key.
 */
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    public class SalesOrderReceipt : Receipt
    {
        /// <summary>
        /// Kept so that localization can refill the document from it; only the order-taking
        /// constructor assigns it.
        /// </summary>
        private readonly SalesOrder salesOrder;

        public SalesOrderReceipt()
        {
        }

        public SalesOrderReceipt(SalesOrder order)
            : this()
        {
            this.salesOrder = order;
            this.FillObjects(order, 1, null);
        }

        [FormMemberMapping("receiptTitle")]
        public override string ReceiptTitle
        {
            get { return Warehouse.Business.Translator.GetString("Porudzbenica kupca"); }
        }

        public override string Name
        {
            get { return Warehouse.Business.Translator.GetString("Porudzbenica kupca"); }
        }

        public override string FormName
        {
            get { return "SalesOrderReceipt"; }
        }

        public override bool IsLocalizeable => true;

        protected override void SetLocalizationInternal(long currencyId, double currencyRate, string localization)
        {
            base.SetLocalizationInternal(currencyId, currencyRate, localization);
            // SetCurrency runs first so that the Total, VAT and details read by FillObjects are
            // already in the new currency.
            salesOrder.SetCurrency(currencyId, currencyRate);
            FillObjects(salesOrder, currencyId, localization);
        }

        private void FillObjects(SalesOrder order, long currencyId, string localization)
        {
            this.FillGeneralProperties(order);
            this.FillRecipient(order.PartnerId, false);
            this.FillSupplier(order.LocationId);
            this.Location = order.Location2;

            double vat = order.VAT;
            // VATIncluded decides whether order.Total is gross, in which case VAT is subtracted
            // for the net Total, or net, in which case VAT is added for TotalPlusVat.
            if (BusinessDomain.AppConfiguration.VATIncluded)
            {
                this.Total = order.Total - vat;
                this.Vat = vat;
                this.TotalPlusVat = order.Total;
            }
            else
            {
                this.Total = order.Total;
                this.Vat = vat;
                this.TotalPlusVat = order.Total + vat;
            }
            // Each order line is wrapped with the same currency and localization and with the
            // order's location id.
            LoadReceiptDetails(order.Details.Select(det => new ReceiptDetail(det, false, currencyId, localization, order.LocationId)));
        }
    }
}
