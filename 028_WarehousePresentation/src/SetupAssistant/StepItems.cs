using Gtk;
using Mono.Addins;
using Warehouse.Business;

namespace Warehouse.Presentation.SetupAssistant
{
	/// <summary>
	/// The setup assistant's step that enters the items, on the pages registered at
	/// /Warehouse/Presentation/SetupAssistant/ItemsSetup; its progress label and bar, hidden
	/// until a page's background job shows them, tell of that job's work.
	/// </summary>
	[Extension ("/Warehouse/Presentation/SetupAssistant/Step")]
	public class StepItems : StepPagesBase<ItemsSetup>
	{
		public Label ProgressLabel { get; } = new Label { Name = "lblProgress" };

		public ProgressBar ProgressBar { get; } = new ProgressBar { Name = "prgProgress" };

		public StepItems () : base ("/Warehouse/Presentation/SetupAssistant/ItemsSetup")
		{
		}

		public override string Title
		{
			get { return Translator.GetString ("Items"); }
		}

		public override int Ordinal
		{
			get { return 60; }
		}

		protected override void CreateBody ()
		{
			base.CreateBody ();
			vboBody.PackEnd (ProgressBar, false, true, 2);
			vboBody.PackEnd (ProgressLabel, false, true, 2);
		}

		protected override int GetOrdinal (ItemsSetup page) => page.Ordinal;

		protected override Widget GetPageWidget (ItemsSetup page) => page.GetPageWidget ();

		protected override bool Validate (ItemsSetup page) => page.Validate ();

		protected override bool CommitChanges (ItemsSetup page, Assistant assistant) => page.CommitChanges (this, assistant);
	}
}
