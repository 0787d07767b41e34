using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Business.Operations;
using Warehouse.Business.Reporting;
using Warehouse.Dashboard.Visualization;
using Warehouse.Data;
using Warehouse.Presentation.Visualization;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Tests
{
    /// <summary>
    /// The dashboard's chart visualizers and their settings pages: the charts drawn from a
    /// report query's rows.
    /// </summary>
    public class ChartVisualizerTests : DatabaseTests
    {
        static ChartVisualizerTests ()
        {
            Application.Init ();
        }

        public ChartVisualizerTests ()
        {
            database = PresentationTests.ConnectNewDatabase ("visual");
        }

        internal static void Sell (string partner, double quantity, double price, DateTime? date = null)
        {
            var sale = new Sale { PartnerId = new Partner { Name = partner }.CommitChanges ().Id, Date = date ?? DateTime.Today };
            SaleDetail line = sale.AddNewDetail ();
            line.ItemEvaluate (new Item { Name = "Tea " + partner + quantity }.CommitChanges ());
            line.Quantity = quantity;
            line.PriceOut = price;
            sale.Commit ();
        }

        internal static DataQueryResult SalesByPartner (string partnerFilter = null)
        {
            var report = new ReportQuerySalesByGoods ();
            if (partnerFilter != null)
                ((FilterFind) report.Filters [2]).Text = partnerFilter;
            return report.ExecuteReport (report.GetDataQuery ());
        }

        static VisualizerSettingsCollection BarSettings (params DbField [] values)
        {
            return BarSettings (DataField.PartnerName, DateUnits.None, values);
        }

        static VisualizerSettingsCollection BarSettings (DbField group, DateUnits unit, params DbField [] values)
        {
            return new VisualizerSettingsCollection {
                new VisualizerSettingsWraper (new BarVisualizerSettings {
                    GroupColumn = group,
                    ValueColumns = values,
                    GroupByUnit = unit,
                    OverlapBy = DateUnits.None,
                    LegendPosition = WidgetPosition.Bottom
                })
            };
        }

        /// <summary>Shows the visualizer on the query's rows and waits until its chart is drawn.</summary>
        static void Draw (DataQueryVisualizer visualizer, DataQueryResult result, VisualizerSettingsCollection settings)
        {
            bool drawn = false;
            visualizer.Initialized += delegate { drawn = true; };
            var window = new Window ("visual") { DefaultWidth = 400, DefaultHeight = 300 };
            window.Add (visualizer);
            window.ShowAll ();
            visualizer.Initialize (result, settings);
            DateTime until = DateTime.Now.AddSeconds (10);
            while (!drawn && DateTime.Now < until)
                Application.RunIteration (false);
            Assert.True (drawn);
        }

        /// <summary>The bar chart's groups (their titles) and each group's bar values, read off the chart.</summary>
        internal static Dictionary<string, double []> Bars (DataQueryVisualizer visualizer)
        {
            object reportChart = RegisteredDialogsTests.Descendants (visualizer).Single (w => w.GetType ().Name == "ReportChart");
            object chart = reportChart.GetType ().GetMethod ("GetChart").Invoke (reportChart, null);
            var groups = (IEnumerable) chart.GetType ().GetMethod ("GetItemGroups").Invoke (chart, null);
            return groups.Cast<object> ().ToDictionary (
                group => (string) group.GetType ().GetMethod ("GetTitle").Invoke (group, null),
                group => ((IEnumerable) group).Cast<object> ().Select (bar => (double) bar.GetType ().GetProperty ("Weight").GetValue (bar)).ToArray ());
        }

        [Fact]
        public void TheBarVisualizerSumsTheQueryRowsOfEachGroupIntoItsBars ()
        {
            Sell ("Acme", 2, 5);
            Sell ("Acme", 1, 4);
            Sell ("Other", 3, 2);
            var visualizer = new BarVisualizer ();

            Draw (visualizer, SalesByPartner (), BarSettings (DataField.OperationDetailTotalOut, DataField.OperationDetailQuantity, DataField.NoColumn));

            Dictionary<string, double []> bars = Bars (visualizer);
            Assert.Equal (new [] { "Acme", "Other" }, bars.Keys.OrderBy (k => k));
            Assert.Equal (new double [] { 14, 3 }, bars ["Acme"]);
            Assert.Equal (new double [] { 6, 3 }, bars ["Other"]);
        }

        [Fact]
        public void TheBarVisualizerGroupsDatedRowsByTheMonthTheSettingsName ()
        {
            Sell ("Acme", 2, 5, new DateTime (2026, 3, 2));
            Sell ("Other", 1, 4, new DateTime (2026, 3, 30));
            Sell ("Acme", 3, 2, new DateTime (2026, 4, 15));
            var visualizer = new BarVisualizer ();

            Draw (visualizer, SalesByPartner (), BarSettings (DataField.RetailDocumentDate, DateUnits.Month, DataField.OperationDetailTotalOut));

            Assert.Equal (new [] { 14.0, 6.0 }, Bars (visualizer).Values.Select (bar => bar.Single ()).OrderByDescending (sum => sum));
        }

        [Fact]
        public void AnUngroupedSaleAtAWholeHourIsLabelledWithItsTimeLikeOneWithMinutes ()
        {
            Sell ("Acme", 2, 5, new DateTime (2026, 3, 2, 10, 0, 0));
            Sell ("Other", 1, 4, new DateTime (2026, 3, 3, 10, 30, 15));
            var visualizer = new BarVisualizer ();
            var settings = BarSettings (DataField.RetailDocumentDate, DateUnits.None, DataField.OperationDetailTotalOut);
            settings.GetSettings<BarVisualizerSettings> ().OverlapBy = DateUnits.Day;

            Draw (visualizer, SalesByPartner (), settings);

            object reportChart = RegisteredDialogsTests.Descendants (visualizer).Single (w => w.GetType ().Name == "ReportChart");
            object chart = reportChart.GetType ().GetMethod ("GetChart").Invoke (reportChart, null);
            var titles = ((IEnumerable) chart.GetType ().GetMethod ("GetItemGroups").Invoke (chart, null)).Cast<object> ().ToDictionary (
                group => ((IEnumerable) group).Cast<object> ().Sum (bar => (double) bar.GetType ().GetProperty ("Weight").GetValue (bar)),
                group => (string) group.GetType ().GetMethod ("GetTitle").Invoke (group, null));
            Assert.NotEqual (string.Empty, titles [4]);
            Assert.Equal (titles [4], titles [10]);
        }

        [Fact]
        public void UngroupedSalesOverlappedByTheHourAreSummedPerMinuteOfTheHour ()
        {
            Sell ("Acme", 2, 5, new DateTime (2026, 3, 2, 10, 0, 0));
            Sell ("Other", 1, 4, new DateTime (2026, 3, 2, 11, 30, 0));
            var visualizer = new BarVisualizer ();
            var settings = BarSettings (DataField.RetailDocumentDate, DateUnits.None, DataField.OperationDetailTotalOut);
            settings.GetSettings<BarVisualizerSettings> ().OverlapBy = DateUnits.Hour;

            Draw (visualizer, SalesByPartner (), settings);

            Assert.Equal (new [] { 10.0, 4.0 }, Bars (visualizer).Values.Select (bar => bar.Sum ()).OrderByDescending (sum => sum));
        }

        [Fact]
        public void AQueryWithoutRowsOrWithoutTheGroupColumnDrawsNoBarsAndSaysSo ()
        {
            Sell ("Acme", 2, 5);
            var visualizer = new BarVisualizer ();

            Draw (visualizer, SalesByPartner ("nobody"), BarSettings (DataField.OperationDetailTotalOut));

            Assert.Empty (Bars (visualizer));
            Assert.Contains (RegisteredDialogsTests.Descendants (visualizer).OfType<Label> (), label => label.Visible && label.Text == "NoRowsLabel");

            var lacking = new BarVisualizer ();
            lacking.Initialize (SalesByPartner (), BarSettings (DataField.DocumentPartnerName, DateUnits.None, DataField.OperationDetailTotalOut));
            Assert.Empty (Bars (lacking));
            Assert.Contains (RegisteredDialogsTests.Descendants (lacking).OfType<Label> (), label => label.Text == "ChartGrousByColumn.Mandatory");
        }

        [Fact]
        public void ThePieVisualizerSumsEachGroupIntoASliceAndTheSmallestIntoOther ()
        {
            Sell ("Acme", 2, 5);
            Sell ("Acme", 1, 4);
            Sell ("Other Ltd", 3, 2);
            Sell ("Small", 1, 1);
            var visualizer = new PieVisualizer ();
            var settings = new VisualizerSettingsCollection {
                new VisualizerSettingsWraper (new PieVisualizerSettings {
                    GroupByColumn = DataField.PartnerName, SumColumn = DataField.OperationDetailTotalOut,
                    Inclination = 1, MaxSlices = 2, LegendPosition = WidgetPosition.Right
                })
            };

            Draw (visualizer, SalesByPartner (), settings);

            var slices = RegisteredDialogsTests.Descendants (visualizer).OfType<Warehouse.Widgets.LegendItem> ().Select (item => item.Tag).ToDictionary (
                slice => (string) slice.GetType ().GetMethod ("GetTag").Invoke (slice, null),
                slice => (double) slice.GetType ().GetProperty ("Weight").GetValue (slice));
            Assert.Equal (new Dictionary<string, double> { { "Acme", 14 }, { "Other", 7 } }, slices);
        }

        [Fact]
        public void TheBarSettingsPageIsFoundAtItsPathAndKeepsTheChosenChart ()
        {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "chart-visualizer-addins"));
            VisualizerSettingsPageBase page = AddinManager.GetExtensionNodes ("/Warehouse/Presentation/VisualizationSettings").Cast<TypeExtensionNode> ()
                .Select (node => (VisualizerSettingsPageBase) node.CreateInstance ())
                .Single (p => p.VisualizerTypeName == typeof (BarVisualizer).AssemblyQualifiedName);
            Sell ("Acme", 2, 5);
            VisualizerSettingsCollection settings = BarSettings (DataField.OperationDetailTotalOut);

            Assert.True (page.LoadSettings (SalesByPartner (), settings));
            RegisteredDialogsTests.Descendants (page).OfType<ToggleButton> ().Single (b => RegisteredDialogsTests.Descendants (b).OfType<Label> ().Any (l => l.Text == "Percent")).Active = true;
            Assert.True (page.SaveSettings (settings));

            var saved = settings.GetSettings<BarVisualizerSettings> ();
            Assert.Equal (Warehouse.Dashboard.Controls.BarChart.ItemGroupTypes.RelativeStack, saved.ItemGroupType);
            Assert.Equal (DataField.PartnerName, saved.GroupColumn.StrongField);
            Assert.Equal (DataField.OperationDetailTotalOut, saved.ValueColumns [0].StrongField);
        }
    }
}
