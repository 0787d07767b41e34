/*
 * Adds a "Serving" choice to the setup assistant's purpose page, with a restaurant icon and
 * ordinal 50. Selecting it makes the sale page the startup page.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.SetupAssistant;

[Extension("/Warehouse/Presentation/SetupAssistant/Purpose")]
internal sealed class AdvancedOperationsStartupPagePurpose: PurposeBase
{
	public AdvancedOperationsStartupPagePurpose ()
	{
	}

	public override int Ordinal {
		get {
			return 50;
		}
	}
	
	protected override string Label {
		get {
			return Translator.GetString("Serving");
		}
	}
	
	public override Gtk.Image Image {
		get {
			return FormHelper.LoadLocalImage("restaurant_small.png");
		}
	}

	public override void Select ()
	{
		// The sale page's full type name becomes the startup page class.
		BusinessDomain.AppConfiguration.StartupPageClass = typeof(WbpSale).FullName;

		// The setting is saved first. The custom default is then recorded under the "ahz." key,
		// with "ahz," placed before the type name.
		BusinessDomain.AppConfiguration.SaveSetting<string>(() => BusinessDomain.AppConfiguration.StartupPageClass);
		ConfigurationProvider.CustomDefaults["ahz.StartupPageClass"] = "ahz,"+typeof(WbpSale).FullName;
	}
}
