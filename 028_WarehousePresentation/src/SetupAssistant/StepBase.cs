using System;
using Gtk;
using Mono.Addins;
using Warehouse.Component;

namespace Warehouse.Presentation.SetupAssistant
{
	/// <summary>The group of setup steps a step belongs to.</summary>
	public enum AssistType
	{
		None,
		GeneralData,
		Options,
		PosSetup,
		ApplicationSetup
	}

	public enum StepStatus
	{
		NotVisited,
		Complete,
		Finished,
		Failed,
		Skipped
	}

	/// <summary>
	/// One step of the setup assistant (an add-in at /Warehouse/Presentation/SetupAssistant/Step):
	/// its title, its place among the others, the body it shows, and what finishing it does.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/SetupAssistant/Step")]
	public abstract class StepBase
	{
		protected VBox vboBody;

		public abstract string Title { get; }

		public abstract int Ordinal { get; }

		public abstract AssistType Group { get; }

		public virtual Gdk.Pixbuf Icon
		{
			get { return null; }
		}

		public virtual bool IsAvailable
		{
			get { return true; }
		}

		/// <summary>Whether finishing this step alone finishes the assistant.</summary>
		public virtual bool IsSingleComplete
		{
			get { return false; }
		}

		public StepStatus Status { get; private set; }

		public event EventHandler StatusChanged;

		/// <summary>The step's body, made when it is first shown.</summary>
		public Widget Body
		{
			get
			{
				if (vboBody == null)
					CreateBody ();
				return vboBody;
			}
		}

		protected abstract void CreateBody ();

		/// <summary>Starts the body with <paramref name="title"/> in large letters.</summary>
		protected void CreateBody (string title)
		{
			vboBody = new VBox (false, 4) { BorderWidth = 6 };
			var lblTitle = new WrapLabel { Markup = (string) new PangoStyle { Size = PangoStyle.TextSize.Large, Bold = true, Text = title } };
			lblTitle.Show ();
			vboBody.PackStart (lblTitle, false, true, 4);
			vboBody.Show ();
		}

		/// <summary>Finishes the step; false keeps the assistant on it.</summary>
		public virtual bool Complete (Assistant assistant)
		{
			ChangeStatus (StepStatus.Complete);
			return true;
		}

		public void ChangeStatus (StepStatus status)
		{
			Status = status;
			StatusChanged?.Invoke (this, EventArgs.Empty);
		}
	}
}
