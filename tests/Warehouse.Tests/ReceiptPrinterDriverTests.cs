using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Stubs;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;
using Xunit;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
    /// <summary>
    /// The ESC/POS receipt printers of 021 on FiscalPrinterBase4 (with LicensedDriverBase, unlicensed
    /// here), set up in Edit > Devices and connected by the device manager to the stand-in ESC/POS printer on a loopback socket.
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

        /// <summary>The printer set up in Edit > Devices, with the settings its driver declares left at their defaults.</summary>
        static void AddPrinter (FakeKitchenPrinter printer)
        {
            using (var dialog = new ChooseEditDevice ()) {
                AnswerNext (d => {
                    Find<Entry> (d, "txtName").Text = "HP-210";
                    Find<ComboBox> (d, "cboDriver").SetSelection (DriverInfo.GetAll ().Single (i => i.Name == "EthernetPrinterDriver4").DriverType.FullName);
                    Assert.Equal ("False", Find<Entry> (d, "txt" + ConnectParameters.OpenCashDrawer).Text);
                    Find<CheckButton> (d, "chkCashReceiptPrinter").Active = true;
                    Find<Entry> (d, "txtNetworkAddress").Text = "127.0.0.1";
                    Find<Entry> (d, "txtNetworkPort").Text = printer.Port.ToString ();
                    Find<Button> (d, "btnOK").Click ();
                });
                Find<Button> (dialog.DialogControl, "btnNew").Click ();
            }
            Manager.DisconnectDevices ();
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
                Assert.Contains (receipt, line => line.StartsWith ("TOTAL") && line.EndsWith ("3.00"));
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

        [Fact]
        public void TheWriteOnlySerialPrinterPrintsTheReceiptOnItsLine ()
        {
            using (var printer = new FakeKitchenPrinter ()) {
                ImagePrinterTests.PrintReceipt ("SerialPortDriver4", new ConnectParametersCollection {
                    [ConnectParameters.Port] = "socket://127.0.0.1:" + printer.Port, [ConnectParameters.Handshake] = 0,
                    [ConnectParameters.CharsInLine] = 36, [ConnectParameters.LinesToFeedBeforeCut] = 0, [ConnectParameters.EncodingCodePage] = 866,
                    [ConnectParameters.OpenCashDrawer] = false, [ConnectParameters.OpenCashDrawerCommand] = "", [ConnectParameters.InitCommands] = "",
                    [ConnectParameters.CloseCommands] = "", [ConnectParameters.PrintTotalOnly] = false
                }, new Device ());

                for (int i = 0; i < 100 && printer.Tickets.Length == 0; i++)
                    System.Threading.Thread.Sleep (20);
                string [] receipt = Assert.Single (printer.Tickets).Select (line => line.TrimEnd ('\r')).ToArray ();
                Assert.Contains ("Bread 2", receipt);
                Assert.Contains ("Cash 5.00", receipt);
                Assert.Equal ("Change 2.00", receipt.Last ());
            }
        }

        [Fact]
        public void TheSerialReceiptPrinterPrintsCyrillicInCodePage866 ()
        {
            using (var printer = new FakeKitchenPrinter ()) {
                var driver = (ICashReceiptPrinterController) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("SerialReceiptPrinter"), true);
                driver.Connect (new ConnectParametersCollection {
                    [ConnectParameters.Port] = printer.PortSetting, [ConnectParameters.OpenCashDrawer] = false, [ConnectParameters.OpenCashDrawerCommand] = "",
                    [ConnectParameters.InitCommands] = "", [ConnectParameters.CloseCommands] = "", [ConnectParameters.PrintTotalOnly] = false
                });
                try {
                    driver.PrintTextNonFiscal ("Хлеб");
                    driver.PaperCut ();
                } finally {
                    driver.Disconnect ();
                }

                for (int i = 0; i < 100 && printer.Tickets.Length == 0; i++)
                    System.Threading.Thread.Sleep (20);
                // the stand-in reads the bytes as UTF-8, so the text is compared as bytes of code page 866
                Assert.Contains (System.Text.Encoding.UTF8.GetString (System.Text.Encoding.GetEncoding (866).GetBytes ("Хлеб")), Assert.Single (printer.Tickets).Select (line => line.TrimEnd ('\r')));
            }
        }
    }
}
