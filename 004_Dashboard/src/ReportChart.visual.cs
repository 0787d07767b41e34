/// <summary>The report chart's message when its query lacks a column the chart needs.</summary>
internal sealed partial class ReportChart
{
	private void SetError(string message)
	{
		noDataLabel.Text = message;
		ShowWidget(noDataLabel);
	}
}
