using System.Linq.Expressions;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.SetupAssistant;

namespace Warehouse.BarcodePrinter.SetupAssistant
{
    // Defines the setup assistant purpose for handling barcode and label inventory printing workflows
    [Extension("/Warehouse/Presentation/SetupAssistant/Purpose")]
    public class PurposeBarcodePrinter : PurposeBase
    {
        // Initializes a new instance of the <see cref="PurposeBarcodePrinter" /> class
        public PurposeBarcodePrinter()
        {
        }

        // Overrides the display order of the purpose
        public override int Ordinal => 60;

        // Overrides the human-readable label shown in the assistant list
        protected override string Label => Translator.GetString("Barcode and label printing");

        // Returns the icon image representing this purpose
        public override Gtk.Image Image => FormHelper.LoadLocalImage("Icons.Black.barcode_black_24.svg");

        // Configures the global application state when this purpose is currently selected
        public override void Select()
        {
            var configuration = BusinessDomain.AppConfiguration;
            // The startup page is chosen by class name, so this text must match the name of the
            // barcode print page class.
            configuration.StartupPageClass = "SalePage";
            // The setting is saved right away, so the choice still applies on the next launch.
            configuration.SaveSetting(() => configuration.StartupPageClass);
        }
    }
}
