using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Presentation.SetupAssistant
{
	/// <summary>
	/// The setup assistant: shows its available steps one after another in their order. Next
	/// finishes the shown step (a step that refuses keeps it shown); after the last step, or a
	/// step that alone completes the setup, it answers Ok. Cancel leaves the remaining steps.
	/// </summary>
	public class Assistant : DialogBase
	{
		readonly Dialog dlgAssistant;
		readonly StepBase [] steps;
		readonly Alignment algBody = new Alignment (0, 0, 1, 1) { BorderWidth = 6 };
		readonly Button btnNext;
		int current = -1;

		public override Dialog DialogControl
		{
			get { return dlgAssistant; }
		}

		/// <summary>Whether any of the given steps is available to show.</summary>
		public bool HasSteps
		{
			get { return steps.Length > 0; }
		}

		/// <summary>
		/// The full setup assistant: the steps registered at /Warehouse/Presentation/SetupAssistant/Step
		/// and the step that offers the purposes registered at /Warehouse/Presentation/SetupAssistant/Purpose.
		/// </summary>
		public static Assistant CreateFromAddins ()
		{
			var steps = PresentationDomain.GetAddins<StepBase> ("/Warehouse/Presentation/SetupAssistant/Step").ToList ();
			steps.Add (new StepPurpose (PresentationDomain.GetAddins<PurposeBase> ("/Warehouse/Presentation/SetupAssistant/Purpose")));
			return new Assistant (steps.ToArray ());
		}

		public Assistant (params StepBase [] steps)
		{
			this.steps = steps.Where (step => step.IsAvailable).OrderBy (step => step.Ordinal).ToArray ();
			dlgAssistant = new Dialog { Name = "dlgAssistant", Title = Translator.GetString ("Setup Assistant"), BorderWidth = 6 };
			dlgAssistant.SetDefaultSize (560, 400);
			dlgAssistant.VBox.PackStart (algBody, true, true, 0);
			dlgAssistant.VBox.ShowAll ();
			dlgAssistant.AddButton (Translator.GetString ("Cancel"), ResponseType.Cancel).Name = "btnCancel";
			// Not a response button: the dialog answers only when the last step is finished.
			btnNext = new Button { Name = "btnNext" };
			btnNext.Clicked += btnNext_Clicked;
			dlgAssistant.ActionArea.PackStart (btnNext);
			btnNext.Show ();
			Initialize ();
			ShowStep (0);
		}

		void ShowStep (int index)
		{
			if (algBody.Child != null)
				algBody.Remove (algBody.Child);
			current = index;
			if (index >= steps.Length)
				return;
			StepBase step = steps [index];
			// A step that fails while it is shown is logged, as an add-in's failure, and Next goes on past it.
			PresentationDomain.RunAddin (() => {
				algBody.Add (step.Body);
				step.Body.Show ();
				dlgAssistant.Title = step.Title;
				if (step.Icon != null)
					dlgAssistant.Icon = step.Icon;
			});
			btnNext.Label = Translator.GetString (index == steps.Length - 1 ? "Finish" : "Next");
		}

		void btnNext_Clicked (object sender, EventArgs e)
		{
			if (current >= steps.Length) {
				dlgAssistant.Respond (ResponseType.Ok);
				return;
			}
			StepBase step = steps [current];
			if (!step.Complete (this))
				return;
			if (step.IsSingleComplete || current == steps.Length - 1)
				dlgAssistant.Respond (ResponseType.Ok);
			else
				ShowStep (current + 1);
		}
	}
}
