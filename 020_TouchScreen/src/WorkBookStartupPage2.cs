/*
 * Registers a workbook startup page captioned with the translated "Item" and the
 * TouchScreenSale.png picture, whose instance type is RestaurantOrderPage.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/WorkBook")]
internal sealed class WorkBookStartupPage2 : StartupPage
{
	public WorkBookStartupPage2()
		: base(Translator.GetString("Item"), "TouchScreenSale.png")
	{ }

	protected override System.Type InstanceType
	{
		get { return typeof(RestaurantOrderPage); }
	}
}
