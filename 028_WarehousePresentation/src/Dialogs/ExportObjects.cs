using System;
using System.IO;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Exchange;
using Warehouse.Component;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Asks where an exchanger exports to: the file, proposed under the export's file name format
	/// with the exchanger's extension. OK answers Ok once a file is named; GetSettings then gives it.
	/// </summary>
	public class ExportObjects : DialogBase
	{
		readonly Dialog dlgExportObjects;
		readonly FileChooserWidget fileChooser = new FileChooserWidget (FileChooserAction.Save) { Name = "fileChooser" };
		readonly IDataExchanger exchanger;

		public override Dialog DialogControl => dlgExportObjects;

		public ExportObjects (Type type, FileNameFormat fileNameFormat, IDataExchanger exchanger)
		{
			this.exchanger = exchanger;
			dlgExportObjects = new Dialog { Title = Translator.GetString ("Export") + " - " + exchanger.ExchangeType };
			dlgExportObjects.VBox.PackStart (fileChooser, true, true, 4);
			fileChooser.CurrentName = fileNameFormat?.Format ?? exchanger.DefaultFileName ?? string.Empty;
			fileChooser.FileActivated += (sender, e) => btnOK_Clicked (sender, e);
			Button btnCancel = (Button) dlgExportObjects.AddButton (Translator.GetString ("Cancel"), ResponseType.Cancel);
			btnCancel.Name = "btnCancel";
			Button btnOK = new Button (Translator.GetString ("OK")) { Name = "btnOK" };
			btnOK.Clicked += btnOK_Clicked;
			dlgExportObjects.ActionArea.PackEnd (btnOK, false, false, 0);
			dlgExportObjects.SetDefaultSize (700, 500);
			dlgExportObjects.VBox.ShowAll ();
			Initialize ();
		}

		/// <summary>The file chosen; one named without an extension gets the exchanger's.</summary>
		public ExportSettings GetSettings ()
		{
			string file = fileChooser.Filename;
			if (string.IsNullOrEmpty (Path.GetExtension (file)) && !string.IsNullOrEmpty (exchanger.DefaultFileExtension))
				file += exchanger.DefaultFileExtension;
			return new ExportSettings { FileName = file };
		}

		void btnOK_Clicked (object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty (fileChooser.Filename))
				dlgExportObjects.Respond (ResponseType.Ok);
		}
	}
}
