/// <summary>
/// Codes are grouped by tens: 10 to 12 for transactions, 20 to 21 for void and end of day, and 30
/// for loyalty. ACK at 1006 lies well apart from these.
/// </summary>
internal enum ControlCode
{
	/// <summary>A frame that carries no control code.</summary>
	None = -1,
	Handshake = 0,
	Hold = 1,
	SaleTransaction = 10,
	CashbackTransaction = 11,
	CashTransaction = 12,
	VoidLast = 20,
	EndOfDay = 21,
	GetLoyaltyId = 30,
	ACK = 1006
}
