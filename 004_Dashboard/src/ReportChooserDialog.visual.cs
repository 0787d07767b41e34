/// <summary>The texts of the report chooser (translation keys).</summary>
internal static partial class Strings
{
	public const string ReportTitle = "Choose a report";
	public const string ReportTreeSelect = "Report";
	public const string ReportTreeHelp = "Choose the report whose results the panel shows.";
	public const string SelectOneReport = "Please select a report.";
	public const string OkAction = "OK";
	public const string CancelAction = "Cancel";
}

/// <summary>The layout and pictures of the report chooser.</summary>
internal static partial class GladeFiles
{
	public const string InterfaceReportChooser = "Warehouse.Dashboard.ReportChooser.glade";
	public const string ImgReport = "Warehouse.Dashboard.Images.report32.png";
	public const string BtnOk = "Icons.Ok24.png";
	public const string BtnCancel = "Icons.Cancel24.png";
}

/// <summary>The cell renderer attributes the chooser's tree column binds.</summary>
internal static class Columns
{
	public const string Text = "text";
}
