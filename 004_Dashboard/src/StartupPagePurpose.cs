/*
 * A setup-assistant purpose registered at the add-in extension path. Selecting it writes the full
 * type name of DashboardPage as the configured startup page class and saves that single setting.
 * The label is passed through Translator and the image is loaded from a local file.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.SetupAssistant;

[Extension("/Warehouse/Presentation/SetupAssistant/Purpose")]
sealed class StartupPagePurpose : PurposeBase
{
	public override int Ordinal
	{
		get { return 20; }
	}

	protected override string Label
	{
		get { return Translator.GetString("Панель управления."); }
	}

	public override Gtk.Image Image
	{
		get { return FormHelper.LoadLocalImage("assistant-dashboards.png"); }
	}

	public override void Select()
	{
	    ConfigurationHolder configuration = BusinessDomain.AppConfiguration;
	    configuration.StartupPageClass = typeof (Warehouse.Dashboard.DashboardPage).FullName;
	    configuration.SaveSetting(() => configuration.StartupPageClass);
	}
}
