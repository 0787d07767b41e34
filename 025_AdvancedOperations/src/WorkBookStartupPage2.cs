/*
 * Adds a work-book startup page with a translated title and an embedded preview image, and names
 * SalesOrderPage as the page type it stands for.
 */
using System;

using Gtk;

using Mono.Addins;

using Warehouse.Business;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/WorkBook")]
internal sealed class AdvancedOperationsWorkBookStartupPage2 : StartupPage
{
    public AdvancedOperationsWorkBookStartupPage2()
        : base(Translator.GetString("Resources in the object"), "Warehouse.Presentation.Images.StartPage.Initial.Preview._ReSoursesInTheObject.png")
    {
    }

    protected override Type InstanceType
    {
        get { return typeof(SalesOrderPage); }
    }
}
