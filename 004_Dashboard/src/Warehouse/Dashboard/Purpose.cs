/*
 * Registers, through a Mono.Addins extension point, a setup assistant purpose whose selection
 * makes the dashboard page the application's startup page.
 */
using Gtk;
using GLib;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.SetupAssistant;

namespace Warehouse.Dashboard
{
  [Extension ("/Warehouse/Presentation/SetupAssistant/Purpose")]
  public class Purpose : Warehouse.Presentation.SetupAssistant.PurposeBase
  {
    public Purpose ()
    {}
		public override int Ordinal
		{get{return 15;}}
    protected override string Label
    {
      get { return Translator.GetString ("Mineren"); }
    }
    public override Gtk.Image Image
    {
      get { return FormHelper.LoadLocalImage ("mineren.png"); }
    }
    public override void Select ()
    {
      // Records the startup page in the configuration as the dashboard's full type name, not as an
      // instance.
      BusinessDomain.AppConfiguration.StartupPageClass =
        typeof (WbpDashboard).FullName;
    }
  }
}
