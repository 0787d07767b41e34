using Gtk;
using Mono.Addins;
using Warehouse.Business;

namespace Warehouse.Presentation.SetupAssistant
{
	/// <summary>
	/// The setup assistant's step that enters the locations, on the pages registered at
	/// /Warehouse/Presentation/SetupAssistant/LocationsSetup.
	/// </summary>
	[Extension ("/Warehouse/Presentation/SetupAssistant/Step")]
	public class StepLocations : StepPagesBase<LocationsSetup>
	{
		public StepLocations () : base ("/Warehouse/Presentation/SetupAssistant/LocationsSetup")
		{
		}

		public override string Title
		{
			get { return Translator.GetString ("Locations"); }
		}

		public override int Ordinal
		{
			get { return 50; }
		}

		protected override int GetOrdinal (LocationsSetup page) => page.Ordinal;

		protected override Widget GetPageWidget (LocationsSetup page) => page.GetPageWidget ();

		protected override bool Validate (LocationsSetup page) => page.Validate ();

		protected override bool CommitChanges (LocationsSetup page, Assistant assistant) => page.CommitChanges (this, assistant);
	}
}
