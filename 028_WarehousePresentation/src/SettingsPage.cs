using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Settings = Warehouse.Presentation.Dialogs.Settings;

namespace Warehouse.Presentation
{
	/// <summary>
	/// A page of the settings dialog (an add-in at /Warehouse/Presentation/Settings): its title,
	/// its place among the others, and how it shows and keeps its settings.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/Settings")]
	public abstract class SettingsPage : EventBox
	{
		public abstract string PageTitle { get; }

		/// <summary>The lower comes first.</summary>
		public abstract int Priority { get; }

		/// <summary>Sets the page's texts and gives them to the dialog's search.</summary>
		public abstract void InitializeStrings (Settings settings);

		public abstract void LoadSettings (ConfigurationHolder config, Workstation workstation);

		/// <summary>Stores what the page shows; false when a value is wrong and the dialog must stay.</summary>
		public abstract bool SaveSettings (ConfigurationHolder config);

		/// <summary>The label of the page's tab, for a page that shows more than its title there.</summary>
		public virtual Widget PageLabel => new Label (PageTitle);

		/// <summary>Stores what a page that keeps its settings apart from the configuration shows.</summary>
		public virtual bool SaveSettings () => true;
	}
}
