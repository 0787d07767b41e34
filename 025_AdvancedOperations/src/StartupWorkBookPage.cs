/*
 * Startup work-book page add-in with a translated title and resolved icon, whose content type is
 * BookingPlanPage.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/WorkBook")]
internal sealed class StartupWorkBookPage : StartupPage
{
	public StartupWorkBookPage() : base(Translator.GetString(StringResolver.ResolveString(-1291009009)), StringResolver.ResolveString(-1290995416))
	{
	}

	protected override System.Type InstanceType
	{
		get { return typeof(BookingPlanPage); }
	}
}
