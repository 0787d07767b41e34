/// <summary>The names of the operations' properties the choosers' columns, filters and sorting use.</summary>
internal static class CommonColumns
{
	public const string NUMBER = "Id";
	public const string NUMBER_ORDER = "Id";
	public const string DESCRIPTION = "Note";
	public const string PARTNER_NAME = "PartnerName";
}
