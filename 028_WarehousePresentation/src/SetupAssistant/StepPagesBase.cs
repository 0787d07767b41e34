using System.Collections.Generic;
using System.Linq;
using Gtk;

namespace Warehouse.Presentation.SetupAssistant
{
	/// <summary>
	/// A step of the setup assistant that shows the pages registered at a path, one under the
	/// other in their order. A page that fails to show is logged and left out; finishing the step
	/// checks every shown page, then saves each.
	/// </summary>
	public abstract class StepPagesBase<TPage> : StepBase where TPage : class
	{
		readonly TPage [] pages;
		readonly List<TPage> shown = new List<TPage> ();

		protected StepPagesBase (string path)
		{
			pages = PresentationDomain.GetAddins<TPage> (path).OrderBy (GetOrdinal).ToArray ();
		}

		public override AssistType Group
		{
			get { return AssistType.GeneralData; }
		}

		public override bool IsAvailable
		{
			get { return pages.Length > 0; }
		}

		protected abstract int GetOrdinal (TPage page);

		protected abstract Widget GetPageWidget (TPage page);

		protected abstract bool Validate (TPage page);

		protected abstract bool CommitChanges (TPage page, Assistant assistant);

		protected override void CreateBody ()
		{
			CreateBody (Title);
			foreach (TPage page in pages)
				PresentationDomain.RunAddin (() => {
					Widget widget = GetPageWidget (page);
					vboBody.PackStart (widget, true, true, 4);
					widget.Show ();
					shown.Add (page);
				});
		}

		public override bool Complete (Assistant assistant)
		{
			return shown.All (Validate) && shown.All (page => CommitChanges (page, assistant));
		}
	}
}
