/// <summary>
/// Frame status flags: zero means OK, the rest are explicit failure codes, with NA set to 999.
/// </summary>
internal enum FrameFlag
{
	OK = 0,
	UnsupportedProtocolVersion = 1,
	MessageFormatError = 2,
	TransactionDeclined = 3,
	CurrencyNotSupported = 4,
	UnableToVoid = 5,
	TimeoutToHost = 6,
	UserBreak = 7,
	Busy = 8,
	GeneralError = 88,
	MessageNumberMismatch = 100,
	InvalidMessageSequence = 101,
	NoLoyaltyId = 120,
	NA = 999
}
