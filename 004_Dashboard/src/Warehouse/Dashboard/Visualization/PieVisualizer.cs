/*
 * Shows a data query result as a pie chart, with a legend that wraps the chart. Initialize stores
 * the pie settings and swaps in the query's result model, disposing the previous model only when
 * it is a different instance. It then hands the chart its group-by and sum columns, tilt and slice
 * cap, and clears the legend. Whenever the chart reports changed data, OnRefreshed rebuilds the
 * legend with one item per slice and raises Initialized. Toggling a legend item pulls its slice
 * out of the pie or puts it back. Printing, exporting and totals are unsupported and throw.
 */
#pragma warning disable IDE0060
using System;
using Mono.Addins;

using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Presentation;
using Warehouse.Presentation.Visualization;
using Warehouse.Widgets;
using Warehouse.Component;

namespace Warehouse.Dashboard.Visualization {
    /// <summary>
    /// Registers the class as a Mono.Addins extension under the visualization path, so the add-in
    /// system can find it as a visualizer.
    /// </summary>
    [Extension("/Warehouse/Presentation/Visualization")]
    public class PieVisualizer : DataQueryVisualizer {

        private readonly LegendPanel              legend;
        private readonly ChartPanel               chart;

        private ITableListModel                 model;
        private PieVisualizerSettings           settings;

        public PieVisualizer() {

            var panel = new ChartPanel();
            panel.SetLabelMode(LabelMode.Percentage);
            panel.SetShowPartial(false);
            chart = panel;
            // Every data change in the chart rebuilds the legend through OnRefreshed.
            chart.AddDataChanged(OnRefreshed);
            chart.Show();

            this.legend = new LegendPanel();
            // The chart sits inside the legend's alignment container, so only the legend is added
            // to this widget.
            this.legend.Alignment.Add(chart);
            this.legend.ItemToggled += OnLegendItemToggled;
            this.legend.Show();

            Add(this.legend);
        }

        public override event EventHandler Initialized;

        public override ITableListModel         Model               => this.model;
        public override VisualizerSettingsBase  CurrentSettings     => this.settings;
        /// <summary>
        /// These capability flags and the null menu agree with the print, export and totals methods
        /// below, which all throw NotSupportedException.
        /// </summary>
        public override Boolean                 SupportsSumming     => false;
        public override Boolean                 SupportsPrinting    => false;
        public override Boolean                 SupportsExporting   => false;
        public override EntityActionsMenu       ActionsMenu         => null;
        
        #region Data manipulation

        private void OnRefreshed(Object sender, EventArgs e) {

            try {
                // Clearing first keeps each refresh from adding a second copy of the legend items.
                this.legend.Clear();

                foreach (ChartSlice slice in this.chart.GetChart().Slices) {

                    // The slice tag is cast straight to String, so a tag of any other type throws
                    // InvalidCastException. Initialized is still raised in that case.
                    String title = (String)slice.GetTag();
                    String tooltip;

                    switch (this.chart.GetValueType()) {
                        case DataType.Quantity:
                            tooltip = title + "=" + Quantity.ToString(slice.Weight);
                            break;
                        // Base, foreign and mixed currency are all formatted the same way, as sale
                        // prices.
                        case DataType.BaseCurrency:
                            tooltip = title + "=" + Currency.ToString(slice.Weight, PriceType.Sale);
                            break;
                        case DataType.ForeignCurrency:
                            tooltip = title + "=" + Currency.ToString(slice.Weight, PriceType.Sale);
                            break;
                        case DataType.MixedCurrency:
                            tooltip = title + "=" + Currency.ToString(slice.Weight, PriceType.Sale);
                            break;
                        case DataType.FinanceBaseCurrency:
                            // Finance values are formatted as base-currency amounts through the
                            // default currency for partner balances.
                            tooltip = title + "=" + Currency.DefaultForPartnersBalance.ToStringFromBaseCurrency(slice.Weight, PriceType.Sale);
                            break;
                        default:
                            // Any other value type falls back to the weight's plain ToString.
                            tooltip = title + "=" + slice.Weight.ToString();
                            break;
                    }

                    // The slice is stored as the item's Tag so that OnLegendItemToggled can reach
                    // it again.
                    var item = new LegendItem(slice.Color.ToGDKColor(), title) { Tag = slice, TooltipText = tooltip };
                    this.legend.Add(item);
                }
            }
            finally {
                // Because this runs in finally, listeners are told the visualizer is ready even if
                // building the legend threw.
                this.Initialized?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Relies on the sender being a LegendItem whose Tag was set to a ChartSlice in
        /// OnRefreshed. An active item gets an offset of 10 and pulls its slice out; an inactive
        /// item gets 0.
        /// </summary>
        private void OnLegendItemToggled(Object sender, EventArgs e) {
            var item = ((LegendItem)sender);
            ((ChartSlice)item.Tag).ExplodeOffset = item.Active ? 10 : 0;
        }

        #endregion

        #region Visualizer methods

        public override void Initialize(DataQueryResult query, VisualizerSettingsCollection settings, Boolean preserveSort = true) {

            if (query == null)
                throw new ArgumentNullException(nameof(query));
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            // Both arguments are checked for null before this point, so the settings lookup cannot
            // receive a null collection.
            this.settings = settings.GetSettings<PieVisualizerSettings>();

            // The old model is kept until the chart holds the new data, and only then disposed.
            var old = this.model;
            this.model = query.Result;

            this.chart.SetData(query, this.settings.GroupByColumn, this.settings.SumColumn);
            this.chart.GetChart().GetSettings().SetTiltAngle(this.settings.Inclination);
            this.chart.SetMaxGroups(this.settings.MaxSlices);
            this.legend.Position = this.settings.LegendPosition;

            // The legend stays empty until the chart's data-changed event rebuilds it in
            // OnRefreshed.
            this.legend.Clear();

            // Passing the same model again skips disposal, which would otherwise destroy data the
            // chart is still using.
            if (old != null && old != this.model)
                old.Dispose();
        }

        /// <summary>
        /// Filtering and refreshing go straight to the chart, whose data change then rebuilds the
        /// legend.
        /// </summary>
        public override void SetFilter(String filter) { this.chart.ApplyFilter(filter); }
        public override void Refresh()                { this.chart.Refresh(); }

        public override Report GetPrintData(Report reportObject) {
            throw new NotSupportedException();
        }

        public override DataExchangeSet GetExportData(String title) {
            throw new NotSupportedException();
        }

        public override void ShowTotals() {
            throw new NotSupportedException();
        }

        public override void HideTotals() {
            throw new NotSupportedException();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Drops the reference to the model after the base class has released its resources.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            this.model = null;
        }

        #endregion

    }
}
