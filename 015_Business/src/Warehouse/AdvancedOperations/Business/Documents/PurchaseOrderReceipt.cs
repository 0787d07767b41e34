/*
 * Builds a receipt document from a PurchaseOrder. The constructor stores the order and loads it
 * with currency id 1 and no localization. SetLocalizationInternal applies the new currency to the
 * order and reloads it, rebuilding the header, totals and rows. It matches the offer receipt
 * except that its detail rows are created with true as the second argument.
 */
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    /// <summary>
    /// Represents purchase order receipt document
    /// </summary>
    public class PurchaseOrderReceipt : Receipt
    {
        /// <summary>
        /// Null after the parameterless constructor; SetLocalizationInternal reads it.
        /// </summary>
        private readonly PurchaseOrder order;

        /// <summary>
        /// Instantiates a new <see cref="PurchaseOrderReceipt"/> object
        /// </summary>
        public PurchaseOrderReceipt()
        {
        }

        /// <summary>
        /// Instantiates a new <see cref="PurchaseOrderReceipt"/> object
        /// </summary>
        /// <param name="order">Purchase order to create receipt for</param>
        public PurchaseOrderReceipt(PurchaseOrder order) : this()
        {
            this.order = order;
            // Currency id 1 and a null localization are the values used for the first load.
            LoadPurchaseOrder(order, 1, null);
        }

        /// <summary>
        /// Gets receipt title
        /// </summary>
        [FormMemberMapping("receiptTitle", FormMemberType.Constant)]
        public override string ReceiptTitle
        {
            get
            {
                return Translator.GetString("purchaseOrderReceiptTitle");
            }
        }

        /// <inheritdoc/>
        public override string Name
        {
            get { return Translator.GetString("purchaseOrderReceiptTitle"); }
        }

        /// <inheritdoc/>
        public override string FormName
        {
            get { return "orderReceipt"; }
        }

        /// <inheritdoc/>
        public override bool IsLocalizeable
        {
            get { return true; }
        }

        /// <inheritdoc/>
        protected override void SetLocalizationInternal(long currencyId, double currencyRate, string localization)
        {
            base.SetLocalizationInternal(currencyId, currencyRate, localization);

            order.SetCurrency(currencyId, currencyRate);

            LoadPurchaseOrder(order, currencyId, localization);
        }

        private void LoadPurchaseOrder(PurchaseOrder order, long currencyId, string localization)
        {
            FillGeneralProperties(order);
            FillRecipient(order.PartnerId);
            FillSupplier(order.LocationId);
            Location = order.Location2;

            double vat = order.VAT;

            // Example with Total 120 and VAT 20: included gives Total 100, Vat 20, TotalPlusVat
            // 120; not included gives Total 120, Vat 20, TotalPlusVat 140.
            if (BusinessDomain.AppConfiguration.VATIncluded)
            {
                Total = order.Total - vat;
                Vat = vat;
                TotalPlusVat = order.Total;
            }
            else
            {
                Total = order.Total;
                Vat = vat;
                TotalPlusVat = order.Total + vat;
            }

            // Unlike the other receipts, each ReceiptDetail here gets true as its second argument.
            LoadReceiptDetails(order.Details.Select(x => new ReceiptDetail(x, true, currencyId, localization, order.LocationId)));
        }
    }
}
