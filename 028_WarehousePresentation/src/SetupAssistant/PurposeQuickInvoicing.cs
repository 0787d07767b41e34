using Mono.Addins;
using Warehouse.Business;
using Translator=Warehouse.Business.Translator;

namespace Warehouse.Presentation.SetupAssistant
{
	/// <summary>
	/// Configures the point of sale for an establishment where both the receipt and the
	/// invoice are issued from the sales screen.
	/// </summary>
	[Extension("/Warehouse/Presentation/SetupAssistant/Purpose")]
	public class PurposeQuickInvoicing: PurposeBase
	{
		/// <summary>
		/// Ordinal decides where this purpose appears among the others.
		/// </summary>
		public override int Ordinal { get { return 50; } }
		protected override string Label { get { return Translator.GetString("Quick invoices generation"); } }
		public override Gtk.Image Image { get { return FormHelper.LoadLocalImage(@"Warehouse.Presentation.SetupAssistant.Icons.InvoicingPurpose170.png"); } }

		public override void Select()
		{
			BusinessDomain.AppConfiguration.StartupPageClass = typeof(WbpSale).FullName;
			BusinessDomain.AppConfiguration.SaveSetting(() => BusinessDomain.AppConfiguration.StartupPageClass);
			// A custom default: this only takes effect where the setting has not been given a
			// value.
			Warehouse.Business.ConfigurationProvider.CustomDefaults["AutoCreateInvoiceOnSale"] = "True";
		}
	}
}
