/*
 * Builds a receipt document from a Promotion. The constructor stores the promotion and loads it
 * with currency id 1 and no localization. SetLocalizationInternal converts the promotion's
 * currency and reloads it. Unlike the other receipts here, loading fills only the general
 * properties and detail rows, with no recipient, supplier or totals, and the start and end dates
 * are offered as formatted strings.
 */
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    /// <summary>
    /// Represents promotion receipt document
    /// </summary>
    public class PromotionReceipt : Receipt
    {
        /// <summary>
        /// Null after the parameterless constructor; the date properties allow for that, but
        /// SetLocalizationInternal reads it directly.
        /// </summary>
        private readonly Promotion promotion;

        /// <summary>
        /// Instantiates a new <see cref="PromotionReceipt"/> object
        /// </summary>
        public PromotionReceipt()
        {
        }

        /// <summary>
        /// Instantiates a new <see cref="PromotionReceipt"/> object
        /// </summary>
        /// <param name="promotion">Promotion to create receipt for</param>
        public PromotionReceipt(Promotion promotion) : this()
        {
            this.promotion = promotion;
            // Currency id 1 and a null localization are the values used for the first load.
            LoadPromotion(promotion, 1, null);
        }

        /// <summary>
        /// Gets receipt title
        /// </summary>
        [FormMemberMapping("receiptTitle", FormMemberType.Constant)]
        public override string ReceiptTitle
        {
            get
            {
                return Translator.GetString("promotionReceipt");
            }
        }

        /// <inheritdoc/>
        public override string Name
        {
            get { return Translator.GetString("promotionReceipt"); }
        }

        /// <inheritdoc/>
        public override string FormName
        {
            get { return "promotionReceipt"; }
        }

        /// <inheritdoc/>
        public override bool IsLocalizeable
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the start date of this promotion
        /// </summary>
        public string StartDate
        {
            get
            {
                // Empty when there is no promotion or it has no start date; otherwise formatted by
                // BusinessDomain.GetFormattedDate.
                var startDate = promotion?.Start;
                if (startDate == null)
                {
                    return string.Empty;
                }
                else
                {
                    return BusinessDomain.GetFormattedDate(startDate.Value);
                }
            }
        }

        /// <summary>
        /// Gets the end date of this promotion
        /// </summary>
        public string EndDate
        {
            get
            {
                // Empty when there is no promotion or it has no end date, so an open-ended
                // promotion prints a blank end.
                var endDate = promotion?.End;
                if (endDate == null)
                {
                    return string.Empty;
                }
                else
                {
                    return BusinessDomain.GetFormattedDate(endDate.Value);
                }
            }
        }

        /// <inheritdoc/>
        protected override void SetLocalizationInternal(long currencyId, double currencyRate, string localization)
        {
            base.SetLocalizationInternal(currencyId, currencyRate, localization);

            // The promotion is converted before reloading, so the rebuilt rows use the new
            // currency.
            promotion.SetCurrency(currencyId, currencyRate);

            LoadPromotion(promotion, currencyId, localization);
        }

        private void LoadPromotion(Promotion promotion, long currencyId, string localization)
        {
            // Only general properties and detail rows are filled; recipient, supplier, location
            // and totals are not set by this receipt.
            FillGeneralProperties(promotion);
            
            // Each detail becomes a ReceiptDetail with false as the second argument and the
            // promotion's location id.
            LoadReceiptDetails(promotion.Details.Select(x => new ReceiptDetail(x, false, currencyId, localization, promotion.LocationId)));
        }
    }
}
