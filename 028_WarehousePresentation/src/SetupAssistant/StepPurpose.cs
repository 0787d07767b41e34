using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;

namespace Warehouse.Presentation.SetupAssistant
{
	/// <summary>
	/// The step that asks what the program is for: one choice a purpose registered at
	/// /Warehouse/Presentation/SetupAssistant/Purpose, in their order; finishing it selects the
	/// chosen purpose.
	/// </summary>
	public class StepPurpose : StepBase
	{
		readonly PurposeBase [] purposes;
		readonly List<RadioButton> choices = new List<RadioButton> ();

		public StepPurpose (IEnumerable<PurposeBase> purposes)
		{
			this.purposes = purposes.OrderBy (purpose => purpose.Ordinal).ToArray ();
		}

		public override string Title
		{
			get { return Translator.GetString ("Purpose"); }
		}

		public override int Ordinal
		{
			get { return 0; }
		}

		public override AssistType Group
		{
			get { return AssistType.ApplicationSetup; }
		}

		public override bool IsAvailable
		{
			get { return purposes.Length > 0; }
		}

		protected override void CreateBody ()
		{
			CreateBody (Translator.GetString ("What will you use the program for?"));
			RadioButton group = null;
			foreach (PurposeBase purpose in purposes) {
				var choice = new RadioButton (group) { Name = "rbnPurpose" + choices.Count };
				group = group ?? choice;
				var box = new HBox (false, 6);
				box.PackStart (purpose.Image, false, true, 0);
				box.PackStart (new Label (purpose.Text) { Xalign = 0 }, true, true, 0);
				choice.Add (box);
				choice.ShowAll ();
				vboBody.PackStart (choice, false, true, 2);
				choices.Add (choice);
			}
		}

		public override bool Complete (Assistant assistant)
		{
			int chosen = choices.FindIndex (choice => choice.Active);
			if (chosen >= 0)
				purposes [chosen].Select ();
			return base.Complete (assistant);
		}
	}
}
