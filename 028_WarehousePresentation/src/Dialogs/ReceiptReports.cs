using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Presentation.Visualization;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>The receipt reports to choose from; the chosen one is run and its receipts shown below it.</summary>
	public class ReceiptReports : DialogBase
	{
		protected Dialog dlgReceiptReports;
		readonly ReceiptReport [] reports;
		ComboBox cboReports;
		TableVisualizer table;

		public override Dialog DialogControl => dlgReceiptReports;

		public ReceiptReports (ReceiptReport [] reports)
		{
			this.reports = reports;
			Initialize ();
		}

		protected override void InitializeForm ()
		{
			dlgReceiptReports = new Dialog { Name = "dlgReceiptReports", BorderWidth = 6 };
			dlgReceiptReports.SetDefaultSize (700, 500);
			cboReports = ComboBox.NewText ();
			foreach (ReceiptReport report in reports)
				cboReports.AppendText (report.Title);
			cboReports.Changed += (o, args) => ShowReport ();
			table = new TableVisualizer ();
			dlgReceiptReports.VBox.Spacing = 6;
			dlgReceiptReports.VBox.PackStart (cboReports, false, true, 0);
			dlgReceiptReports.VBox.PackStart (table, true, true, 0);
			dlgReceiptReports.VBox.ShowAll ();
			dlgReceiptReports.AddButton (Stock.Close, ResponseType.Close);
			base.InitializeForm ();
			dlgReceiptReports.Title = Translator.GetString ("Receipt reports");
			if (reports.Any ())
				cboReports.Active = 0;
		}

		void ShowReport ()
		{
			if (cboReports.Active >= 0)
				table.Initialize (reports [cboReports.Active].Run (), new VisualizerSettingsCollection ());
		}
	}
}
