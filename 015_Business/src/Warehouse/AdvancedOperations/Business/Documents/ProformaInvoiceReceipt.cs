/*
 * Builds a receipt document from a ProformaInvoice. The constructor stores the invoice and loads
 * it with currency id 1 and no localization. SetLocalizationInternal applies the new currency to
 * the invoice and reloads it, rebuilding the header, totals and rows. Unlike the offer and
 * purchase order receipts, the recipient is filled with an extra true argument and the short
 * document name is overridden.
 */
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    /// <summary>
    /// Represents proforma invoice receipt document
    /// </summary>
    public class ProformaInvoiceReceipt : Receipt
    {
        /// <summary>
        /// Null after the parameterless constructor; SetLocalizationInternal reads it.
        /// </summary>
        private readonly ProformaInvoice invoice;

        /// <summary>
        /// Instantiates a new <see cref="ProformaInvoiceReceipt"/> object
        /// </summary>
        public ProformaInvoiceReceipt()
        {
        }

        /// <summary>
        /// Instantiates a new <see cref="ProformaInvoiceReceipt"/> object
        /// </summary>
        /// <param name="invoice">Proforma invoice to create receipt for</param>
        public ProformaInvoiceReceipt(ProformaInvoice invoice) : this()
        {
            this.invoice = invoice;
            // Currency id 1 and a null localization are the values used for the first load.
            LoadProformaInvoice(invoice, 1, null);
        }

        /// <summary>
        /// Gets receipt title
        /// </summary>
        [FormMemberMapping("receiptTitle", FormMemberType.Constant)]
        public override string ReceiptTitle
        {
            get
            {
                return Translator.GetString("proformaInvoiceReceipt");
            }
        }

        /// <inheritdoc/>
        public override string Name
        {
            get { return Translator.GetString("proformaInvoiceReceipt"); }
        }

        /// <inheritdoc/>
        public override string FormName
        {
            get { return "proformaReceipt"; }
        }

        /// <inheritdoc/>
        public override bool IsLocalizeable
        {
            get { return true; }
        }

        /// <inheritdoc/>
        protected override string ShortDocumentName
        {
            // Uses the two-argument Translator.GetString overload with these two keys.
            get { return Translator.GetString("proforma","proformaInt"); }
        }

        /// <inheritdoc/>
        protected override void SetLocalizationInternal(long currencyId, double currencyRate, string localization)
        {
            // Base state is updated first; the invoice is then converted and the whole receipt is
            // rebuilt from it.
            base.SetLocalizationInternal(currencyId, currencyRate, localization);

            invoice.SetCurrency(currencyId, currencyRate);

            LoadProformaInvoice(invoice, currencyId, localization);
        }

        private void LoadProformaInvoice(ProformaInvoice invoice, long currencyId, string localization)
        {
            FillGeneralProperties(invoice);
            // The extra true argument is passed only by this receipt among the receipts shown.
            FillRecipient(invoice.PartnerId, true);
            FillSupplier(invoice.LocationId);
            Location = invoice.Location2;

            double vat = invoice.VAT;

            // Example with Total 120 and VAT 20: included gives Total 100, Vat 20, TotalPlusVat
            // 120; not included gives Total 120, Vat 20, TotalPlusVat 140.
            if (BusinessDomain.AppConfiguration.VATIncluded)
            {
                Total = invoice.Total - vat;
                Vat = vat;
                TotalPlusVat = invoice.Total;
            }
            else
            {
                Total = invoice.Total;
                Vat = vat;
                TotalPlusVat = invoice.Total + vat;
            }

            // Each detail becomes a ReceiptDetail with false as the second argument and the
            // invoice's location id.
            LoadReceiptDetails(invoice.Details.Select(x => new ReceiptDetail(x, false, currencyId, localization, invoice.LocationId)));
        }
    }
}
