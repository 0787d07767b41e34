using System;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Dashboard;
using Warehouse.Dashboard.Visualization;
using Warehouse.Data;
using Warehouse.Presentation.Visualization;
using Warehouse.Widgets;
using Xunit;
using DateRanges = Warehouse.Business.Reporting.FilterDateRange.DateRanges;

namespace Warehouse.Tests
{
    /// <summary>
    /// The dashboard's layout kept in the database per user, and its panels, which run their
    /// report and draw it with the visualizer their settings choose.
    /// </summary>
    public class StorageTests : DatabaseTests
    {
        static StorageTests ()
        {
            Application.Init ();
        }

        public StorageTests ()
        {
            database = PresentationTests.ConnectNewDatabase ("storage");
            BusinessDomain.LoggedUser = new User { Id = 1 };
            Entity.Flush ();
        }

        public override void Dispose ()
        {
            Entity.Flush ();
            BusinessDomain.LoggedUser = null;
            base.Dispose ();
        }

        static Entity Panel (long id) => Entity.GetAll ().Single (e => e.Id == id);

        /// <summary>Shows the panel in the dashboard's grid and refreshes it as the grid's page (PanelPage) does.</summary>
        static EntityPanel ShowPanel (Entity entity, string upgradeTip = null)
        {
            var grid = new GridLayout<EntityPanel, Entity> (Entity.EnsurePanelsGrid (), 2, 2);
            var panel = new EntityPanel (entity, upgradeTip);
            grid.AddEntity (panel, 0, 0);
            new Window ("dashboard") { grid }.ShowAll ();
            panel.Update (true, false, true);
            return panel;
        }

        [Fact]
        public void TheLayoutIsStoredWithItsPanelsQueriesAndSettings_AndReadBackAfterAFlush ()
        {
            Assert.Equal ("PanelsGrid", Entity.EnsurePanelsGrid ().Type);
            Entity chart = Panel (2);
            chart.Name = "Monthly";
            chart.VisualizerSettings.GetSettings<BarVisualizerSettings> ().GroupColumn = DataField.ConditionName;
            chart.CommitChanges ();
            Entity.Delete (3);
            Entity.Flush ();

            Assert.Equal (new long [] { 1, 2 }, Entity.GetAll ().Select (e => e.Id));
            Entity stored = Panel (2);
            Assert.Equal ("Monthly", stored.Name);
            Assert.Equal (nameof (EntityPanel), stored.Type);
            Assert.Equal (DateRanges.LastMonth, stored.DataQuery.Filters [1].Values [2]);
            Assert.Equal (DataField.OrderDate, stored.DataQuery.OrderBy.StrongField);
            Assert.Equal (DataField.ConditionName, stored.VisualizerSettings.GetSettings<BarVisualizerSettings> ().GroupColumn.StrongField);
            Assert.Equal (typeof (BarVisualizer).AssemblyQualifiedName, stored.VisualizerSettings.GetSettings<CurrentVisualizerSettings> ().VisualizerTypeName);
            Assert.False (stored.IsDirty);
        }

        [Fact]
        public void EachUserHasHisOwnLayout_AndAChangedSettingMakesThePanelDirty ()
        {
            Entity chart = Panel (3);
            chart.VisualizerSettings.GetSettings<PieVisualizerSettings> ().MaxSlices = 5;
            Assert.True (chart.IsDirty);
            chart.CommitChanges ();
            Assert.False (chart.VisualizerSettings.IsDirty);
            Entity.Flush ();

            BusinessDomain.LoggedUser = new User { Id = 2 };
            Assert.Equal (50, Panel (3).VisualizerSettings.GetSettings<PieVisualizerSettings> ().MaxSlices);
            BusinessDomain.LoggedUser = new User { Id = 1 };
            Assert.Equal (5, Panel (3).VisualizerSettings.GetSettings<PieVisualizerSettings> ().MaxSlices);
        }

        [Fact]
        public void APanelRunsItsReportAndDrawsItWithTheVisualizerItsSettingsChoose ()
        {
            ChartVisualizerTests.Sell ("Acme", 2, 5);
            ChartVisualizerTests.Sell ("Other", 3, 2);
            EntityPanel panel = ShowPanel (Panel (2));

            var bars = RegisteredDialogsTests.Descendants (panel).OfType<BarVisualizer> ().Single ();
            DateTime until = DateTime.Now.AddSeconds (10);
            while (ChartVisualizerTests.Bars (bars).Count == 0 && DateTime.Now < until)
                Application.RunIteration (false);
            Assert.Equal (new [] { "Acme", "Other" }, ChartVisualizerTests.Bars (bars).Keys.OrderBy (k => k));

            panel.ButtonSettings.VisualizerSettings = Panel (3).VisualizerSettings;
            panel.Update (false, false, true);
            Assert.Single (RegisteredDialogsTests.Descendants (panel).OfType<PieVisualizer> ());
            Assert.True (panel.EnsureDataQueryResult (false));
        }

        [Fact]
        public void APanelPastTheFreeOnesShowsTheUpgradeTipAndRunsNoReport ()
        {
            EntityPanel panel = ShowPanel (Panel (2), "Upgrade to see more panels");

            Assert.Contains (RegisteredDialogsTests.Descendants (panel).OfType<Label> (), l => l.Text == "Upgrade to see more panels");
            Assert.Empty (RegisteredDialogsTests.Descendants (panel).OfType<DataQueryVisualizer> ());
            Assert.Null (panel.ButtonSettings.DataQueryResult);
            Assert.False (panel.EnsureDataQueryResult (true));
        }

        [Fact]
        public void AReportThatFailsShowsItsErrorInThePanel_OrReachesTheCallerThatHandlesIt ()
        {
            Entity broken = Panel (2);
            broken.ReportTypeName = "Warehouse.Business.Reporting.NoSuchReport";
            EntityPanel panel = ShowPanel (broken);

            Assert.Contains (RegisteredDialogsTests.Descendants (panel).OfType<Label> (), l => l.Text.Contains ("NoSuchReport"));
            Assert.ThrowsAny<TypeLoadException> (() => panel.Update (true));
        }
    }
}
