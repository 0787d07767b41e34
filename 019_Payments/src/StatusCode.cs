/// <summary>What the EveryPay terminal's status reply says went wrong with a transaction.</summary>
internal enum StatusCode
{
	StopCustomer = 1,
	TimeOutCustomer,
	RejectedByBorica,
	UnrecoverableProblem,
	TechnicalProblem,
	BadCurrency,
	TechnicalProblemInHost,
	ProtocolProblem,
	NotCreditCard
}
