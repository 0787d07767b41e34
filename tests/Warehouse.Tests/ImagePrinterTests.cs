using System;
using System.IO;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The image printers of 021 on ImagePrinter (030): a receipt is drawn as a picture and sent to
    /// the stand-in ESC/POS printer as raster rows, or written to a file as a PNG picture. Their
    /// models and settings are hidden strings, so the devices list leaves them out and the tests
    /// connect them themselves.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class ImagePrinterTests : DatabaseTests
    {
        public ImagePrinterTests ()
        {
            database = PresentationTests.ConnectNewDatabase ("imageprinter");
        }

        /// <summary>Connects the driver (of the device given, where its receipts read the device's settings) and prints a receipt of one item paid in cash on it, as the device manager does.</summary>
        internal static void PrintReceipt (string driverType, ConnectParametersCollection parameters, Warehouse.Business.Entities.Device owner = null)
        {
            var driver = (ICashReceiptPrinterController) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType (driverType), true);
            if (owner != null)
                ((DriverBase) driver).Owner = owner;
            driver.Connect (parameters);
            try {
                driver.OpenFiscal ();
                driver.AddItem ("B1", "Bread", 2, "pcs", 1.5, 20, 0, FiscalPrinterTaxGroup.A);
                driver.Payment (5, BasePaymentType.Cash);
                driver.CloseFiscal (out _);
            } finally {
                driver.Disconnect ();
            }
        }

        [Fact]
        public void AReceiptIsSentToTheNetworkPrinterAsAPictureOfItsDotsPerLine ()
        {
            using (var printer = new FakeKitchenPrinter ()) {
                PrintReceipt ("Warehouse.Hardware.Obrarix.GenericEscPOSEPrinter", new ConnectParametersCollection {
                    [ConnectParameters.NetworkAddress] = "127.0.0.1", [ConnectParameters.NetworkPort] = printer.Port,
                    [ConnectParameters.PrintLogo] = true, [ConnectParameters.LineWidth] = 512
                });

                for (int i = 0; i < 100 && printer.Pictures.Length == 0; i++)
                    System.Threading.Thread.Sleep (20);
                byte [] [] picture = Assert.Single (printer.Pictures);
                Assert.All (picture, row => Assert.Equal (64, row.Length));
                // the item, its amount, the payment, the separator, the total and the change: six text lines
                Assert.True (picture.Length > 6 * 15, picture.Length.ToString ());
                Assert.Contains (picture, row => row.Any (dots => dots != 0));
            }
        }

        [Fact]
        public void TheFilePrinterWritesTheReceiptAsAPngOfItsLineWidth ()
        {
            string file = Path.Combine (Path.GetTempPath (), "receipt-" + Guid.NewGuid () + ".png");
            try {
                PrintReceipt ("Warehouse.Hardware.Obrarix.GenericFilePrinter", new ConnectParametersCollection {
                    [ConnectParameters.FilePrintFile] = file, [ConnectParameters.LineWidth] = 300
                });

                byte [] png = File.ReadAllBytes (file);
                Assert.Equal (new byte [] { 0x89, (byte) 'P', (byte) 'N', (byte) 'G' }, png.Take (4));
                Assert.Equal (300, (png [16] << 24) | (png [17] << 16) | (png [18] << 8) | png [19]);
            } finally {
                File.Delete (file);
            }
        }
    }
}
