using Gtk;
using Mono.Addins;
using Warehouse.Business;

namespace Warehouse.Presentation
{
	/// <summary>
	/// A setting of the login screen (an add-in at /Warehouse/Presentation/SettingsLoginScreenWidget),
	/// shown on the settings dialog's login screen page.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/SettingsLoginScreenWidget")]
	public abstract class SettingsLoginScreenWidget
	{
		public abstract Widget Widget { get; }

		/// <summary>The lower comes first.</summary>
		public abstract int Priority { get; }

		public abstract void LoadSettings (ConfigurationProvider config);

		/// <summary>Stores what the widget shows; false when a value is wrong and the dialog must stay.</summary>
		public abstract bool SaveSettings (ConfigurationProvider config);
	}
}
