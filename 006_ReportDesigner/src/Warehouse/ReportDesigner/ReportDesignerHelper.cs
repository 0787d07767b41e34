namespace Warehouse.ReportDesigner
{
	/// <summary>
	/// The names of the report designer's own key shortcuts: its group, under the custom report
	/// designer's shortcut (ReportKeyShortcut), and the designer's shortcut in it.
	/// </summary>
	internal static class ReportDesignerHelper
	{
		public const string AppName = "ReportsActions/CustomReportDesigner";

		public const string FullAppName = AppName + "/ReportDesigner";
	}
}
