using Warehouse.Data;

/// <summary>
/// The report chart's message when its query lacks a column the chart needs, and the units its
/// settings name as the chart groups by them.
/// </summary>
internal sealed partial class ReportChart
{
	/// <summary>
	/// The settings page names a unit in the singular (Month), the chart groups by the plural
	/// (Months); a quarter is the chart's HalfYears (three months, named by GetQuarterName).
	/// </summary>
	private static DateUnits ToChartUnit(DateUnits unit)
	{
		switch (unit)
		{
			case DateUnits.Hour: return DateUnits.Hours;
			case DateUnits.Day: return DateUnits.Days;
			case DateUnits.Week: return DateUnits.Weeks;
			case DateUnits.Month: return DateUnits.Months;
			case DateUnits.Quarter: return DateUnits.HalfYears;
			case DateUnits.Year: return DateUnits.Years;
			default: return unit;
		}
	}

	private void SetError(string message)
	{
		noDataLabel.Text = message;
		ShowWidget(noDataLabel);
	}
}
