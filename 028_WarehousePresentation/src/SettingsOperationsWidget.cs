using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Settings = Warehouse.Presentation.Dialogs.Settings;

namespace Warehouse.Presentation
{
	/// <summary>
	/// A row of the operations' settings (an add-in at /Warehouse/Presentation/SettingsOperationsWidget),
	/// shown by the settings dialog on its Operations page in the order of the rows' priority.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/SettingsOperationsWidget")]
	public abstract class SettingsOperationsWidget
	{
		public abstract Widget Widget { get; }

		/// <summary>The lower comes first.</summary>
		public abstract int Priority { get; }

		/// <summary>Gives the row's texts to the dialog's search.</summary>
		public abstract void InitializeStrings (Settings settings);

		public abstract void LoadSettings (ConfigurationProvider config);

		/// <summary>Stores what the row shows; false when a value is wrong and the dialog must stay.</summary>
		public abstract bool SaveSettings (ConfigurationProvider config);
	}
}
