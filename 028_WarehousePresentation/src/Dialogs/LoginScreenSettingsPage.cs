using System.Collections.Generic;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// The settings page of the login screen: the widgets registered at
	/// /Warehouse/Presentation/SettingsLoginScreenWidget, one under the other.
	/// </summary>
	[Extension ("/Warehouse/Presentation/Settings")]
	internal sealed class LoginScreenSettingsPage : SettingsPage
	{
		readonly VBox vbox = new VBox { Spacing = 4, BorderWidth = 6 };
		readonly List<SettingsLoginScreenWidget> widgets;

		public LoginScreenSettingsPage ()
		{
			widgets = PresentationDomain.GetAddins<SettingsLoginScreenWidget> ("/Warehouse/Presentation/SettingsLoginScreenWidget")
				.OrderBy (widget => widget.Priority).ToList ();
			foreach (SettingsLoginScreenWidget widget in widgets)
				vbox.PackStart (widget.Widget, false, true, 0);
			vbox.ShowAll ();
			Add (vbox);
		}

		public override string PageTitle => Translator.GetString ("Login screen");

		public override int Priority => 80;

		public override void InitializeStrings (Settings settings)
		{
			settings.AddToSearchIndex (vbox);
		}

		public override void LoadSettings (ConfigurationHolder config, Workstation workstation)
		{
			// The widgets keep their settings in the program's configuration, which a holder of
			// another kind does not have.
			if (config is ConfigurationProvider provider)
				foreach (SettingsLoginScreenWidget widget in widgets)
					widget.LoadSettings (provider);
		}

		public override bool SaveSettings (ConfigurationHolder config)
		{
			return !(config is ConfigurationProvider provider) || widgets.All (widget => widget.SaveSettings (provider));
		}
	}
}
