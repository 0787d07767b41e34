/*
 * Registers a workbook startup page titled Orders with the Page.Orders icon. Its instance type is
 * PromotionPage.
 */
using Mono.Addins;

using Warehouse.Business;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/WorkBook")]
sealed class WorkBookStartupPage4 : StartupPage
{
    public WorkBookStartupPage4()
        : base(Translator.GetString("Orders"), "Page.Orders.png")
    {
    }

    protected override System.Type InstanceType
    {
        get { return typeof(PromotionPage); }
    }
}
