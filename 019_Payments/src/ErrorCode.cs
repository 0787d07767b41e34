/// <summary>
/// Numeric error codes with explicit, unordered values, so match by number, never by position.
/// </summary>
internal enum ErrorCode
{
	StopCustomer = 23,
	TimeOutCustomer = 24,
	RejectedByBorica = 8,
	UnrecoverableProblem = 16,
	TechnicalProblem = 7,
	BadCurrency = 13,
	TechnicalProblemInHost = 15,
	ProtocolProblem = 128,
	NotCreditCard = 48
}
