using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The document printers of 021 (on CashReceiptPrinterDriver3): a receipt is laid out on the
    /// form of its name and handed to the driver's page printer, which sends it to the stand-in
    /// ESC/POS printer as a picture or exports it to a file in its folder. The receipt forms the
    /// part ships are behind a hidden resource name, so the tests add the form as a part adds
    /// one (ComponentHelper.AddonForms); the drivers' models and settings are hidden strings, so
    /// the devices list leaves them out and the tests connect them themselves.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class DocumentPrinterTests : UnlicensedTests
    {
        private const string RECEIPT_FORM = "Obrarix.cashpayment";

        private class TestReceiptForm : CustomFormProvider
        {
            protected override DocumentBase CreateSampleDocument () => null;

            public override XElement GetFormRoot () => XElement.Parse (@"<Form formName='Obrarix.cashpayment'>
                <Section><TextBox sourceField='TotalLabel'/></Section>
                <Section><TextBox sourceField='TotalValue'/></Section>
              </Form>");
        }

        public DocumentPrinterTests ()
        {
            Gtk.Application.Init ();
            ComponentHelper.SetUIThread ();
            database = PresentationTests.ConnectNewDatabase ("documentprinter");
            ComponentHelper.AddonForms [RECEIPT_FORM] = new TestReceiptForm ();
        }

        public override void Dispose ()
        {
            ComponentHelper.AddonForms.Remove (RECEIPT_FORM);
            base.Dispose ();
        }

        [Fact]
        public void TheNetworkDocumentPrinterSendsTheReceiptsFormAsAPicture ()
        {
            using (var printer = new FakeKitchenPrinter ()) {
                ImagePrinterTests.PrintReceipt ("EthernetPrinterDriver2", new ConnectParametersCollection {
                    [ConnectParameters.NetworkAddress] = "127.0.0.1", [ConnectParameters.NetworkPort] = printer.Port,
                    [ConnectParameters.PrintGraphics] = true, [ConnectParameters.DotsPerLine] = 256
                });

                for (int i = 0; i < 100 && printer.Pictures.Length == 0; i++)
                    System.Threading.Thread.Sleep (20);
                byte [] [] picture = Assert.Single (printer.Pictures);
                Assert.All (picture, row => Assert.Equal (32, row.Length));
                // the form's text is printed, the paper around it is not
                Assert.Contains (picture, row => row.Any (dots => dots != 0));
                Assert.Contains (picture, row => row.All (dots => dots == 0));
            }
        }

        [Fact]
        public void TheFileDocumentPrinterExportsTheReceiptToItsFolder ()
        {
            string folder = Path.Combine (Path.GetTempPath (), "receipts-" + Guid.NewGuid ());
            void Export () => ImagePrinterTests.PrintReceipt ("DocumentPrinterDriver", new ConnectParametersCollection {
                [ConnectParameters.OutputDirectory] = folder, [ConnectParameters.PaperWidth] = 384,
                [ConnectParameters.UseMarginLeft] = false, [ConnectParameters.UseMarginTop] = false
            });
            try {
                Export ();

                string file = Assert.Single (Directory.GetFiles (folder));
                Assert.Equal ("FileStReport00001.prn", Path.GetFileName (file));
                Assert.True (new FileInfo (file).Length > 0);

                // the next export is numbered after the last one in the folder and leaves the earlier ones
                File.WriteAllText (Path.Combine (folder, "FileStReport00007.prn"), "earlier report");
                Export ();

                Assert.True (File.Exists (Path.Combine (folder, "FileStReport00008.prn")));
                Assert.Equal ("earlier report", File.ReadAllText (Path.Combine (folder, "FileStReport00007.prn")));
            } finally {
                if (Directory.Exists (folder))
                    Directory.Delete (folder, true);
            }
        }

        [Fact]
        public void TheFormPrinterPrintsTheReceiptOnTheNamedSystemPrinter ()
        {
            string folder = Path.Combine (Path.GetTempPath (), "form-printer-" + Guid.NewGuid ());
            string current = Environment.CurrentDirectory;
            Directory.CreateDirectory (folder);
            try {
                // Gtk's test printers, which write test-output.pdf in the current folder: with no
                // print service the other backends wait for one, and Gtk finds no virtual printer
                // (Print to File) by name.
                Gtk.Settings.Default.SetStringProperty ("gtk-print-backends", "test", "test");
                Environment.CurrentDirectory = folder;
                ImagePrinterTests.PrintReceipt ("EthernetRegisterDriver", new ConnectParametersCollection {
                    [ConnectParameters.UseDefaultPrinter] = false, [ConnectParameters.PrinterName] = "Print to Test Printer 1",
                    [ConnectParameters.UseCustomPaperWidth] = true, [ConnectParameters.PaperWidth] = 384,
                    [ConnectParameters.UseMarginLeft] = false, [ConnectParameters.UseMarginTop] = false
                });

                string output = Path.Combine (folder, "test-output.pdf");
                for (int i = 0; i < 100 && !File.Exists (output); i++)
                    while (Gtk.Application.EventsPending ()) Gtk.Application.RunIteration ();
                string pdf = File.ReadAllText (output);
                Assert.StartsWith ("%PDF", pdf);
                Assert.Single (System.Text.RegularExpressions.Regex.Matches (pdf, @"/Type /Page\b"));
                // one page of the connected paper width, as tall as the receipt's form
                Assert.Matches (@"/MediaBox \[ ?0 0 384 \d+", pdf);
            } finally {
                Environment.CurrentDirectory = current;
                Gtk.Settings.Default.SetStringProperty ("gtk-print-backends", "file", "test");
                Directory.Delete (folder, true);
            }
        }
    }
}
