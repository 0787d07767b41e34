using System;
using Gtk;
using Warehouse.Business;
using Assistant = Warehouse.Presentation.SetupAssistant.Assistant;
using Settings = Warehouse.Presentation.Dialogs.Settings;

namespace Warehouse.Presentation
{
	public static partial class PresentationDomain
	{
		/// <summary>
		/// Until the user finishes it, the setup assistant opens at each start with the steps and
		/// purposes of the add-ins; finishing it marks the setup as done.
		/// </summary>
		public static void RunSetupAssistant ()
		{
			ConfigurationHolder config = BusinessDomain.AppConfiguration;
			if (config.AppSetupFinished)
				return;

			var defaults = new Dictionary<string, string> (ConfigurationProvider.CustomDefaults);
			using (Assistant assistant = Assistant.CreateFromAddins ()) {
				if (!assistant.HasSteps || assistant.Run () != ResponseType.Ok)
					return;
			}
			// The custom defaults the chosen purpose set (AutoCreateInvoiceOnSale ...) apply from now on.
			config.SaveCustomDefaults (ConfigurationProvider.CustomDefaults
				.Where (d => !defaults.TryGetValue (d.Key, out string before) || before != d.Value).Select (d => d.Key).ToList ());
			config.AppSetupFinished = true;
			config.SaveSetting (() => config.AppSetupFinished);
		}

		/// <summary>Opens the settings dialog on the page of type <paramref name="page"/>, or on the first one.</summary>
		public static void ShowSettings (Type page = null)
		{
			using (Settings settings = new Settings ()) {
				if (page != null)
					settings.SelectPage (page);
				settings.Run ();
			}
		}
	}
}
