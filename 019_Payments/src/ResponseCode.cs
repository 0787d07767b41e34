/// <summary>The outcome a payment terminal writes in its TransactionResponse row.</summary>
enum ResponseCode
{
	Success,
	MinorError,
	Error
}
