using System;
using Warehouse.Business;
using Warehouse.Presentation;

[Mono.Addins.Extension("/Warehouse/Presentation/WorkBook")]
internal sealed class AdvancedOperationsWorkBookPage : StartupPage
{
  public AdvancedOperationsWorkBookPage()
    : base(Translator.GetString("Booking Confirmation"), "booking_confirmation")
  {
  }

  protected override Type InstanceType
  {
    get { return typeof(PageSix); }
  }
}
