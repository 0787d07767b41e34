using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Dashboard.Visualization;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Visualization;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// What the dashboard page stands on: the visualizer settings dialog over the settings pages
    /// registered at /Warehouse/Presentation/VisualizationSettings, the page's layout and the keys
    /// the main window hands it.
    /// </summary>
    public class ShellTests : DatabaseTests
    {
        static ShellTests ()
        {
            Application.Init ();
        }

        public ShellTests ()
        {
            database = PresentationTests.ConnectNewDatabase ("shell");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "chart-visualizer-addins"));
            ChartVisualizerTests.Sell ("Acme", 2, 5);
        }

        static VisualizerSettingsPageBase PiePage (VisualizerSettingsDialog dialog)
        {
            return dialog.SettingsPages.Single (page => page.VisualizerTypeName == typeof (PieVisualizer).AssemblyQualifiedName);
        }

        [Fact]
        public void OkPutsEachPagesSettingsIntoTheCollectionAfterItsSavingSettingsAndChoosesThePageShown ()
        {
            var settings = new VisualizerSettingsCollection ();
            using (var dialog = new VisualizerSettingsDialog (ChartVisualizerTests.SalesByPartner (), settings)) {
                VisualizerSettingsPageBase pie = PiePage (dialog);
                Assert.NotEqual (pie, dialog.SettingsPages.First ());
                RegisteredDialogsTests.Descendants (pie).OfType<HScale> ().Single (scale => scale.Adjustment.Upper == 50).Value = 7;
                bool savedBefore = true;
                pie.SavingSettings += (sender, args) => {
                    savedBefore = settings.GetSettings<PieVisualizerSettings> () != null;
                    pie.CurrentSettings.UseCustomAutoRefresh = true;
                };
                ChooseEditTests.AnswerNext (d => {
                    var pages = ChooseEditTests.Find<Notebook> (d, "nbkPages");
                    pages.CurrentPage = pages.PageNum (pie);
                    ChooseEditTests.Find<Button> (d, "btnOK").Click ();
                });

                Assert.Equal (ResponseType.Ok, dialog.Run ());

                Assert.False (savedBefore);
                PieVisualizerSettings saved = settings.GetSettings<PieVisualizerSettings> ();
                Assert.Equal (7, saved.MaxSlices);
                Assert.True (saved.UseCustomAutoRefresh);
                Assert.Equal (pie.VisualizerTypeName, settings.GetSettings<CurrentVisualizerSettings> ().VisualizerTypeName);
            }
        }

        [Fact]
        public void TheDialogOpensOnTheChosenVisualizerAndCancelLeavesTheCollectionAsItWas ()
        {
            var settings = new VisualizerSettingsCollection { new VisualizerSettingsWraper (new CurrentVisualizerSettings (typeof (PieVisualizer).AssemblyQualifiedName)) };
            using (var dialog = new VisualizerSettingsDialog (ChartVisualizerTests.SalesByPartner (), settings)) {
                bool raised = false;
                Widget shown = null;
                PiePage (dialog).SavingSettings += (sender, args) => raised = true;
                ChooseEditTests.AnswerNext (d => {
                    var pages = ChooseEditTests.Find<Notebook> (d, "nbkPages");
                    shown = pages.GetNthPage (pages.CurrentPage);
                    ChooseEditTests.Find<Button> (d, "btnCancel").Click ();
                });

                Assert.Equal (ResponseType.Cancel, dialog.Run ());

                Assert.Same (PiePage (dialog), shown);
                Assert.False (raised);
                Assert.IsType<CurrentVisualizerSettings> (Assert.Single (settings).Settings);
            }
        }

        /// <summary>The [Widget] fields of DashboardPage, by their names and types.</summary>
        class DashboardWidgets
        {
#pragma warning disable 0649
            [Widget] VBox vbxDashboardRoot, vbxOperation;
            [Widget] Alignment algPanelsView, algPanelsPanel, algPanelsEditPanel;
            [Widget] Notebook nbkActions;
            [Widget] Label lblGridEdit, lblGridWidth, lblGridHeight, lblPanels, lblAutoRefreshInterval, lblPanelsEdit;
            [Widget] Button btnGridWidthDown, btnGridWidthUp, btnGridWidth, btnGridHeightDown, btnGridHeightUp, btnGridHeight, btnGridHelp, btnRefresh, btnPanelsHelp, btnPanelEditHelp;
            [Widget] ToggleButton btnAutoRefresh, btnPanelAdd, btnPanelRemove, btnPanelMove, btnPanelResize, btnPanelFilter, btnPanelView;
            [Widget] ComboBox cboAutoRefresh;
#pragma warning restore 0649
            internal Notebook Actions => nbkActions;
        }

        [Fact]
        public void TheDashboardLayoutHoldsEveryWidgetThePageBindsUnderTheNameItIsLoadedBy ()
        {
            Assembly assembly = typeof (PieVisualizer).Assembly;
            // LoadLocalGlade (this, "Dashboard.glade", ...) takes the resource whose name ends so.
            string name = Assert.Single (assembly.GetManifestResourceNames (), n => n.EndsWith (".Dashboard.glade", StringComparison.Ordinal));
            var widgets = new DashboardWidgets ();

            new Glade.XML (assembly, name, "vbxDashboardRoot", null).Autoconnect (widgets);

            Assert.All (typeof (DashboardWidgets).GetFields (BindingFlags.Instance | BindingFlags.NonPublic), field => Assert.NotNull (field.GetValue (widgets)));
            Assert.Equal (4, widgets.Actions.NPages);
        }

        class KeyPage : WbpBase
        {
            internal readonly Button Inside = new Button ("inside");

            public KeyPage ()
            {
                Add (Inside);
            }

            public override string PageTitle => "keys";
        }

        [Fact]
        public void TheMainWindowHandsItsCurrentPageTheKeysPressedWhileTheFocusIsOutsideIt ()
        {
            var main = new FrmMain ();
            var page = new KeyPage ();
            main.AddNewPage (page);
            main.Window.ShowAll ();
            int outer = 0;
            page.OuterKeyPressed += (sender, args) => outer++;

            main.Window.Focus = null;
            DialogsTests.Press (main.Window, Gdk.Key.Escape);
            page.Inside.GrabFocus ();
            DialogsTests.Press (main.Window, Gdk.Key.Escape);

            Assert.Equal (1, outer);
            main.Window.Destroy ();
        }

        [Fact]
        public void APageHandsF1ToTheHelpAndLeavesOtherKeysToItself ()
        {
            var help = new KeyPressEventArgs { Args = new object [] { WidgetsTests.MakeKey (Gdk.Key.F1) } };
            var escape = new KeyPressEventArgs { Args = new object [] { WidgetsTests.MakeKey (Gdk.Key.Escape) } };

            Assert.True (FormHelper.TryHandleKeyPress (this, help, "Dashboard"));
            Assert.True ((bool) help.RetVal);
            Assert.False (FormHelper.TryHandleKeyPress (this, escape, "Dashboard"));
        }
    }
}
