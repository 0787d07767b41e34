using System.Linq;
using System.Reflection;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.EventLog;
using Warehouse.Hardware.Obrarix.PrintServer;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The print server of 021: the start-up launcher polls the internal log for the requests of the
    /// print server driver while the print server is enabled, and the licence keeps the poll from
    /// answering them while the program is unlicensed.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class PrintServerTests : UnlicensedTests
    {
        static readonly System.Type controller = typeof (BusinessDomain).Assembly.GetType ("PrintServerController");

        static object Field (string name) => controller.GetField (name, BindingFlags.NonPublic | BindingFlags.Static).GetValue (null);

        public PrintServerTests ()
        {
            Application.Init ();
            database = PresentationTests.ConnectNewDatabase ("printserver");
        }

        public override void Dispose ()
        {
            controller.GetMethod ("StopPolling").Invoke (null, null);
            base.Dispose ();
        }

        [Fact]
        public void TheStartupPollsTheLogWhileEnabledAndUnlicensedLeavesTheRequestsUnanswered ()
        {
            PrintServerConfiguration.Addin.PrintServerEnabled = true;
            PrintServerConfiguration.Addin.PrintServerLogicalAddress = "3";
            InternalLogEntry.AddNew ("03\u0001PrintXReport\u00011\u0001true\u0001");
            System.Action restore = AccessControlTests.KeepDomainEvents ();
            try {
                LaunchAndPoll ();
            } finally {
                restore ();
            }
        }

        // unlicensed, a receipt takes five items; one opened after an unfinished one takes its own five
        [Fact]
        public void AReceiptOpenedAfterAnUnfinishedOneTakesItsOwnFiveItems ()
        {
            var driver = (Warehouse.Business.Devices.ICashReceiptPrinterController) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("Warehouse.Hardware.Obrarix.ObrarixPrintServerDriver"), true);
            driver.OpenFiscal ();
            for (int i = 0; i < 5; i++)
                driver.AddItem ("B1", "Bread", 1, "pcs", 1.5, 20, 0, Warehouse.Data.FiscalPrinterTaxGroup.A);
            driver.OpenFiscal ();
            driver.AddItem ("B1", "Bread", 1, "pcs", 1.5, 20, 0, Warehouse.Data.FiscalPrinterTaxGroup.A);
        }

        void LaunchAndPoll ()
        {
            IStartupLauncher launcher = AddinManager.GetExtensionObjects<IStartupLauncher> ("/Warehouse/Presentation/StartUp").Single (l => l.GetType ().Name == "PrintServerStartupLauncher");
            launcher.Launch (null);
            Assert.True (BusinessDomain.OnDatabaseConnected ());
            Assert.NotNull (Field ("_timer"));

            for (int i = 0; i < 200 && !(bool) Field ("_internalLogEntriesLoaded"); i++)
                System.Threading.Thread.Sleep (50);
            Assert.True ((bool) Field ("_internalLogEntriesLoaded"));
            Assert.Single (InternalLogEntry.GetAll ("03"));

            PrintServerConfiguration.Addin.PrintServerEnabled = false;
            Assert.True (BusinessDomain.OnDatabaseConnected ());
            Assert.Null (Field ("_timer"));
        }
    }
}
