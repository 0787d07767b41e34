/*
 * Adds a startup page at the workbook extension point, titled with the translated Dashboard
 * string, whose instance type is DashboardPage.
 */
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Dashboard;

[Mono.Addins.Extension("/Warehouse/Presentation/WorkBook")]
sealed class PieChartStartupPage : StartupPage
{
	public PieChartStartupPage() : base(Translator.GetString("Dashboard", null), "html/main.html")
	{
	}

	protected override System.Type InstanceType { 
		get {
			return typeof(DashboardPage);
		}
	}
}
