using System;
using System.Collections.Generic;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using NewtonsoftJson = Newtonsoft.Json;

internal sealed class LoyaltyCoupon
{
	[NewtonsoftJson.JsonProperty("name")]
	public string Name { get; set; }

	[NewtonsoftJson.JsonProperty("discountCode")]
	public string DiscountCode { get; set; }

	[NewtonsoftJson.JsonProperty("validUntil")]
	public DateTime? ValidUntil { get; set; }

	[NewtonsoftJson.JsonProperty("storeType")]
	public string StoreType { get; set; }

	[NewtonsoftJson.JsonProperty("category")]
	public string CategoryCode { get; set; }

	public LoyaltyPrizeCategory Category =>
		CategoryCode switch {
			"Basic" => LoyaltyPrizeCategory.Basic,
			"Silver" => LoyaltyPrizeCategory.Silver,
			"Gold" => LoyaltyPrizeCategory.Gold,
			"Platinum" => LoyaltyPrizeCategory.Platinum,
			_ => throw new ArgumentOutOfRangeException(
				nameof(CategoryCode),
				CategoryCode,
				$"Invalid {nameof(LoyaltyPrizeCategory)}: {CategoryCode ?? "null"}"
			),
		};

	[NewtonsoftJson.JsonProperty("value")]
	public int Value { get; set; }

	[NewtonsoftJson.JsonProperty("loyaltyPoints")]
	public int LoyaltyPoints { get; set; }

	[NewtonsoftJson.JsonProperty("loyaltyPrizeUrl")]
	public string LoyaltyPrizeUrl { get; set; }

	/// <summary>
	/// Builds discount rules from the coupon; only the "PayWithPoints" category yields rules, every
	/// other category yields an empty array.
	/// </summary>
	public PriceRule[] BuildPriceRules()
	{
		var rule = new PriceRule {
			Enabled = true,
			Name = "Discount for loyalty points",
		};
		// Listing all seven weekdays makes the rule apply every day.
		rule
			.AddCondition(PriceRule.ConditionType.VendorWekDays,
				new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday,
				DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday, });
		rule.Operations.Add(OperationType.Sale);

		// CategoryCode is compared directly; reading Category here would throw, because
		// "PayWithPoints" is not one of its mapped codes.
		if (CategoryCode == "PayWithPoints") {
			// Cloned before the fixed discount is added, so discountItemRule shares the conditions and the
			// Sale operation but has no fixed discount.
			var discountItemRule = (PriceRule)rule.Clone();
			rule.AddAction(PriceRule.ActionType.FixedDiscountForItem, Value);

			if (TouchScreenConfig.Addin.LoyaltyProviderDiscountItemId > 0) {
				// Totals up to 500 get the fixed discount; totals from 501 upward instead get a
				// discount item priced at Value percent of 500, e.g. Value 20 gives 500 * 20 /
				// 100.0 = 100.
				rule.AddCondition(PriceRule.ConditionType.ConditionByItemTotalSum, 0, 500);
				discountItemRule.AddCondition(PriceRule.ConditionType.ConditionByItemTotalSum, 501, null);
				discountItemRule.AddAction(PriceRule.ActionType.AddItem, new SaleDetail {
					ItemId = TouchScreenConfig.Addin.LoyaltyProviderDiscountItemId,
					Quantity = 1,
					PriceOut = 500 * Value / 100.0,
				});

				return new[] { rule, discountItemRule };
			}

			return new[] { rule };
		}

		return Array.Empty<PriceRule>();
	}
}
