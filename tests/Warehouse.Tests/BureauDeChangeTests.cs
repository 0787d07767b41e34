using System;
using System.IO;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Server;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The servers add-in's bureau de change (002): a receipt file dropped into the folder that
    /// FileWatcherServer watches is finalized by ForexOperationFinalizer on the stand-in printer.
    /// </summary>
    public class BureauDeChangeTests : UnlicensedTests
    {
        readonly string root = Path.Combine (Path.GetTempPath (), "bureau-tests-" + Guid.NewGuid ().ToString ("N"));

        public BureauDeChangeTests ()
        {
            Gtk.Application.Init ();
            database = PresentationTests.ConnectNewDatabase ("bureau");
            BusinessDomain.DeviceManager.DisconnectDevices ();
        }

        public override void Dispose ()
        {
            BusinessDomain.DeviceManager.DisconnectDevices ();
            base.Dispose ();
        }

        [Fact]
        public void AReceiptFileDroppedInTheWatchedFolderIsFinalizedIntoASaleAndPrinted ()
        {
            string input = Directory.CreateDirectory (Path.Combine (root, "in")).FullName;
            using (var printer = new FakeIclPrinter ()) {
                DeviceManagerTests.AddDevice ("NarrowPaperDriver", DevicePurpose.CashReceiptPrinter, printer.PortSetting);
                ServerBase server = new ServerEntity { Name = "Bureau", Enabled = true, TypeName = "bureau", InputFolder = input,
                    OutputFolder = Path.Combine (root, "out"), ErrorFolder = Path.Combine (root, "error"), FilePattern = "*.xml",
                    BureauLicenseNumber = "B-1" }.CommitChanges ().CreateInstance ();
                server.Start ();
                Assert.True (server.IsRunning, server.LastError);
                try {
                    File.WriteAllLines (Path.Combine (input, "BDC2.xml"), new [] { "USD cash 2 TZS 2.5", "I P REF8 John CRDB Dar", "**R-0044" });
                    for (int i = 0; i < 300 && Directory.GetFiles (input).Length > 0; i++)
                        System.Threading.Thread.Sleep (50);
                } finally {
                    server.Stop ();
                }
                Assert.Single (Directory.GetFiles (Path.Combine (root, "out"), "*_BDC2.xml"));
                Assert.Equal (1, printer.ReceiptNumber);
                // The receipt's XML record for the upload queue stops at a hidden element name (ReceiptXmlBuilder): none is queued.
                Assert.Empty (OperationProperty.GetAll (operationType: null, operationNumber: null, id: null, key: "tz_forex_export",
                    operationNumbers: null, stringValueExact: null));
            }
        }

        [Fact]
        public void ABureauWithoutAnOutputFolderDoesNotFinalizeTheSameReceiptFileAgainAndAgain ()
        {
            string input = Directory.CreateDirectory (Path.Combine (root, "in")).FullName;
            using (var printer = new FakeIclPrinter ()) {
                DeviceManagerTests.AddDevice ("NarrowPaperDriver", DevicePurpose.CashReceiptPrinter, printer.PortSetting);
                ServerBase server = new ServerEntity { Name = "Bureau", Enabled = true, TypeName = "bureau", InputFolder = input,
                    ErrorFolder = Path.Combine (root, "error"), FilePattern = "*.xml", BureauLicenseNumber = "B-1" }.CommitChanges ().CreateInstance ();
                File.WriteAllLines (Path.Combine (input, "BDC3.xml"), new [] { "USD cash 2 TZS 2.5", "I P REF9 John CRDB Dar", "**R-0045" });
                server.Start ();
                try {
                    System.Threading.Thread.Sleep (3000);
                } finally {
                    server.Stop ();
                }
                Assert.InRange (printer.ReceiptNumber, 0, 1);
            }
        }
    }
}
