/*
 * Workbook startup entry whose instance type is ReturnPage, labelled by a translated resolved
 * string and given a second resolved string.
 */
using System;
using Warehouse.Business;
using Warehouse.Presentation;
[Mono.Addins.Extension("/Warehouse/Presentation/WorkBook")]
internal sealed class ReturnStartupPage : StartupPage
{
    public ReturnStartupPage()
        : base(Translator.GetString(StringResolver.ResolveString(-1290979229)), StringResolver.ResolveString(-1291024402))
    {

    }

    protected override Type InstanceType
    {
        get { return typeof(ReturnPage); }
    }
}
