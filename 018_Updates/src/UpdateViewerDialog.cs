using Gtk;
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Shows an update the server offers (its version and date) and asks whether to install it: OK
/// installs.
/// </summary>
internal sealed class UpdateViewerDialog : DialogBase
{
	readonly Dialog dlgUpdateViewer;

	public override Dialog DialogControl => dlgUpdateViewer;

	public UpdateViewerDialog (Update update)
	{
		dlgUpdateViewer = new Dialog { Name = "dlgUpdateViewer", Title = Translator.GetString ("Update"), BorderWidth = 6, Resizable = false };
		var label = new Label (string.Format (Translator.GetString ("Version {0} of {1} is available. Install it?"),
			update.Version, BusinessDomain.GetFormattedDate (update.Date))) { Wrap = true, Xalign = 0 };
		dlgUpdateViewer.VBox.PackStart (label, true, true, 6);
		dlgUpdateViewer.VBox.ShowAll ();
		dlgUpdateViewer.AddButton (Stock.Cancel, ResponseType.Cancel);
		dlgUpdateViewer.AddButton (Stock.Ok, ResponseType.Ok);
		Initialize ();
	}
}
