namespace Warehouse.ReportDesigner.Locale
{
	/// <summary>The help pages of the report designer's dialogs.</summary>
	internal static class HelpLocale
	{
		public const string EditStaticFilter = "EditStaticFilter.html";
	}
}
