/*
 * A setup assistant step, registered through a Mono.Addins extension point, that shows a thank-you
 * heading and a large-text message about activation codes. It has no input, so it marks itself
 * complete whenever the assistant asks.
 */
using Gtk;
using System;
using System.Text;
using Mono.Addins;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Presentation.SetupAssistant;
using Assistant = Warehouse.Presentation.SetupAssistant.Assistant;

namespace Warehouse.Sync
{
	[Extension("/Warehouse/Presentation/SetupAssistant/Step")]
	public class StepFeedback : StepBase
	{
		public StepFeedback()
		{
		}

		public override string Title
		{
			get
			{
				return Translator.GetString("Feedback");
			}
		}

		public override int Ordinal
		{
			get
			{
				return 20;
			}
		}

		public override AssistType Group
		{
			get
			{
				return AssistType.None;
			}
		}

		protected override void CreateBody()
		{
			// The base overload builds the step body with this translated heading.
			base.CreateBody(String.Format(Translator.GetString("Thank you for registering {0}!"), DataHelper.ProductName));

			WrapLabel lbl = new WrapLabel
			{
				Markup = new PangoStyle { Size = PangoStyle.TextSize.Large, Text = String.Format(Translator.GetString("We sent a confirmation letter to you and activated your account. For the next step - add activation codes for your warehouses."), DataHelper.ProductName) }
			};
			lbl.Show();
			// Expand and fill let the wrapped label take the free space of the body box, with 5
			// pixels of padding.
			vboBody.PackStart(lbl, true, true, 5);
		}

		public override bool Complete(Assistant assistant)
		{
			// Nothing needs checking here, so the status is set to complete and true is always
			// returned.
			ChangeStatus(StepStatus.Complete);

			return true;

		}

	}


}
