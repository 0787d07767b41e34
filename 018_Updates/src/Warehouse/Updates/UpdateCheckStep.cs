using Gtk;
using Warehouse.Business;
using Warehouse.Presentation.SetupAssistant;
using Assistant = Warehouse.Presentation.SetupAssistant.Assistant;

namespace Warehouse.Updates
{
	/// <summary>
	/// The setup step that asks how the program looks for updates (the choices of the settings'
	/// Updates page) and keeps the answer in CheckForUpdates.
	/// </summary>
	public class UpdateCheckStep : StepBase
	{
		RadioButton rbnManually;
		RadioButton rbnOnStartup;
		RadioButton rbnDownloadOnStartup;

		public override string Title => Translator.GetString ("Updates");

		public override int Ordinal => 60;

		public override AssistType Group => AssistType.Options;

		protected override void CreateBody ()
		{
			CreateBody (Translator.GetString ("How should the program look for updates?"));
			rbnManually = new RadioButton (Translator.GetString ("Check for _updates manually"));
			rbnOnStartup = new RadioButton (rbnManually, Translator.GetString ("_Notify when there is an update"));
			rbnDownloadOnStartup = new RadioButton (rbnManually, Translator.GetString ("_Automatically download and install the latest update in segundo plano")) { Active = true };
			foreach (RadioButton button in new [] { rbnManually, rbnOnStartup, rbnDownloadOnStartup }) {
				button.Show ();
				vboBody.PackStart (button, false, true, 0);
			}
		}

		public override bool Complete (Assistant assistant)
		{
			UpdateConfigAddin.Addin.CheckForUpdates = rbnManually.Active ? UpdateBehavior.Manually :
				rbnOnStartup.Active ? UpdateBehavior.OnStartup : UpdateBehavior.DownloadOnStartup;
			return base.Complete (assistant);
		}
	}
}
