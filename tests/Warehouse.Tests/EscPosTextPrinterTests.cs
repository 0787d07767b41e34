using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The text-mode ESC/POS receipt printers of 021 (EscPOSTextPrinerBase): the network one prints a
    /// receipt's items, total and change as text lines on the stand-in printer. Its model and settings
    /// are hidden strings, so the devices list leaves it out and the test connects it itself.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class EscPosTextPrinterTests : DatabaseTests
    {
        public EscPosTextPrinterTests ()
        {
            database = PresentationTests.ConnectNewDatabase ("textprinter");
        }

        /// <summary>The network text printer, connected to the stand-in printer.</summary>
        static ICashReceiptPrinterController Connect (FakeKitchenPrinter printer)
        {
            var driver = (ICashReceiptPrinterController) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("Warehouse.Hardware.Obrarix.GenericEscPOSTextEPrinter"), true);
            driver.Connect (new ConnectParametersCollection {
                [ConnectParameters.NetworkAddress] = "127.0.0.1", [ConnectParameters.NetworkPort] = printer.Port,
                [ConnectParameters.TextCharsPerLine] = 32, [ConnectParameters.LinesToFeedBeforeCut] = 0,
                [ConnectParameters.IsCashBoxConnected] = false, [ConnectParameters.OpenCashDrawerCommand] = string.Empty, [ConnectParameters.PrintTotalOnly] = false
            });
            return driver;
        }

        [Fact]
        public void AReceiptIsPrintedAsTextWithItsItemsTotalAndChange ()
        {
            using (var printer = new FakeKitchenPrinter ()) {
                ICashReceiptPrinterController driver = Connect (printer);
                try {
                    driver.OpenFiscal ();
                    driver.AddItem ("B1", "Bread", 2, "pcs", 1.5, 20, 0, FiscalPrinterTaxGroup.A);
                    driver.Payment (5, BasePaymentType.Cash);
                    driver.CloseFiscal (out _);
                } finally {
                    driver.Disconnect ();
                }

                for (int i = 0; i < 100 && printer.Tickets.Length == 0; i++)
                    System.Threading.Thread.Sleep (20);
                string [] ticket = Assert.Single (printer.Tickets);
                Assert.Contains (ticket, line => line.Contains ("Bread"));
                Assert.Contains (ticket, line => line.Contains ("3") && line.Contains ("text totals"));
                Assert.Contains (ticket, line => line.Contains ("2") && line.Contains ("text change align"));
            }
        }

        // the device manager cancels a receipt whose printing failed; the text printer ends it with a cut
        [Fact]
        public void ACancelledReceiptIsCutAndTheNextOneStartsFromNothing ()
        {
            using (var printer = new FakeKitchenPrinter ()) {
                ICashReceiptPrinterController driver = Connect (printer);
                try {
                    driver.OpenFiscal ();
                    driver.AddItem ("B1", "Bread", 2, "pcs", 1.5, 20, 0, FiscalPrinterTaxGroup.A);
                    driver.CancelFiscalOperation (out bool annulled);
                    Assert.True (annulled);
                    Assert.Throws<HardwareErrorException> (() => driver.Payment (5, BasePaymentType.Cash));
                } finally {
                    driver.Disconnect ();
                }

                for (int i = 0; i < 100 && printer.Tickets.Length == 0; i++)
                    System.Threading.Thread.Sleep (20);
                Assert.Contains (Assert.Single (printer.Tickets), line => line.Contains ("Bread"));
            }
        }
    }
}
