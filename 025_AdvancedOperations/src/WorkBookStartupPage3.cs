using System;

using Warehouse.Business;
using Warehouse.Presentation;
using CRTranslator = Warehouse.AdvancedOperations.Resources.Strings;

/// <summary>
/// Registers a workbook startup entry with the add-consignment-sale label and help link;
/// InstanceType gives the page type that the entry creates.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Presentation/WorkBook")]
internal sealed class WorkBookStartupPage3 : StartupPage
{
    public WorkBookStartupPage3()
        : base(CRTranslator.ConsignmentSaleAdd, PackageInfo.HelpLink("Operations/Commitment_to_sell-Consignment_Sale/Create_new_Sale_on_Consignments"))
    { }
    protected override System.Type InstanceType => typeof(PriceChangePage);
}
