/// <summary>
/// The other half of DueDateItemProperty: the units of the offset its
/// IntValue stores (no value counts in days).
/// </summary>
internal sealed partial class DueDateItemProperty
{
	public enum DateUnit
	{
		Minutes,
		Hours,
		Days,
		Weeks,
		Months,
		Years,
		EndOfWeek,
		EndOfMonth,
		EndOfYear,
		ExactTime
	}
}
