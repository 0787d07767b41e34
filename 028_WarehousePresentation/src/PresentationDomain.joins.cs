using Gtk;
using Warehouse.Business;
using Assistant = Warehouse.Presentation.SetupAssistant.Assistant;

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

			using (Assistant assistant = Assistant.CreateFromAddins ()) {
				if (!assistant.HasSteps || assistant.Run () != ResponseType.Ok)
					return;
			}
			config.AppSetupFinished = true;
			config.SaveSetting (() => config.AppSetupFinished);
		}
	}
}
