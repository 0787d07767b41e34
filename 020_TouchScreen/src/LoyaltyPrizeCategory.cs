/// <summary>The loyalty level a coupon of the loyalty service is for (LoyaltyCoupon.CategoryCode).</summary>
internal enum LoyaltyPrizeCategory
{
	Basic,
	Silver,
	Gold,
	Platinum
}
