/*
 * Offers a setup-assistant purpose that, when selected, sets which page class the application
 * opens at startup and saves that setting.
 */
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.SetupAssistant;

[Mono.Addins.Extension( "/Warehouse/Presentation/SetupAssistant/Purpose" )]
sealed class StartupPagePurpose2 : PurposeBase
{
	public override int Ordinal => 40;

	protected override string Label => Translator.GetString( "Advanced operations app I want to configure all operations" );

	public override Gtk.Image Image =>
		FormHelper.LoadLocalImage( "Facturing.Business.Resources.Icons.Icons.32.wizard.goal-addresses.png" );

	public override void Select()
	{
		// Set the page which is opened when the application starts.
		BusinessDomain.AppConfiguration.StartupPageClass = StringResolver.ResolveString( -1290994748 );
		// The value is first set in memory; this call then saves only that one setting, so the
		// choice is kept.
		BusinessDomain.AppConfiguration.SaveSetting( () => BusinessDomain.AppConfiguration.StartupPageClass );
	}
}
