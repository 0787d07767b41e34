using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.Labels
{
    /// <summary>
    /// Applies the enabled price rules to an item's retail price for a label.
    ///
    /// Sale prices are computed one at a time, against one partner, so a sale is
    /// built, the item put in it and the discounted price lifted out. The rules are
    /// loaded once up front rather than per label.
    /// </summary>
    public sealed class LabelPricing
    {
        /// <summary>
        /// Conditions that only apply to a sale from a cash desk — who it was made to and
        /// how it was paid. A rule that depends on them is left out.
        /// </summary>
        private static readonly PriceRule.ConditionType[] SaleOnlyConditions = { PriceRule.ConditionType.Partner, PriceRule.ConditionType.PartnerGroup, PriceRule.ConditionType.TurnoverSum, PriceRule.ConditionType.PaymentSum, PriceRule.ConditionType.UnpaidDocumentsSum, PriceRule.ConditionType.PartnersBirthday, PriceRule.ConditionType.PaymentTypeUsed, PriceRule.ConditionType.DocumentSum };

        private readonly List<PriceRule> rules;
        private readonly long locationId;
        private readonly long partnerId;
        private readonly long userId;

        public LabelPricing(long locationId = -1L)
        {
            // A negative id means the default location. Discounted skips the rules if that is
            // still negative.
            this.locationId = locationId >= 0L ? locationId : Location.GetDefaultId();
            this.partnerId = Partner.GetDefaultId();
            // With nobody logged in, the user id is -1.
            this.userId = BusinessDomain.LoggedUser?.Id ?? -1L;

            try
            {
                // Only enabled rules whose every action is Price or Discount, and that have no
                // sale-only condition, are kept. Rules with no actions are excluded.
                rules = PriceRule.GetAll().Where(rule => rule.Enabled && rule.Actions.Count > 0 && rule.Actions.All(action => action.Type == PriceRule.ActionType.Price || action.Type == PriceRule.ActionType.Discount) && rule.Conditions.All(condition => Array.IndexOf(SaleOnlyConditions, condition.Type) < 0)).ToList();
            }
            catch (Exception exception)
            {
                // If loading fails, labels fall back to retail prices rather than failing.
                ErrorHandling.LogException(exception, ErrorSeverity.Warning);
                rules = new List<PriceRule>();
            }
        }

        /// <summary>
        /// The retail price after the price rules — or the retail price, when nothing
        /// applies or the price cannot be evaluated.
        /// </summary>
        public double Discounted(Item item)
        {
            // With no rules or no location or partner, the retail price is returned unchanged.
            if (rules.Count == 0 || locationId < 0L || partnerId < 0L) return item.RetailPrice;

            try
            {
                // A sale that is never saved, dated today, is built only to run the rules.
                Sale sale = new Sale { LocationId = locationId, PartnerId = partnerId, UserId = userId, Date = BusinessDomain.Today };
                SaleDetail detail = sale.AddNewDetail();
                if (!detail.ItemEvaluate(item, PriceGroup.RetailPrice, forWorksheet: false)) return item.RetailPrice;

                // RetailPrice is passed for both price groups, so the rules see retail prices.
                detail.ApplyPriceRules(rules, sale, PriceGroup.RetailPrice, PriceGroup.RetailPrice);

                return detail.PriceOut;
            }
            catch (Exception exception)
            {
                ErrorHandling.LogException(exception, ErrorSeverity.Warning);
                return item.RetailPrice;
            }
        }
    }
}
