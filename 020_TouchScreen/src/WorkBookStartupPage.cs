/*
 * Registers a workbook startup page with a translated restaurant order screen title that opens a
 * KioskStartPage.
 */
using System;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/WorkBook")]
sealed class WorkBookStartupPage : StartupPage
{
    public WorkBookStartupPage()
        : base(Translator.GetString("restaurantOrderScreen"), StringDecoder.Decode(-56746421))
    {
    }

    protected override System.Type InstanceType
    {
        get { return typeof(KioskStartPage); }
    }
}
