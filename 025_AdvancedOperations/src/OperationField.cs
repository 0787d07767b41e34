/// <summary>The names of an operation's properties that the choosers' columns and text filter read.</summary>
static class OperationField
{
	public const string Number = "Id";
	public const string Date = "Date";
	public const string Partner = "PartnerName";
}
