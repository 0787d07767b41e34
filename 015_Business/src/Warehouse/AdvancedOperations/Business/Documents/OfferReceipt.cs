/*
 * Builds a receipt document from an Offer. The constructor stores the offer and loads it with
 * currency id 1 and no localization. SetLocalizationInternal applies the new currency to the offer
 * and reloads it, so the header, totals and detail rows are rebuilt in that currency and
 * localization.
 */
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    /// <summary>
    /// Represents offer receipt document
    /// </summary>
    public class OfferReceipt : Receipt
    {
        /// <summary>
        /// Null after the parameterless constructor; SetLocalizationInternal reads it.
        /// </summary>
        private readonly Offer offer;

        /// <summary>
        /// Instantiates a new <see cref="OfferReceipt"/> object
        /// </summary>
        public OfferReceipt()
        {
        }

        /// <summary>
        /// Instantiates a new <see cref="OfferReceipt"/> object
        /// </summary>
        /// <param name="offer">Offer to create receipt for</param>
        public OfferReceipt(Offer offer) : this()
        {
            this.offer = offer;
            // Currency id 1 and a null localization are the values used for the first load.
            LoadOffer(offer, 1, null);
        }

        /// <summary>
        /// Gets receipt title
        /// </summary>
        [FormMemberMapping("receiptTitle", FormMemberType.Constant)]
        public override string ReceiptTitle
        {
            get
            {
                return Translator.GetString("offerReceipt");
            }
        }

        /// <inheritdoc/>
        public override string Name
        {
            get { return Translator.GetString("offerReceipt"); }
        }

        /// <inheritdoc/>
        public override string FormName
        {
            get { return "offerReceipt"; }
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

            offer.SetCurrency(currencyId, currencyRate);

            LoadOffer(offer, currencyId, localization);
        }

        private void LoadOffer(Offer offer, long currencyId, string localization)
        {
            FillGeneralProperties(offer);
            FillRecipient(offer.PartnerId);
            FillSupplier(offer.LocationId);
            Location = offer.Location2;

            double vat = offer.VAT;

            // Splits totals by whether offer prices include VAT. Example with Total 120 and VAT
            // 20: included gives Total 100, Vat 20, TotalPlusVat 120; not included gives Total
            // 120, Vat 20, TotalPlusVat 140.
            if (BusinessDomain.AppConfiguration.VATIncluded)
            {
                Total = offer.Total - vat;
                Vat = vat;
                TotalPlusVat = offer.Total;
            }
            else
            {
                Total = offer.Total;
                Vat = vat;
                TotalPlusVat = offer.Total + vat;
            }

            // Each offer detail becomes a ReceiptDetail with false as the second argument, where
            // the purchase order receipt passes true.
            LoadReceiptDetails(offer.Details.Select(x => new ReceiptDetail(x, false, currencyId, localization, offer.LocationId)));
        }
    }
}
