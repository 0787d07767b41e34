/*
 * Exports CRM activities to a Fiskal.ser text file. It makes sure a field mapping exists and
 * collects the activities picked in the export data. FiskalSerFileWriter turns them into lines
 * covering their date range, and those lines are written in the Windows-1250 code page. The file
 * then goes to the shared email, open or delete step. The exporter is offered only while CRM
 * activities are enabled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Gtk;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Exchange;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Exchange.Dialogs;
using Warehouse.Business.Entities;
using Warehouse.Business;

namespace Warehouse.Exchange.Exchangers
{
	[Extension("/Warehouse/Business/Exchange")]
	class FiskalSerDataExporter : ExchangerBase, IDataExporter
	{
		public FiskalSerDataExporter ()
		{
		}

		public override string ExchangeId => "FiskalSer";
		public override string ExchangeType => "Fiskal.ser";
		public override string[] FileMasks => new[] { "*.txt", "*.ser" };
		public override string DefaultFileExtension => ".txt";
		public override string DefaultFileName => "users";
		public override bool IsAvailable => CrmActivityTypeManager.EnableCrmActivities;

		public override bool SupportsType (Type type) =>
			type == typeof (CrmActivity) || type == typeof (OperationExchangeDataModel);

		/// <summary>
		/// The export dialog gets a single button that opens the mapping settings, returned inside
		/// an EventBox.
		/// </summary>
		public override object GetCustomWidget (DataExchangeSet data)
		{
			var vbox = new VBox (false, 4);

			var btn = new Button (Translator.GetString ("Change Settings..."));
			btn.Clicked += (_, __) => ShowSettingsDialog ();
			vbox.PackStart (btn, false, false, 2);

			var eb = new EventBox ();
			eb.Add (vbox);
			eb.ShowAll ();

			return eb;
		}

		void ShowSettingsDialog ()
		{
			using (var dialog = new FiskalSerExportMappingDialog ()) {
				dialog.Run ();
			}
		}

		public void Export (ExportSettings settings, DataExchangeSet exportData)
		{
			// 1. Build the mapping — prompt if not yet configured
			FiskalSerExportMapping mapping = FiskalSerExportMappingManager.Get ();
			// An export needs at least one field label mapping. The settings dialog is offered
			// once, and if the mapping is still empty the export ends without writing a file.
			if (mapping == null || mapping.FieldLabelMappings.Count == 0) {
				ShowSettingsDialog ();
				mapping = FiskalSerExportMappingManager.Get ();
				if (mapping == null || mapping.FieldLabelMappings.Count == 0) {
					return;
				}
			}

			// 2. Resolve CrmActivity list from selected rows
			var activities = ResolveActivities (exportData);
			if (activities.Count == 0) {
				return;
			}

			CompanyRecord seller = CompanyRecord.Default;

			// Determine date range
			DateTime minDate = activities.Min (a => a.Date);
			DateTime maxDate = activities.Max (a => a.Date);

			// The writer receives the default company as seller and the span from the earliest to
			// the latest activity date.
			List<string> lines = FiskalSerFileWriter.GenerateLines (seller, activities, mapping, minDate, maxDate);

			// 3. Write file with CP1250 encoding
			Encoding encoding = Encoding.GetEncoding ("windows-1250");
			string outputFile = settings.FileName;
			// Without a chosen file name the output goes to a file named FiskalSer, with no
			// extension, in the temp folder.
			if (string.IsNullOrEmpty (outputFile)) {
				outputFile = Path.Combine (Path.GetTempPath (), "FiskalSer");
			}

			// The file is overwritten, not appended, and each line ends with the platform newline.
			using (var sw = new StreamWriter (outputFile, false, encoding)) {
				foreach (string line in lines) {
					sw.WriteLine (line);
				}
			}

			// 4. Email and/or open
			ProcessExportedFiles (settings, outputFile);
		}

		/// <summary>
		/// Collects operation numbers, deduplicated by the set, then loads each matching
		/// CrmActivity with all its properties. Numbers with no activity are dropped, so an empty
		/// result means nothing is exported.
		/// </summary>
		static List<CrmActivity> ResolveActivities (DataExchangeSet exportData)
		{
			var activities = new List<CrmActivity> ();
			var opNumbers = new HashSet<long> ();

			// Try to extract operation numbers from typed Model first
			if (exportData?.Model != null) {
				for (int i = 0; i < exportData.Model.Count; i++) {
					object item = exportData.Model [i];
					long opNo = 0;
					if (item is OperationExchangeDataModel opModel) {
						opNo = opModel.OperationNumber;
					} else if (item is CrmActivity crmAct) {
						opNo = crmAct.Id;
					} else if (item is Operation op) {
						opNo = op.Id;
					}
					// Only positive numbers are kept, so items of other types, which leave opNo at
					// 0, are skipped.
					if (opNo > 0) {
						opNumbers.Add (opNo);
					}
				}
			}

			// If no numbers found via model, scan contents for an OperationNumber or OperationId column
			if (opNumbers.Count == 0 && exportData?.Contents != null) {
				// Uses the first column named after DataField.OperationNumber or called
				// OperationId.
				int colIndex = -1;
				for (int c = 0; c < exportData.Contents.Columns.Count; c++) {
					if (exportData.Contents.Columns [c].ColumnName == DataField.OperationNumber.ToString () ||
						exportData.Contents.Columns [c].ColumnName == "OperationId") {
						colIndex = c;
						break;
					}
				}
				if (colIndex >= 0) {
					foreach (DataRow row in exportData.Contents.Rows) {
						object val = row [colIndex];
						long opNo;
						if (val is long lv) {
							opNo = lv;
						} else if (val is int iv) {
							opNo = iv;
						} else if (val is double dv) {
							// Doubles are truncated, so 12.9 becomes 12. Other values are parsed
							// from their text and skipped when parsing fails.
							opNo = (long)dv;
						} else if (!long.TryParse (val?.ToString (), out opNo)) {
							continue;
						}
						opNumbers.Add (opNo);
					}
				}
			}

			foreach (long no in opNumbers) {
				CrmActivity act = CrmActivity.GetById (no);
				if (act != null) {
					act.LoadAllProperties ();
					activities.Add (act);
				}
			}

			return activities;
		}
	}
}
