using System;
using System.Collections.Generic;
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
		readonly Queue<BackgroundJob> jobs = new Queue<BackgroundJob> ();
		bool jobsRunning;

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

		/// <summary>Runs <paramref name="job"/> off the UI thread, after the jobs enqueued before it.</summary>
		public void EnqueueBackgroundJob (BackgroundJob job)
		{
			lock (jobs) {
				jobs.Enqueue (job);
				if (jobsRunning)
					return;
				jobsRunning = true;
			}
			Warehouse.Data.DataHelper.FireAndForget (() => {
				while (true) {
					BackgroundJob next;
					lock (jobs) {
						if (jobs.Count == 0) {
							jobsRunning = false;
							return;
						}
						next = jobs.Dequeue ();
					}
					next.Run ();
				}
			});
		}

		/// <summary>The assistant answers once the background jobs are done, the screen going on meanwhile.</summary>
		void RespondOk ()
		{
			while (jobsRunning) {
				Warehouse.Component.ComponentHelper.ProcessUIEvents ();
				System.Threading.Thread.Sleep (20);
			}
			dlgAssistant.Respond (ResponseType.Ok);
		}

		void btnNext_Clicked (object sender, EventArgs e)
		{
			if (current >= steps.Length) {
				RespondOk ();
				return;
			}
			StepBase step = steps [current];
			if (!step.Complete (this))
				return;
			if (step.IsSingleComplete || current == steps.Length - 1)
				RespondOk ();
			else
				ShowStep (current + 1);
		}
	}
}
