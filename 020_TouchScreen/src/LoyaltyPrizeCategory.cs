/// <summary>The level of a loyalty discount, read from its category code.</summary>
internal enum LoyaltyPrizeCategory
{
	Basic,
	Silver,
	Gold,
	Platinum
}
