/// <summary>The pie panel's message in place of the chart when its query lacks a column it needs.</summary>
internal sealed partial class ChartPanel
{
	private void AddEmptyMessage(string message)
	{
		lblEmpty.Text = message;
		AddChild(lblEmpty);
	}
}

/// <summary>The texts of the pie panel (translation keys).</summary>
internal static partial class Strings
{
	public const string NoDataFilled = "No data available.";
	public const string NoLabelReport = "The report has no column {0} to name the slices by.";
	public const string ColumnNameMissing = "The report has no column {0}.";
	public const string Other = "Other";
	public const string ToolTipChart = "{0} of {1}";
}

/// <summary>The resources the pie panel shows.</summary>
internal static partial class GladeFiles
{
	public const string AnimProgressBigSilver = "LoadingLarge.gif";
}
