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

		/// <summary>Opens titled, on the colour given.</summary>
		public ChooseColor (string title, Cairo.Color color) : this ()
		{
			dlgChooseColor.Title = title;
			Selection.CurrentColor = new Gdk.Color ((byte) (color.R * 255), (byte) (color.G * 255), (byte) (color.B * 255));
			Selection.CurrentAlpha = (ushort) (color.A * 65535);
		}

		public Gdk.Color Color
		{
			get { return Selection.CurrentColor; }
		}

		public Cairo.Color CairoColor
		{
			get { return new Cairo.Color (Color.Red / 65535d, Color.Green / 65535d, Color.Blue / 65535d, Selection.CurrentAlpha / 65535d); }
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
