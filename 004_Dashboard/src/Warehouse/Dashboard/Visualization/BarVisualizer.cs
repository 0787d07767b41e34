/*
 * Shows a data query result as a bar chart with a legend, registered as a visualization extension.
 * Initialize takes the bar settings from the collection, configures the chart's plot, binds the
 * query and clears the legend. When the chart finishes rendering, ReportChartRendered refills the
 * legend from the first item group and raises Initialized. Summing, printing, exporting and totals
 * are not offered, and their members throw.
 */
using System;
using System.Collections.Generic;

using Mono.Addins;

using Warehouse.Data;
using Warehouse.Data.Model;

using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Visualization;
using Warehouse.Widgets;

using Color = Cairo.Color;
using Gtk;
using System.Linq;

namespace Warehouse.Dashboard.Visualization
{
	[Extension ("/Warehouse/Presentation/Visualization")]
	public class BarVisualizer : DataQueryVisualizer
	{
		readonly LegendPanel chartLegendPanel;
		readonly ReportChart reportChart;
		ITableListModel listModel;
		BarVisualizerSettings settings;
		EventHandler initialized;
		List<DbField> valueColumns = new List<DbField> ();

		/// <summary>
		/// The chart is placed inside the legend panel's alignment, so the legend panel is the only
		/// child added here. Partial data display is turned off before the first render.
		/// </summary>
		public BarVisualizer ()
		{
			reportChart = new ReportChart ();
			reportChart.SetShowPartialData (false);
			reportChart.AddRendered (ReportChartRendered);
			reportChart.Show ();

			chartLegendPanel = new LegendPanel ();
			chartLegendPanel.Alignment.Add (reportChart);
			chartLegendPanel.Show ();

			Add (chartLegendPanel);
		}

		/// <summary>
		/// Runs after each render. Legend entries come from the first item group only, and each
		/// keeps its bar item as Tag. The finally block raises Initialized even when there are no
		/// groups or filling the legend throws, so subscribers are notified after every render.
		/// </summary>
		void ReportChartRendered (object sender, EventArgs args)
		{
			try {
				chartLegendPanel.Clear ();
				if (reportChart.GetChart ().GetItemGroups ().Count == 0) {
					return;
				}
				foreach (Controls.BarChart.BarChartItem item in reportChart.GetChart ().GetItemGroups () [0]) {
					chartLegendPanel.Add (new LegendItem (item.Color.ToGDKColor (), item.Text) {
						Tag = item,
						TooltipText = item.Text
					});
				}
			} finally {
				initialized?.Invoke (this, EventArgs.Empty);
			}
		}

		public override ITableListModel Model {
			get {
				return listModel;
			}
		}

		public override VisualizerSettingsBase CurrentSettings {
			get {
				return settings;
			}
		}

		public override bool SupportsSumming { 
			get {
				return false;
			}
		}

		public override bool SupportsPrinting {
			get {
				return false;
			}
		}

		public override bool SupportsExporting {
			get {
				return false;
			}
		}

		public override EntityActionsMenu ActionsMenu {
			get {
				return null;
			}
		}

		/// <summary>
		/// Handlers are stored in the private delegate that the render callback invokes.
		/// </summary>
		public override event EventHandler Initialized {
			add {
				initialized += value;
			}
			remove {
				initialized -= value;
			}
		}

		/// <summary>
		/// Both arguments must be non-null. The previous model is disposed only after the new query
		/// is bound, and only if it is a different object, so re-initialising with the same result
		/// keeps it alive.
		/// </summary>
		public override void Initialize (DataQueryResult query, VisualizerSettingsCollection settings, bool preserveSort = true)
		{
			if (query == null) {
				throw new ArgumentNullException ("query");
			}
			if (settings == null) {
				throw new ArgumentNullException ("settings");
			}
			
			this.settings = settings.GetSettings<BarVisualizerSettings> ();

			var prevList = listModel;

			valueColumns.Clear ();
			valueColumns.AddRange (this.settings.ValueColumns);

			// Drops NoColumn placeholders, so {Size, NoColumn, NoColumn, NoColumn, NoColumn}
			// becomes {Size}. FindAll returns a new list, which replaces the field.
			valueColumns = valueColumns.FindAll (n => n != DataField.NoColumn);

			listModel = query.Result;

			reportChart.GetChart ().GetPlotConfiguration ().SetHorizontalRotation (this.settings.HorizontalRotation);
			reportChart.GetChart ().GetPlotConfiguration ().SetVerticalRotation (this.settings.VerticalRotation);
			reportChart.GetChart ().GetPlotConfiguration ().SetItemDistributionType (this.settings.ItemDistributionType);
			reportChart.GetChart ().GetPlotConfiguration ().SetItemGroupType (this.settings.ItemGroupType);

			reportChart.BindQueryResult (query, this.settings.GroupByUnit, this.settings.OverlapBy, this.settings.GroupColumn, this.valueColumns.ToArray ());
			chartLegendPanel.Position = this.settings.LegendPosition;
			// The legend is emptied here and refilled by ReportChartRendered once the rebound
			// chart renders.
			chartLegendPanel.Clear ();

			if (prevList != null && prevList != listModel) {
				((IDisposable) prevList).Dispose ();
			}
		}

		public override void SetFilter (string filter)
		{
			reportChart.ApplyFilter (filter);
		}

		public override void Refresh ()
		{
			reportChart.Reload ();
		}

		#region Unsupported functionality members

		/// <summary>
		/// These members throw; the Supports flags and the null ActionsMenu above report the same
		/// limits to callers.
		/// </summary>
		public override Report GetPrintData (Report reportObject)
		{
			throw new NotSupportedException ();
		}

		public override Warehouse.Business.Exchange.DataExchangeSet GetExportData (string title)
		{
			throw new NotSupportedException ();
		}

		public override void ShowTotals ()
		{
			throw new NotSupportedException ();
		}

		public override void HideTotals ()
		{
			throw new NotSupportedException ();
		}

		#endregion

		public override void Dispose ()
		{
			base.Dispose ();
			
			listModel = null;
		}
	}
}
