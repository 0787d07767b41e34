using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Exchange;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>The answers of the dialogs whose Run gives a number.</summary>
	public enum DialogResponse
	{
		Ok = ResponseType.Ok,
		Cancel = ResponseType.Cancel
	}

	/// <summary>
	/// Asks which column of the file an importer reads fills each exchange property of
	/// <typeparamref name="T"/>: each starts at the column of its name; OK gives the
	/// <see cref="PropertyMap"/> unless a property that an import needs has no column.
	/// </summary>
	public class ImportObjectsMapping<T> : DialogBase
	{
		readonly Dialog dlgImportObjectsMapping = new Dialog { Name = "dlgImportObjectsMapping", Title = Translator.GetString ("Import"), BorderWidth = 6 };
		readonly System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, ExchangePropertyAttribute> [] properties = ExchangePropertyAttribute.GetProperties (typeof (T));
		readonly ComboBox [] columns;

		public PropertyMap PropertyMap { get; } = new PropertyMap ();

		public override Dialog DialogControl
		{
			get { return dlgImportObjectsMapping; }
		}

		public ImportObjectsMapping (IDataImporter importer, string fileName)
		{
			string [] headers = importer.GetDataHeaders (new ImportSettings { FileName = fileName }) ?? new string [0];
			var table = new Table ((uint) Math.Max (properties.Length, 1), 2, false) { RowSpacing = 2, ColumnSpacing = 6 };
			columns = new ComboBox [properties.Length];
			for (int i = 0; i < properties.Length; i++) {
				string name = properties [i].Value.Name;
				table.Attach (new Label (Translator.GetString (name)) { Xalign = 0 }, 0, 1, (uint) i, (uint) i + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
				columns [i] = new ComboBox (new [] { string.Empty }.Concat (headers).ToArray ()) { Name = "cboColumn" + i };
				columns [i].Active = Array.FindIndex (headers, h => string.Equals (h?.Trim (), name, StringComparison.OrdinalIgnoreCase) ||
					string.Equals (h?.Trim (), Translator.GetString (name), StringComparison.OrdinalIgnoreCase)) + 1;
				table.Attach (columns [i], 1, 2, (uint) i, (uint) i + 1);
			}
			dlgImportObjectsMapping.VBox.PackStart (table, true, true, 4);
			dlgImportObjectsMapping.AddButton (Translator.GetString ("Cancel"), ResponseType.Cancel).Name = "btnCancel";
			var btnOK = new Button (Translator.GetString ("OK")) { Name = "btnOK" };
			btnOK.Clicked += btnOK_Clicked;
			dlgImportObjectsMapping.ActionArea.PackStart (btnOK);
			dlgImportObjectsMapping.VBox.ShowAll ();
			dlgImportObjectsMapping.ActionArea.ShowAll ();
			Initialize ();
		}

		public new int Run ()
		{
			return (int) base.Run ();
		}

		void btnOK_Clicked (object sender, EventArgs e)
		{
			PropertyMap.Clear ();
			for (int i = 0; i < properties.Length; i++) {
				if (columns [i].Active > 0)
					PropertyMap [properties [i].Key] = columns [i].Active - 1;
				else if (properties [i].Value.Required) {
					MessageError.ShowDialog (string.Format (Translator.GetString ("The file has no column \"{0}\"."), Translator.GetString (properties [i].Value.Name)));
					return;
				}
			}
			dlgImportObjectsMapping.Respond (ResponseType.Ok);
		}
	}
}
