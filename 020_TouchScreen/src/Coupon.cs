/*
 * Converts a coupon that is read from JSON through the mapped properties into price rules for the
 * sales engine. ToPriceRules builds at most one enabled rule that holds on all seven weekdays and
 * applies to OutcomeAccount operations. Category picks the action. For DISCOUNT_FIXED and
 * PREMIUM_FIXED, CategoryType and CategoryItem also narrow the rule to one item or one item tag.
 * Any case that cannot be resolved yields an empty array, never null.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

sealed class Coupon
{
	[JsonProperty( "id" )]
	public string Id { get; set; }
	
	[JsonProperty( "status" )]
	public string Status { get; set; }
	
	[JsonProperty( "customerName" )]
	public string CustomerName { get; set; }
	
	[JsonProperty( "serviceName" )]
	public string ServiceName { get; set; }
	
	[JsonProperty( "timeCreated" )]
	public DateTime? TimeCreated { get; set; }
	
	[JsonProperty( "lastModified" )]
	public DateTime? LastModified { get; set; }
	
	[JsonProperty( "couponId" )]
	public int CouponId { get; set; }
	
	[JsonProperty( "code" )]
	public string Code { get; set; }
	
	[JsonProperty( "codeImage" )]
	public string CodeImage { get; set; }
	
	[JsonProperty( "category" )]
	public string Category { get; set; }
	
	[JsonProperty( "categoryType" )]
	public string CategoryType { get; set; }
	
	[JsonProperty( "categoryItem" )]
	public string CategoryItem { get; set; }
	
	[JsonProperty( "categoryValue" )]
	public int CategoryValue { get; set; }
	
	[JsonProperty( "name" )]
	public string Name { get; set; }
	
	[JsonProperty( "purpose" )]
	public string Purpose { get; set; }
	
	[JsonProperty( "validUntil" )]
	public DateTime? ValidUntil { get; set; }
	
	[JsonProperty( "couponStatus" )]
	public string CouponStatus { get; set; }
	
	[JsonProperty( "used" )]
	public bool Used { get; set; }
	
	[JsonProperty( "storeTypes" )]
	public string[] StoreTypes { get; set; }
	
	[JsonProperty( "customerTypes" )]
	public string[] CustomerTypes { get; set; }
	
	[JsonProperty( "image" )]
	public string Image { get; set; }
	
	[JsonProperty( "description" )]
	public string Description { get; set; }

	/// <summary>
	/// Returns either a one-element array or Array.Empty. For example, Category "DISCOUNT_FIXED",
	/// CategoryType "ITEM" and a CategoryItem code that matches an item with Id 42 give a rule with
	/// an ItemEquals 42 condition and an ItemDiscountRate action of CategoryValue.
	/// </summary>
	public PriceRule[] ToPriceRules()
	{
		var rule = new PriceRule { Enabled = true, Name = "Купон Скидка" };
		rule.AddCondition( PriceRule.ConditionType.WeekDayEquals, new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday } );
		rule.Operations.Add( OperationType.OutcomeAccount );

		switch( Category )
		{
			// No item or tag condition is added here, so the rate is limited only by the weekday
			// and operation rules.
			case "DISCOUNT_COMMODITY":
				rule.AddAction( PriceRule.ActionType.ItemDiscountRate, CategoryValue );
				return new[] { rule };
			
			case "DISCOUNT_FIXED":
				switch( CategoryType )
				{
					// CategoryItem is treated as an item code. A blank code or a code with no
					// stored item drops the whole coupon rather than producing a rule that has no
					// target.
					case "ITEM":
						if( string.IsNullOrWhiteSpace( CategoryItem ) )
							return Array.Empty<PriceRule>();
						
						var matchingItem = Item.GetByCode( CategoryItem );
						if( matchingItem == null )
							return Array.Empty<PriceRule>();
						
						rule.AddCondition( PriceRule.ConditionType.ItemEquals, matchingItem.Id );
						break;

					// ROLE and CATEGORY share one path, in which CategoryItem is looked up as an
					// item tag name in the tag cache.
					case "ROLE":
					case "CATEGORY":
						if( string.IsNullOrWhiteSpace( CategoryItem ) )
							return Array.Empty<PriceRule>();
						
						var matchingTag = ItemsTag.Cache.GetByName( CategoryItem );
						if( matchingTag == null )
							return Array.Empty<PriceRule>();
						
						rule.AddCondition( PriceRule.ConditionType.ItemTagEquals, matchingTag.Id );
						break;

					// An unrecognised or null CategoryType returns no rule before any action is
					// added.
					default:
						return Array.Empty<PriceRule>();
				}
				
				rule.AddAction( PriceRule.ActionType.ItemDiscountRate, CategoryValue );
				return new[] { rule };

			// Adds one unit of the configured loyalty discount item, priced at CategoryValue, as
			// an amount with VAT for the whole operation. No item condition applies.
			case "DISCOUNT_SUM":
				rule.AddAction( PriceRule.ActionType.OperationAdditionAmountWithVAT, new SaleDetail { ItemId = TouchScreenConfig.Addin.LoyaltyProviderDiscountItemId, Quantity = 1d, PriceOut = CategoryValue } );
				return new[] { rule };

			// Uses the same item or tag targeting as DISCOUNT_FIXED, but the action adds the
			// loyalty discount item at CategoryValue instead of applying a rate.
			case "PREMIUM_FIXED":
				switch( CategoryType )
				{
					case "ITEM":
						if( string.IsNullOrWhiteSpace( CategoryItem ) )
							return Array.Empty<PriceRule>();
						
						var matchingItem = Item.GetByCode( CategoryItem );
						if( matchingItem == null )
							return Array.Empty<PriceRule>();
						
						rule.AddCondition( PriceRule.ConditionType.ItemEquals, matchingItem.Id );
						break;

					case "ROLE":
					case "CATEGORY":
						if( string.IsNullOrWhiteSpace( CategoryItem ) )
							return Array.Empty<PriceRule>();
						
						var matchingTag = ItemsTag.Cache.GetByName( CategoryItem );
						if( matchingTag == null )
							return Array.Empty<PriceRule>();
						
						rule.AddCondition( PriceRule.ConditionType.ItemTagEquals, matchingTag.Id );
						break;

					default:
						return Array.Empty<PriceRule>();
				}
				
				rule.AddAction( PriceRule.ActionType.AddItem, new SaleDetail { ItemId = TouchScreenConfig.Addin.LoyaltyProviderDiscountItemId, Quantity = 1d, PriceOut = CategoryValue } );
				return new[] { rule };
		}
		
		// Unknown discount - default to no rule
		return Array.Empty<PriceRule>();
	}
}
