/// <summary>
/// Numeric field keys, each pinned to an explicit value rather than list order.
/// </summary>
internal enum FieldKey
{
	Amount = 66,
	SecondaryAmount = 67,
	ApprovalCode = 70,
	CurrencyCode = 84,
	TerminalId = 81,
	HoldTime = 75,
	LoyaltyId = 76,
	SystemId = 77,
	PanStart = 113,
	AdditionalData = 97
}
