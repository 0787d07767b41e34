/*
 * Workbook startup page extension whose instance type is DebitNotePage; its title and second base
 * argument come from resolved strings.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/WorkBook")]
internal sealed class WorkBookPage3 : StartupPage
{
    public WorkBookPage3() : base(Translator.GetString(StringResolver.ResolveString(-1290978900)), StringResolver.ResolveString(-1291024714)) { }

    protected override System.Type InstanceType
    {
        get { return typeof(DebitNotePage); }
    }
}
