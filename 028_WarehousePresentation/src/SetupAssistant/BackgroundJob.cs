using System;
using Warehouse.Business;

namespace Warehouse.Presentation.SetupAssistant
{
	/// <summary>
	/// Work that a finished step of the setup assistant leaves to run off the UI thread
	/// (Assistant.EnqueueBackgroundJob): when its action ends the step is finished, unless the
	/// action failed it; an action that throws is logged and fails the step.
	/// </summary>
	public class BackgroundJob
	{
		readonly StepBase step;

		public event Action Action;

		public BackgroundJob (StepBase step)
		{
			this.step = step;
		}

		internal void Run ()
		{
			StepStatus status = StepStatus.Finished;
			try {
				Action?.Invoke ();
			} catch (Exception ex) {
				ErrorHandling.LogException (ex);
				status = StepStatus.Failed;
			}
			PresentationDomain.Invoke (() => {
				if (step.Status != StepStatus.Failed)
					step.ChangeStatus (status);
			});
		}
	}
}
