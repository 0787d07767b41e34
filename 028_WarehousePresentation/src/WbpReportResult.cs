using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Warehouse.Presentation.Visualization;

namespace Warehouse.Presentation
{
	/// <summary>
	/// The page that shows a report's result as a table, under the report's title. Its events tell
	/// the Hub's privacy log when a result is shown (and would be exported; no page exports yet).
	/// </summary>
	public class WbpReportResult : WbpBase
	{
		/// <summary>Raised when a report's result is shown.</summary>
		public static event EventHandler<EntityActionEventArgs<DataQueryResult>> ReportResultDisplayed;

		/// <summary>Raised when a report's result is about to be exported.</summary>
		public static event EventHandler<EntityActionEventArgs<DataQueryResult>> ReportResultExported;

		public string Title { get; set; }

		/// <summary>The name the report's kind is known by; the query's own by default.</summary>
		public string ReportTypeName { get; set; }

		public override string PageTitle => string.IsNullOrEmpty (Title) ? Translator.GetString ("Report") : Title;

		public WbpReportResult (DataQueryResult result, ReportQueryBase query)
		{
			ReportTypeName = query?.ReportTypeName;
			var table = new TableVisualizer ();
			if (result != null) {
				table.Initialize (result, ReportViewState.GetByClass (query?.ReportType));
				ReportResultDisplayed?.Invoke (this, new EntityActionEventArgs<DataQueryResult> (result));
			}
			Add (table);
			table.Show ();
		}
	}

	/// <summary>The view settings a report's result was last shown with, by report type, for this run of the program.</summary>
	public static class ReportViewState
	{
		static readonly System.Collections.Generic.Dictionary<string, VisualizerSettingsCollection> settings = new System.Collections.Generic.Dictionary<string, VisualizerSettingsCollection> ();

		public static VisualizerSettingsCollection GetByClass (string reportType)
		{
			return reportType != null && settings.TryGetValue (reportType, out VisualizerSettingsCollection value) ? value : new VisualizerSettingsCollection ();
		}

		public static void SetByClass (string reportType, VisualizerSettingsCollection value)
		{
			if (reportType != null)
				settings [reportType] = value;
		}
	}
}
