/*
 * Workbook startup entry, titled by a translated resolved string plus a second resolved string,
 * whose instance type is PurchaseOrderPage.
 */
using System;
using Warehouse.Business;
using Warehouse.Presentation;

[Mono.Addins.Extension("/Warehouse/Presentation/WorkBook")]
internal sealed class InstanceStartupPage : StartupPage
{
    public InstanceStartupPage()
        : base(Translator.GetString(StringResolver.ResolveString(-1291008149)), StringResolver.ResolveString(-1291024478))
    {

    }

    protected override Type InstanceType
    {
        get { return typeof(PurchaseOrderPage); }
    }
}
