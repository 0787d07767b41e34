using System;
using System.Linq;
using Gtk;
using Warehouse.Presentation;
using Warehouse.Presentation.OS;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The custom reports' menus (006) as the host makes them with the main window, and the
    /// reports tree's entries opened from their menu items (PresentationDomain.CreateReport).
    /// </summary>
    public class CustomReportsMenuTests : UnlicensedTests
    {
        static CustomReportsMenuTests ()
        {
            Application.Init ();
        }

        internal static void SetMainForm (FrmMain main)
        {
            typeof (PresentationDomain).GetProperty ("MainForm").GetSetMethod (true).Invoke (null, new object [] { main });
        }

        [Fact]
        public void TheReportsMenuFollowsToolsAndItsEntriesAndChooserStopAtTheCatalogsHiddenNames ()
        {
            database = PresentationTests.ConnectNewDatabase ("custom-reports-menu");
            var main = new FrmMain ();
            SetMainForm (main);
            try {
                IMenuLauncher launcher = Mono.Addins.AddinManager.GetExtensionObjects<IMenuLauncher> ("/Warehouse/Presentation/Menu").Single (l => l.GetType ().Name == "ReportDesignerMenuExtension");

                Exception stop = Assert.ThrowsAny<Exception> (() => launcher.Initialize (main));

                Assert.Contains ("at ReportFieldCatalog..ctor", stop.StackTrace);
                var names = main.MainMenu.Select (item => item.Name).ToList ();
                Assert.Equal (names.IndexOf ("mnuTools") + 1, names.IndexOf ("ReportsMenu"));
                Assert.Equal (names.IndexOf ("mnuHelp") - 1, names.IndexOf ("Report"));
                Assert.NotNull (PresentationDomain.ReportsTree.FindNode (node => node.Name == "ReportsMenu"));
                Type chooser = typeof (PresentationDomain).Assembly.GetType ("ReportChooseDialog");
                Exception chooserStop = Assert.ThrowsAny<Exception> (() => Activator.CreateInstance (chooser, true));
                Assert.Contains ("at ReportFieldCatalog..ctor", chooserStop.InnerException.StackTrace);
            } finally {
                SetMainForm (null);
                main.Window.Destroy ();
            }
        }

        [Fact]
        public void AReportsMenuItemAsksForTheFiltersAndOpensTheResultInAPage ()
        {
            database = PresentationTests.ConnectNewDatabase ("create-report");
            var main = new FrmMain ();
            SetMainForm (main);
            try {
                RegisteredDialogsTests.WhenShown ("dlgReportFilter", dialog => RegisteredDialogsTests.Descendants (dialog).OfType<Button> ().Single (b => b.Name == "btnOK").Click ());

                PresentationDomain.CreateReport (PresentationDomain.OSIntegration.CreateMenuItem ("mnuRepSales", null));

                var page = Assert.IsType<WbpReportResult> (main.WorkBook.CurrentPage);
                Assert.Equal (new Warehouse.Business.Reporting.ReportQuerySales ().Name, page.PageTitle);
            } finally {
                SetMainForm (null);
                main.Window.Destroy ();
            }
        }
    }
}
