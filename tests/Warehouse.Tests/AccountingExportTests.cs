using System.IO;
using System.Reflection;
using System.Text;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Operations;
using Warehouse.Exchange.Accounting;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The accounting exporters of Warehouse.Exchange (017) as the add-in host lists them at
    /// /Warehouse/Business/AccountingExport, and its e-invoice document exporter, exporting
    /// invoices saved on SQLite, unlicensed.
    /// </summary>
    public class AccountingExportTests : IDisposable
    {
        readonly string folder = Path.Combine (Path.GetTempPath (), "accounting-export-" + Guid.NewGuid ().ToString ("N"));
        readonly string database;

        public AccountingExportTests ()
        {
            Directory.CreateDirectory (folder);
            database = PresentationTests.ConnectNewDatabase ("accounting");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
            Partner partner = new Partner { Code = "P1", Name = "Trade Ltd", Bulstat = "BG123", TaxNumber = "123" }.CommitChanges ();
            VATGroup vat = new VATGroup { Code = "1", Name = "A", VatValue = 20 }.CommitChanges ();
            ItemsGroup drinks = new ItemsGroup { Code = "7", Name = "Drinks/Hot" }.CommitChanges ();
            Item tea = new Item { Name = "Tea", VatGroupId = vat.Id, GroupId = drinks.Id }.CommitChanges ();
            var sale = new Sale { PartnerId = partner.Id };
            sale.Details.Add (new SaleDetail { ItemId = tea.Id, ItemName = "Tea", Quantity = 2, PriceOut = 5, VATOut = 1 });
            sale.Commit ();
            Invoice.CreateFromSale (sale).CommitChanges ();
            var purchase = new Purchase { PartnerId = partner.Id };
            purchase.Details.Add (new PurchaseDetail { ItemId = tea.Id, ItemName = "Tea", Quantity = 3, PriceIn = 2, VATIn = 0.4 });
            purchase.Commit ();
            Invoice received = Invoice.CreateFromPurchase (purchase);
            received.Number = 77;
            received.CommitChanges ();
        }

        public void Dispose ()
        {
            Directory.Delete (folder, true);
            DatabaseTests.Leave (database);
        }

        /// <summary>Exports the issued and received invoices through the registered exporter of that id into the folder.</summary>
        string Export (string id, string file, AccountingFilters filters = null)
        {
            IAccountingExporter exporter = AddinManager.GetExtensionObjects<IAccountingExporter> ("/Warehouse/Business/AccountingExport").First (e => e.ExchangeId == id);
            // The licence warning an unlicensed export shows first reads hidden strings; it is marked as shown.
            Type exchanger = exporter.GetType ();
            while (exchanger.Name != "ExchangerBase")
                exchanger = exchanger.BaseType;
            exchanger.GetProperty ("SuppressLicenseLimitationWarning", BindingFlags.Static | BindingFlags.NonPublic).SetValue (null, true);
            file = Path.Combine (folder, file);
            exporter.Export (new ExportSettings { FileName = file, FolderName = folder }, filters ?? new AccountingFilters { ExportIssuedInvoices = true, ExportReceivedInvoices = true });
            return file;
        }

        [Fact]
        public void RivalWritesARowPerInvoiceIssuedFirst ()
        {
            string [] lines = File.ReadAllLines (Export ("AccountingExporterRival", "rival.csv"), Encoding.GetEncoding (1251));
            Assert.Equal (2, lines.Length);
            Assert.StartsWith ("4532000020;4532000020;", lines [0]);
            Assert.Contains (";0000000001;", lines [0]);
            Assert.Contains (";10,00;0,00;2,00;", lines [0]);
            Assert.EndsWith (";BG123;123;Trade Ltd;;издаден", lines [0]);
            Assert.Contains (";0000000077;", lines [1]);
            Assert.EndsWith ("получен", lines [1]);
        }

        [Fact]
        public void BusinessNavigatorWritesTheReceivedAndTheIssuedInvoicesApart ()
        {
            Export ("BIRT", "birt.csv");
            string issued = File.ReadAllText (Path.Combine (folder, "invoices_issued.csv"), Encoding.GetEncoding (1251));
            string received = File.ReadAllText (Path.Combine (folder, "invoices_received.csv"), Encoding.GetEncoding (1251));
            Assert.Contains ("0000000001", issued);
            Assert.Contains ("Trade Ltd", issued);
            Assert.Contains ("0000000077", received);
        }
        [Fact]
        public void WorkflowWritesAHeaderAndItemLinesPerInvoice ()
        {
            string text = File.ReadAllText (Export ("20788d3e-e368-45f2-90fb-65eb214d2df1", "workflow.txt"), Encoding.UTF8);
            Assert.Contains ("0000000001", text);
            Assert.Contains ("0000000077", text);
            Assert.Contains ("Tea", text);
            Assert.Contains ("\tfakt_prod\t", text);
        }

        [Fact]
        public void OfficePlusZipsTheDocumentsAndTheirLines ()
        {
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile (Export ("OfficePlus", "office.zip"))) {
                Assert.Equal (new [] { "ac.txt", "al.txt", "dl.txt", "ka.txt" }, zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry> ().Select (e => e.Name).ToArray ());
                string headers = new StreamReader (zip.GetInputStream (zip.GetEntry ("ac.txt")), Encoding.GetEncoding (1251)).ReadToEnd ();
                Assert.StartsWith ("1\t", headers);
                Assert.Contains ("\t411\t0\t0\t702\t0\t0\t10,00\r\n", headers);
            }
        }

        [Fact]
        public void TelbebexWritesALinePerInvoiceThePurchasesInTheirVatGroup ()
        {
            string [] lines = File.ReadAllLines (Export ("Telbebex Delta Pro", "telbebex.txt"), Encoding.GetEncoding (1251));
            Assert.Equal (2, lines.Length);
            Assert.StartsWith ("\"1\"", lines [0]);
            Assert.Contains ("0000000077\",Invoice\",7.20\"", lines [0]);
            Assert.StartsWith ("\"2\"", lines [1]);
            Assert.Contains ("0000000001\",Invoice\",12.00\",\"16\"", lines [1]);
            Assert.EndsWith (",BG123\",, \",NA\",\",2.00", lines [1]);
        }

        [Fact]
        public void NapWritesTheLedgersAndTheDeclarationForTheFilteredMonth ()
        {
            var issued = new List<Warehouse.Data.DataFilter> { new Warehouse.Data.DataFilter (Warehouse.Data.DataField.Date) { Values = new object [] { new DateTime (2026, 3, 1), new DateTime (2100, 1, 1) }, IsValid = true } };
            Export ("Bulgarian НАП (VAT Files)", "nap.txt", new AccountingFilters { ExportIssuedInvoices = true, ExportReceivedInvoices = true, IssuedInvoicesFilter = issued });
            string sales = File.ReadAllText (Path.Combine (folder, "Справка за ДДС.txt"), Encoding.GetEncoding (1251));
            string purchases = File.ReadAllText (Path.Combine (folder, "ДДС Покупки.txt"), Encoding.GetEncoding (1251));
            Assert.Contains ("2026031              120000000001", sales);
            Assert.Contains ("Trade Ltd", sales);
            Assert.Contains ("10.00           2.00          10.00           2.00", sales);
            Assert.Contains ("2026031              120000000077", purchases);
            Assert.Contains ("6.00           1.20", purchases);
            Assert.Contains ("202603", File.ReadAllText (Path.Combine (folder, "ДДС Продажби.txt"), Encoding.GetEncoding (1251)));
        }

        [Fact]
        public void TheIssuedDateFilterOfTheExportDialogKeepsTheInvoicesIssuedInItsRange ()
        {
            // The dialog filters the invoices by DataField.IssuedDate, the invoice's own date.
            Func<DateTime, List<Warehouse.Data.DataFilter>> from = start => new List<Warehouse.Data.DataFilter> {
                new Warehouse.Data.DataFilter (Warehouse.Data.DataFilterLogic.Between, Warehouse.Data.DataField.IssuedDate) { Values = new object [] { start, start.AddYears (1) }, IsValid = true } };
            Assert.Single (File.ReadAllLines (Export ("TXT_CONVERT", "now.txt", new AccountingFilters { ExportIssuedInvoices = true, IssuedInvoicesFilter = from (DateTime.Today.AddMonths (-1)) })));
            Assert.False (File.Exists (Export ("TXT_CONVERT", "past.txt", new AccountingFilters { ExportIssuedInvoices = true, IssuedInvoicesFilter = from (new DateTime (2000, 1, 1)) })));
        }

        [Fact]
        public void PlusMinusWritesALinePerInvoiceLineWithItsGroupAndVat ()
        {
            string [] lines = File.ReadAllLines (Export ("TXT_CONVERT", "plusminus.txt"), Encoding.UTF8);
            Assert.Equal (2, lines.Length);
            Assert.StartsWith ("Prod|", lines [0]);
            Assert.Contains ("|0000000001|Trade Ltd|BG123|123|Default location|Stoka|Drinks|Hot|Tea|||2|0|10|DDS20|Prod|12|2||5|BGN|", lines [0]);
            Assert.StartsWith ("Priob|", lines [1]);
            Assert.Equal (43, lines [1].Split ('|').Length);
        }

        [Fact]
        public void AjurWritesTheInvoicesAndTheirLinesWithTheirVatRate ()
        {
            Export ("Бонев Софт Ажур", "ajur.txt", new AccountingFilters { ExportIssuedInvoices = true });
            string header = File.ReadAllText (Directory.GetFiles (folder, "SA1_*").Single (), Encoding.GetEncoding (1251));
            string lines = File.ReadAllText (Directory.GetFiles (folder, "SA2_*").Single (), Encoding.GetEncoding (1251));
            Assert.StartsWith ("\"0000000001\";\"1\";", header);
            Assert.Contains ("\"00000P1\";\"Trade Ltd\"", header);
            Assert.Contains ("\"10.00\";\"10.00\";\"2.00\";\"12.00\"", header);
            Assert.Contains ("\"Tea\";\"\";\"2\"", lines);
            Assert.Contains ("\"20\";\"0.00\";\"2.000\"", lines);
        }

        /// <summary>
        /// The Armenian e-invoice, a document exporter at /Warehouse/Component/DocumentExchange: without
        /// a licence it refuses before any file is written; behind that check a form of the invoice
        /// becomes the e-invoice XML of its supplier, buyer and lines.
        /// </summary>
        [Fact]
        public void TheArmenianEInvoiceIsRefusedUnlicensedAndBehindTheLicenceWritesTheInvoicesSupplierBuyerAndLines ()
        {
            CompanyRecord company = CompanyRecord.Default;
            company.Name = "Shop Ltd";
            company.Bulstat = "02512345";
            company.City = "Yerevan";
            company.CommitChanges ();
            var exporter = AddinManager.GetExtensionObjects<Warehouse.Component.IDocumentExporter> ("/Warehouse/Component/DocumentExchange")
                .Single (e => ((IDataExchanger) e).ExchangeId == "Armenian Invoice");
            exporter.GetType ().BaseType.GetProperty ("SuppressLicenseLimitationWarning", BindingFlags.Static | BindingFlags.NonPublic).SetValue (null, true);
            var form = new Warehouse.Component.Documenting.Form (new System.Xml.Linq.XElement ("Form"),
                new Warehouse.Component.Documenting.BindableFieldsContainer (Invoice.GetAllIssued (new Warehouse.Data.DataQuery ()).Single ()));
            string file = Path.Combine (folder, "invoice.xml");
            Assert.ThrowsAny<Exception> (() => exporter.Export (new Warehouse.Component.Documenting.ExportDocumentSettings { FileName = file }, new List<Warehouse.Component.Documenting.Form> { form }));
            Assert.False (File.Exists (file));

            exporter.GetType ().GetMethod ("Export", BindingFlags.Static | BindingFlags.NonPublic).Invoke (null, new object [] { file, form });
            System.Xml.Linq.XNamespace hot = "HOT";
            System.Xml.Linq.XElement header = System.Xml.Linq.XDocument.Load (file).Root.Element (hot + "FormHeader");
            Assert.Equal (("02512345", "Shop Ltd", "Yerevan"), ((string) header.Element (hot + "Seller").Element (hot + "Subscribers").Element (hot + "Code"),
                (string) header.Element (hot + "Seller").Element (hot + "Subscribers").Element (hot + "Name"), (string) header.Element (hot + "Seller").Element (hot + "Community")));
            Assert.Equal ("Trade Ltd", (string) header.Element (hot + "Buyer").Element (hot + "Subscribers").Element (hot + "Name"));
            System.Xml.Linq.XElement good = header.Element (hot + "Goods").Element (hot + "Good");
            Assert.Equal (new [] { "Tea", "", "2.00", "5.00", "10.00", "20.00", "2.00", "12.00" }, good.Elements ().Select (e => e.Value));
        }

        [Fact]
        public void TheExportDialogExportsTheCheckedDocumentsThroughTheConfiguredProgramToTheFileChosen ()
        {
            Gtk.Application.Init ();
            Warehouse.Component.ComponentHelper.SetUIThread ();
            Type configurationType = typeof (IAccountingExporter).Assembly.GetType ("Warehouse.Exchange.Accounting.AccountingConfiguration");
            object configuration = configurationType.GetProperty ("Addin").GetValue (null);
            configurationType.GetProperty ("AccountingProgram").SetValue (configuration, "TXT_CONVERT");
            configurationType.GetProperty ("CheckIssuedInvoices").SetValue (configuration, true);
            configurationType.GetProperty ("CheckReceivedInvoices").SetValue (configuration, false);
            configurationType.Assembly.GetType ("Warehouse.Exchange.Exchangers.ExchangerBase").GetProperty ("SuppressLicenseLimitationWarning", BindingFlags.Static | BindingFlags.NonPublic).SetValue (null, true);
            string file = Path.Combine (folder, "dialog.txt");
            var dialog = (Warehouse.Presentation.Dialogs.DialogBase) Activator.CreateInstance (configurationType.Assembly.GetType ("Warehouse.Exchange.Accounting.ExportToAccounting"), true);
            Assert.Equal ("TXT_CONVERT", ChooseEditTests.Find<Gtk.Label> (dialog.DialogControl, "lblProgramName").Text);

            ChooseEditTests.AnswerNext (d => {
                var chooser = ChooseEditTests.Find<Gtk.FileChooserWidget> (d, "fileChooser");
                chooser.SetCurrentFolder (folder);
                chooser.CurrentName = "dialog.txt";
                for (int i = 0; i < 100 && string.IsNullOrEmpty (chooser.Filename); i++) {
                    while (Gtk.Application.EventsPending ())
                        Gtk.Application.RunIteration ();
                    System.Threading.Thread.Sleep (20);
                }
                ChooseEditTests.Find<Gtk.Button> (d, "btnOK").Click ();
            });
            ChooseEditTests.Find<Gtk.Button> (dialog.DialogControl, "btnOK").Click ();
            string line = Assert.Single (File.ReadAllLines (file));
            Assert.StartsWith ("Prod|", line);
            Assert.Contains ("|0000000001|Trade Ltd|", line);
            dialog.Dispose ();
        }
    }
}
