using System.Collections.Generic;

/// <summary>
/// What a sale keeps of its loyalty card under the property "LoyaltyProperty" (as JSON): the
/// member, the discounts and coupons applied, and the stage its sync with the service has reached
/// (Modifying, DiscountApply, CouponApply, Finalize).
/// </summary>
internal sealed class LoyaltyPropertyData
{
	public string Id { get; set; }

	public string Status { get; set; }

	public HashSet<string> AppliedDiscounts { get; set; }

	public HashSet<string> AppliedCoupons { get; set; }
}
