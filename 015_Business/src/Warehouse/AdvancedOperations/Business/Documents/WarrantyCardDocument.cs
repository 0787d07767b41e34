/*
 * Prints a warranty card from a WarrantyCard operation using WarrantyCardDocumentDetail lines,
 * which expose the lot as the serial number and the note as the warranty period. The constructor
 * stores the card and fills the header, partner, location and lines; SetLocalizationInternal
 * resets the card's currency and refills. Unlike the other receipts, it sets no totals. Static and
 * instance properties supply the form's title, column header and warranty terms text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    public class WarrantyCardDocument : Receipt<WarrantyCardDocumentDetail>
    {
        private readonly WarrantyCard switchWarrantyCard;

        public WarrantyCardDocument()
        {
        }

        public WarrantyCardDocument(WarrantyCard warrantyCard)
            : this()
        {
            switchWarrantyCard = warrantyCard;
            FillWarrantyCardObjects(warrantyCard, 1, null);
        }

        public override string Name
        {
            get { return Translator.GetString("Garantni list"); }
        }

        public override string FormName
        {
            get { return "WarrantyCardDocument"; }
        }

        /// <summary>
        /// Static, so the value comes from the translator alone and does not depend on any card.
        /// </summary>
        [FormMemberMapping("warrantyCardTitle")]
        public static string WarrantyCardTitle
        {
            get { return Translator.GetString("Garantni list"); }
        }

        [FormMemberMapping("detailHeaderWarrantyPeriod")]
        public static string DetailHeaderWarrantyPeriod
        {
            get { return Translator.GetString("Služba i obim garancije"); }
        }

        [FormMemberMapping("warrantyTerms")]
        public string WarrantyTerms
        {
            // The format puts Environment.NewLine wherever the translated text has {0}.
            get { return string.Format(Translator.GetString("Napomena (uslovi garancije) {0}"), Environment.NewLine); }
        }

        [FormMemberMapping("warrantyTermsList")]
        public IList<string> WarrantyTermsList
        {
            // Splitting on Environment.NewLine with RemoveEmptyEntries turns each line of the
            // terms into one item. A trailing newline or a blank line yields no empty item, and
            // text without a newline gives a single item.
            get
            {
                string[] separator = new string[] { Environment.NewLine };
                return WarrantyTerms.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public override bool IsLocalizeable => true;

        protected override void SetLocalizationInternal(long currencyId, double currencyRate, string localization)
        {
            base.SetLocalizationInternal(currencyId, currencyRate, localization);
            // The currency is set on the card first, and then the whole document is rebuilt from
            // it.
            switchWarrantyCard.SetCurrency(currencyId, currencyRate);
            FillWarrantyCardObjects(switchWarrantyCard, currencyId, localization);
        }

        private void FillWarrantyCardObjects(WarrantyCard warrantyCard, long currencyId, string localization)
        {
            this.FillGeneralProperties(warrantyCard);
            this.FillRecipient(warrantyCard.PartnerId, false);
            this.FillSupplier(warrantyCard.LocationId);
            this.Location = warrantyCard.Location2;

            // Lines pass price flag false; the detail constructor itself supplies -1 as the
            // location id.
            LoadReceiptDetails(warrantyCard.Details.Select(id => new WarrantyCardDocumentDetail(id, false, currencyId, localization)));
        }
    }
}
