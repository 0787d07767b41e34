using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The ESC/POS receipt printers of 021 on FiscalPrinterBase4 (with LicensedDriverBase, unlicensed
    /// here), connected by the device manager to the stand-in ESC/POS printer on a loopback socket.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class ReceiptPrinterDriverTests : UnlicensedTests
    {
        static DeviceManager Manager => BusinessDomain.DeviceManager;

        public ReceiptPrinterDriverTests ()
        {
            Application.Init ();
            database = PresentationTests.ConnectNewDatabase ("receiptprinters");
            Manager.DisconnectDevices ();
        }

        public override void Dispose ()
        {
            Manager.DisconnectDevices ();
            base.Dispose ();
        }

        static Device AddPrinter (FakeKitchenPrinter printer)
        {
            Device device = new Device {
                Name = "HP-210", Driver = DriverInfo.GetAll ().Single (d => d.Name == "EthernetPrinterDriver4").DriverType.FullName,
                Purpose = DevicePurpose.CashReceiptPrinter,
                Parameters = {
                    [ConnectParameters.NetworkAddress] = "127.0.0.1", [ConnectParameters.NetworkPort] = printer.Port,
                    [ConnectParameters.OpenCashDrawer] = false, [ConnectParameters.InitCommands] = "", [ConnectParameters.CloseCommands] = "",
                    [ConnectParameters.OpenCashDrawerCommand] = "", [ConnectParameters.PrintTotalOnly] = false
                }
            }.CommitChanges ();
            Manager.DisconnectDevices ();
            return device;
        }

        [Fact]
        public void ASaleIsPrintedAsAReceiptWithItsLines ()
        {
            using (var printer = new FakeKitchenPrinter ()) {
                AddPrinter (printer);
                var sale = new Sale ();
                sale.Details.Add (new SaleDetail { ItemCode = "B1", ItemName = "Bread", MUnitName = "pcs", Quantity = 2, PriceOut = 1.5 });
                Manager.FinalizeOperation (new FinalizeOperationOptions { Sale = sale, Action = FinalizeAction.PrintFiscal });

                for (int i = 0; i < 100 && printer.Tickets.Length == 0; i++)
                    System.Threading.Thread.Sleep (20);
                string [] receipt = Assert.Single (printer.Tickets).Select (line => line.TrimEnd ('\r')).ToArray ();
                Assert.Contains ("Bread 2", receipt);
                Assert.Contains ("pcs 1.50x3.00", receipt);
                Assert.Contains (receipt, line => line.StartsWith ("Check") && line.EndsWith ("3.00"));
                Assert.Equal ("Cash 3.00", receipt.Last ());
            }
        }

        [Fact]
        public void WithoutALicenceTheReceiptPrinterRefusesAQuantityOfThree ()
        {
            using (var printer = new FakeKitchenPrinter ()) {
                AddPrinter (printer);
                ICashReceiptPrinterController driver = Manager.CashReceiptPrinterDriver;
                driver.OpenFiscal ();
                var error = Assert.Throws<HardwareErrorException> (() => driver.AddItem ("B1", "Bread", 3, "pcs", 1, 0, 0, FiscalPrinterTaxGroup.A));
                Assert.Contains ("Product quantity exceeds limit", error.Error.Errors);
            }
        }
    }
}
