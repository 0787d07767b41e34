using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class LoyaltyInfo
{
	#region Public Properties

	[JsonProperty("loyalty")]
	public LoyaltyStatus Loyalty { get; set; }

	[JsonProperty("loyaltyDiscounts")]
	public List<LoyaltyCoupon> LoyaltyDiscounts { get; set; }
	
	#endregion
}
