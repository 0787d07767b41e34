using Gtk;
using Warehouse.Business;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>Picks a colour with its opacity; its Default button answers Reject.</summary>
	public class ChooseColor : DialogBase
	{
		private ColorSelectionDialog dlgChooseColor;

		public override Dialog DialogControl
		{
			get { return dlgChooseColor; }
		}

		public ColorSelection Selection
		{
			get { return dlgChooseColor.ColorSelection; }
		}

		public ChooseColor ()
		{
			Initialize ();
		}

		protected override void InitializeForm ()
		{
			dlgChooseColor = new ColorSelectionDialog (Translator.GetString ("Color"));
			dlgChooseColor.ColorSelection.HasOpacityControl = true;
			dlgChooseColor.AddButton (Translator.GetString ("Default"), ResponseType.Reject);
			base.InitializeForm ();
		}
	}
}
