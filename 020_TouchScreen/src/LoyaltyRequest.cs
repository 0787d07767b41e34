/*
 * Request body carrying a loyalty id and coupons; Json.NET writes Items under the key "data" and
 * LoyaltyId under its property name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class LoyaltyRequest
{
	private string loyaltyId;
	private List<Coupon> items;

	public LoyaltyRequest()
	{
	}

	public string LoyaltyId
	{
		set
		{
			loyaltyId = value;
		}

		get
		{
			return loyaltyId;
		}
	}

	[JsonProperty("data")]
	public List<Coupon> Items
	{
		set
		{
			items = value;
		}

		get
		{
			return items;
		}
	}
}
