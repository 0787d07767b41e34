/// <summary>How the router answered a payment request or commit.</summary>
internal enum ResponseStatus
{
	Completed,
	Aborted
}
