/*
 * Registers a startup page at the work-book extension path, captioned with a translated menu
 * string, whose InstanceType reports KitchenDisplayPage as the page type it stands for.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/WorkBook")]
sealed class OrderBookStartupPage : StartupPage
{
    public OrderBookStartupPage()
        : base(Translator.GetString(TranslatableStrings.MonitoreaMenu), "id.lantalor.workbook.MonitoreaPage.html")
    {
    }

    protected override System.Type InstanceType
    {
        get
        {
            return typeof(KitchenDisplayPage);
        }
    }
}
