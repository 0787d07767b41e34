using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using Gtk;
using NPOI.HSSF.UserModel;
using OfficeOpenXml;
using Warehouse.Business;
using Warehouse.Business.Exchange;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The exchangers of Warehouse.Exchange (017) as the add-in host lists them at
    /// /Warehouse/Business/Exchange, writing and reading real files, unlicensed.
    /// </summary>
    public class ExchangeTests : IDisposable
    {
        readonly string folder = Path.Combine (Path.GetTempPath (), "exchange-tests-" + Guid.NewGuid ().ToString ("N"));

        static ExchangeTests ()
        {
            Application.Init ();
        }

        /// <summary>A row of a price list as an import reads it: the code, and the price it needs.</summary>
        public class PriceRow
        {
            [ExchangeProperty ("Code", false, DataField.ItemCode)]
            public string Code { get; set; }

            [ExchangeProperty ("Price", true, DataField.OperationDetailPrice)]
            public double Price { get; set; }
        }

        public ExchangeTests ()
        {
            Directory.CreateDirectory (folder);
            BusinessDomain.AppConfiguration ??= new ConfigurationProvider ();
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
        }

        public void Dispose ()
        {
            Directory.Delete (folder, true);
        }

        /// <summary>
        /// The registered exchanger of that id and kind. The licence warning that an unlicensed
        /// exchange shows first reads hidden strings, so the tests mark it as shown, as it is after
        /// its first showing.
        /// </summary>
        /// <summary>Whether the exchanger's id is the one given; the Hub's service importers, whose ids are hidden strings, are none of these.</summary>
        static bool HasId (IDataExchanger exchanger, string id)
        {
            try {
                return exchanger.ExchangeId == id;
            } catch (Exception) {
                return false;
            }
        }

        static T Exchanger<T> (string id) where T : IDataExchanger
        {
            T exchanger = BusinessDomain.DataExporters.OfType<T> ().Concat (BusinessDomain.DataImporters.OfType<T> ()).First (e => HasId (e, id));
            for (Type type = exchanger.GetType (); type != null; type = type.BaseType)
                type.GetProperty ("SuppressLicenseLimitationWarning", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue (null, true);
            return exchanger;
        }

        static DataExchangeSet Items (int rows = 2)
        {
            var table = new DataTable ();
            table.Columns.Add ("Code");
            table.Columns.Add ("Name");
            table.Columns.Add ("Price", typeof (double));
            table.Rows.Add ("C1", "Coffee; \"Arabica\"", 2.5);
            for (int i = 1; i < rows; i++)
                table.Rows.Add ("C" + (i + 1), "Tea " + i, 1.25);
            return new DataExchangeSet ("Items", table, false, new [] { DataType.String, DataType.String, DataType.Price });
        }

        string Export (string id, string file, DataExchangeSet data = null)
        {
            file = Path.Combine (folder, file);
            Exchanger<IDataExporter> (id).Export (new ExportSettings { FileName = file }, data ?? Items ());
            return file;
        }

        [Theory]
        [InlineData ("CSV", ";", "items.bsv")]
        [InlineData ("CLSV", ",", "items.bsv")]
        [InlineData ("TSV", "\t", "items.tsv")]
        public void DelimitedExportQuotesItsSeparatorAndReadsBack (string id, string separator, string name)
        {
            string file = Export (id, name);
            string [] lines = File.ReadAllLines (file, Encoding.UTF8);
            Assert.Equal (string.Join (separator, "Code", "Name", "Price"), lines [0]);
            Assert.Equal (string.Join (separator, "C1", "\"Coffee; \"\"Arabica\"\"\"", 2.5.ToString ()), lines [1]);

            var importer = Exchanger<IDataImporter> (id);
            var settings = new ImportSettings { FileName = file };
            Assert.Equal (new [] { "Code", "Name", "Price" }, importer.GetDataHeaders (settings));
            importer.ImportWithPropertyMap (settings, out string [] [] rows);
            Assert.Equal (new [] { "C1", "Coffee; \"Arabica\"", 2.5.ToString () }, rows [0]);
            Assert.Equal (2, rows.Length);
            // a blank line between the rows is passed over, the rows after it are read
            File.WriteAllLines (file, new [] { lines [0], lines [1], "", lines [2] });
            importer.ImportWithPropertyMap (settings, out rows);
            Assert.Equal (2, rows.Length);
        }
            [Fact]
        public void XmlExportReadsBackByItsColumnNames ()
        {
            string file = Export ("XML", "items.xml");
            var importer = Exchanger<IDataImporter> ("XML");
            var settings = new ImportSettings { FileName = file };
            Assert.Equal (new [] { "Code", "Name", "Price" }, importer.GetDataHeaders (settings));
            importer.ImportWithPropertyMap (settings, out string [] [] rows);
            Assert.Equal (new [] { new [] { "C1", "Coffee; \"Arabica\"", 2.5.ToString () }, new [] { "C2", "Tea 1", 1.25.ToString () } }, rows);
        }

        [Fact]
        public void SpreadsheetsHoldTheTitleTheHeadersAndTheRowsFromTheSecondColumn ()
        {
            using (var package = new ExcelPackage (new FileInfo (Export ("XLSX", "items.xlsx")))) {
                var sheet = package.Workbook.Worksheets [1];
                Assert.Equal ("Items", sheet.Cells [2, 2].Value);
                Assert.Equal (new object [] { "Code", "Name", "Price" }, new [] { sheet.Cells [4, 2].Value, sheet.Cells [4, 3].Value, sheet.Cells [4, 4].Value });
                Assert.Equal (new object [] { "C2", "Tea 1", 1.25 }, new [] { sheet.Cells [6, 2].Value, sheet.Cells [6, 3].Value, sheet.Cells [6, 4].Value });
            }

            using (var stream = File.OpenRead (Export ("EXCEL", "items.xls"))) {
                var sheet = new HSSFWorkbook (stream).GetSheetAt (0);
                Assert.Equal ("Items", sheet.GetRow (1).GetCell (1).StringCellValue);
                Assert.True (sheet.GetRow (3).GetCell (1).CellStyle.GetFont (sheet.Workbook).IsBold);
                Assert.Equal ("Coffee; \"Arabica\"", sheet.GetRow (4).GetCell (2).StringCellValue);
                Assert.Equal (1.25, sheet.GetRow (5).GetCell (3).NumericCellValue);
                Assert.Equal ("B2:D2", sheet.GetMergedRegion (0).FormatAsString ());
            }
        }

        [Fact]
        public void DbfFileDescribesItsFieldsAndPadsItsRecords ()
        {
            byte [] dbf = File.ReadAllBytes (Export ("DBF", "items.dbf"));
            Assert.Equal (DateTime.Now.Year, 1900 + dbf [1]);
            Assert.Equal (2, BitConverter.ToInt32 (dbf, 4));
            int headerLength = BitConverter.ToUInt16 (dbf, 8), recordLength = BitConverter.ToUInt16 (dbf, 10);
            Assert.Equal (32 + 3 * 32 + 1, headerLength);
            Assert.Equal (new [] { 'C', 'C', 'N' }, new [] { (char) dbf [32 + 11], (char) dbf [64 + 11], (char) dbf [96 + 11] });
            // the text fields are as wide as their longest value, the price has 18 digits with the currency's 2 decimals
            Assert.Equal (new [] { 2, 17, 18, 2 }, new int [] { dbf [32 + 16], dbf [64 + 16], dbf [96 + 16], dbf [96 + 17] });
            Assert.Equal (1 + 2 + 17 + 18, recordLength);
            Assert.Equal (headerLength + 2 * recordLength, dbf.Length);
            string second = Encoding.ASCII.GetString (dbf, headerLength + recordLength, recordLength);
            Assert.Equal (" C2Tea 1            " + "1.25".PadLeft (18), second);

            // a yes/no column is a logical field of one byte
            var table = new DataTable ();
            table.Columns.Add ("Active", typeof (bool));
            table.Rows.Add (true);
            dbf = File.ReadAllBytes (Export ("DBF", "active.dbf", new DataExchangeSet ("Items", table, false, new [] { DataType.Boolean })));
            Assert.Equal ('L', (char) dbf [32 + 11]);
            Assert.Equal (" T", Encoding.ASCII.GetString (dbf, 32 + 32 + 1, 2));
        }

        [Fact]
        public void HtmlExportEscapesItsCellsAndMarksTheFooter ()
        {
            DataExchangeSet items = Items (3);
            items.Contents.Rows [1] [1] = "<b>Tea</b>";
            var withFooter = new DataExchangeSet ("Items", items.Contents, true, items.ColumnTypes);
            string html = File.ReadAllText (Export ("HTML", "items.html", withFooter));
            Assert.Contains ("<td class=\"Normalno\">&lt;b&gt;Tea&lt;/b&gt;</td>", html);
            Assert.Contains ("<tr bgcolor=\"#F4F8FF\"><td style=\"font-weight: bold\">C3</td>", html);
        }

        [Fact]
        public void WithoutALicenceTenRowsAreWrittenAndTheLimitationStopsAtItsHiddenMessage ()
        {
            string file = Path.Combine (folder, "many.bsv");
            var error = Assert.ThrowsAny<Exception> (() => Exchanger<IDataExporter> ("CSV").Export (new ExportSettings { FileName = file }, Items (12)));
            Assert.IsType<TypeInitializationException> (error);
            Assert.Equal (11, File.ReadAllLines (file).Length);
        }
            [Fact]
        public void PdfDocumentExportIsRefusedWithoutALicenceBeforeAnyFileIsWritten ()
        {
            var pdf = Mono.Addins.AddinManager.GetExtensionObjects<Warehouse.Component.IDocumentExporter> ("/Warehouse/Component/DocumentExchange")
                .Single (e => ((IDataExchanger) e).ExchangeId == "Pdf");
            Exchanger<IDataExchanger> ("CSV");
            string file = Path.Combine (folder, "invoice.pdf");
            Assert.ThrowsAny<Exception> (() => pdf.Export (new Warehouse.Component.Documenting.ExportDocumentSettings { FileName = file }, new List<Warehouse.Component.Documenting.Form> ()));
            Assert.False (File.Exists (file));
        }
            /// <summary>Answers the next window shown whose kind is <typeparamref name="T"/>, once <paramref name="answer"/> says it has.</summary>
        static void AnswerNext<T> (Func<T, bool> answer) where T : Window
        {
            GLib.Timeout.Add (20, () => {
                T window = Window.ListToplevels ().OfType<T> ().FirstOrDefault (w => w.Visible);
                return window == null || !answer (window);
            });
        }

        /// <summary>Picks the file type named <paramref name="type"/> in the file dialog, and the file.</summary>
        static void ChooseNext (string type, string file)
        {
            AnswerNext<FileChooserDialog> (dialog => {
                if (dialog.Filter?.Name != type) {
                    dialog.Filter = dialog.Filters.First (f => f.Name == type);
                    if (dialog.Action == FileChooserAction.Save) {
                        dialog.SetCurrentFolder (Path.GetDirectoryName (file));
                        dialog.CurrentName = Path.GetFileName (file);
                    } else
                        dialog.SetFilename (file);
                }
                if (dialog.Filename != file)
                    return false;
                dialog.Respond (ResponseType.Accept);
                return true;
            });
        }

        [Fact]
        public void AListIsExportedAsTheChosenFileTypeAndImportedBackIntoItsModel ()
        {
            Exchanger<IDataExchanger> ("CLSV");
            string file = Path.Combine (folder, "prices.bsv");
            ChooseNext ("CLSV", file);
            FormHelper.ExportData<PriceRow> (new FileNameFormat ("prices"), "Prices", Items ());
            Assert.Equal (string.Join (",", "C2", "Tea 1", 1.25.ToString ()), File.ReadAllLines (file) [2]);

            var read = new List<PriceRow> ();
            ChooseNext ("CLSV", file);
            Assert.True (FormHelper.ImportData<PriceRow> (null, (sender, args) => read.Add (args.Entity), new ImportSettings ()));
            Assert.Equal (new [] { ("C1", 2.5), ("C2", 1.25) }, read.Select (r => (r.Code, r.Price)));
        }

        [Fact]
        public void AnImportWithoutAColumnItNeedsIsRefusedWithAMessage ()
        {
            Exchanger<IDataExchanger> ("CSV");
            string file = Path.Combine (folder, "codes.bsv");
            File.WriteAllLines (file, new [] { "Code;Name", "C1;Coffee" });
            ChooseNext ("CSV", file);
            string message = null;
            AnswerNext<Dialog> (dialog => {
                if (dialog is FileChooserDialog)
                    return false;
                message = string.Join ("\n", RegisteredDialogsTests.Descendants (dialog).OfType<Label> ().Select (l => l.Text));
                dialog.Respond (ResponseType.Ok);
                return true;
            });
            var read = new List<PriceRow> ();
            Assert.False (FormHelper.ImportData<PriceRow> (null, (sender, args) => read.Add (args.Entity), new ImportSettings ()));
            Assert.Empty (read);
            Assert.Contains ("The file has no column \"Price\".", message);
        }
            [Fact]
        public void TheImportTypeIsChosenFromTheSortedTypesAndAProductionOrderIsNeverADraft ()
        {
            Type type = typeof (IDataExchanger).Assembly.GetType ("Warehouse.Exchange.Dialogs.ChooseOperationImportType");
            BusinessDomain.AppConfiguration.LastImportOperationsAsDrafts = false;
            using (var dialog = (Presentation.Dialogs.DialogBase) Activator.CreateInstance (type)) {
                var list = ChooseEditTests.Find<Component.ListView.ListView> (dialog.DialogControl, "lstvImportType");
                string [] names = list.Model.Cast<KeyValuePair<OperationType, string>> ().Select (p => p.Value).ToArray ();
                Assert.Equal (names.OrderBy (n => n, StringComparer.CurrentCulture), names);
                int Row (OperationType operation) => list.Model.Cast<KeyValuePair<OperationType, string>> ().ToList ().FindIndex (p => p.Key == operation);

                ChooseEditTests.AnswerNext (d => {
                    var drafts = ChooseEditTests.Find<CheckButton> (d, "chkCreateOperationsAsDrafts");
                    drafts.Active = true;
                    list.FocusedCell = new Component.ListView.CellPosition (0, Row (OperationType.ProductionOrder));
                    Assert.False (drafts.Sensitive || drafts.Active);
                    list.FocusedCell = new Component.ListView.CellPosition (0, Row (OperationType.Purchase));
                    drafts.Active = true;
                    ChooseEditTests.Find<Button> (d, "btnOK").Click ();
                });
                Assert.Equal (ResponseType.Ok, dialog.Run ());
                Assert.Equal (OperationType.Purchase, type.GetProperty ("SelectedItem").GetValue (dialog));
                Assert.True (BusinessDomain.AppConfiguration.LastImportOperationsAsDrafts);
            }
        }
            [Fact]
        public void TheFiskalSerMappingDialogStopsAtTheHiddenKeyOfTheCrmActivityTypes ()
        {
            Type type = typeof (IDataExchanger).Assembly.GetType ("Warehouse.Exchange.Dialogs.FiskalSerExportMappingDialog");
            var error = Assert.ThrowsAny<Exception> (() => Activator.CreateInstance (type)).InnerException;
            Assert.Contains ("CrmActivityTypeManager.GetAll", error.StackTrace);
            Assert.Contains ("FiskalSerExportMappingDialog.BuildAvailableLabels", error.StackTrace);
        }

        [Fact]
        public void TheKolkostruvaPriceListHoldsTheItemsUnderTheMainTagForEachStoreKeptInTheDialog ()
        {
            PresentationTests.ConnectNewDatabase ("exchange-kolkostruva");
            var provider = BusinessDomain.DataAccessProvider;
            foreach (var (name, parent) in new [] { ("Food", 0), ("Dairy", 1), ("Cheese", 2) })
                provider.ExecuteNonQuery ("INSERT INTO itemstags (Name, ParentID) VALUES (@name, @parent)", new DbParam ("name", name), new DbParam ("parent", parent));
            var shop = new Business.Entities.Location { Name = "Shop 1" }.CommitChanges ();
            foreach (var (name, tag, type, barcode) in new [] { ("Milk", 2, Business.Entities.ItemType.None, "3800001"), ("Brie", 3, Business.Entities.ItemType.None, "3800002"), ("Delivery", 2, Business.Entities.ItemType.Service, ""), ("Bread", 1, Business.Entities.ItemType.None, "3800003") }) {
                var item = new Business.Entities.Item { Name = name, Code = name.ToUpper (), BarCode = barcode, RetailPrice = 1.5, Type = type }.CommitChanges ();
                provider.ExecuteNonQuery ("INSERT INTO itemstags_items (ItemID, TagID) VALUES (@item, @tag)", new DbParam ("item", item.Id), new DbParam ("tag", tag));
            }
            var promotion = new Business.Operations.Promotion { LocationId = shop.Id, Start = BusinessDomain.Today.AddDays (-1) };
            promotion.Details.Add (new Business.Operations.PromotionDetail { ItemId = Business.Entities.Item.GetAll ().First (i => i.Name == "Milk").Id, Quantity = 1, PriceOut = 1.2 });
            promotion.Commit ();
            var config = Business.Entities.CustomConfig.GetOrNew ("Kolkostruva ; Export configuration", string.Empty, "kolkostruva_export_configuration", string.Empty, null, BusinessDomain.CurrentWorkstation.Id, "1.0");
            config.SetJsonData (new { MainCategoryTagId = 1, Locations = new [] { new { LocationId = shop.Id, LocationName = "Shop 1", Settlement = "Sofia", StoreName = "Corner" } } });
            config.CommitChanges ();
            string [] shown = null;
            ChooseEditTests.AnswerNext (dialog => {
                shown = RegisteredDialogsTests.Descendants (dialog).OfType<Entry> ().Select (e => e.Text).OrderBy (t => t).ToArray ();
                ChooseEditTests.Find<Button> (dialog, "btnOK").Click ();
            });

            // The stored stores come back in the dialog; the root tag itself and the services are
            // left out; the barcode column holds the item's barcode, not its code; the price with
            // discount is the running promotion's, and none without one.
            string file = Export ("Kolkostruva", "prices.csv");
            Assert.Equal (new [] { "Corner", "Food", "Shop 1", "Sofia" }, shown);
            Assert.Equal (new [] {
                "\"Локация\";\"Магазин\";\"Продукт\";\"Баркод\";\"Категория\";\"Цена\";\"Цена с отстъпка\"",
                "\"Sofia\";\"Corner\";\"Milk\";\"3800001\";\"Dairy\";\"1.50\";\"1.20\"",
                "\"Sofia\";\"Corner\";\"Brie\";\"3800002\";\"Cheese\";\"1.50\";\"\"" }, File.ReadAllLines (file, Encoding.UTF8));
        }

        [Fact]
        public void TheStoryItemsImportStopsAtTheLicenceCheckBeforeItReadsTheFolder ()
        {
            File.WriteAllBytes (Path.Combine (folder, "ITEMS.DBF"), new byte [0x20]);
            var importer = Exchanger<IDataImporter> ("C7EE0E4F-C36E-45FE-A976-26F888DEA9A0");
            object [] data = null;
            var error = Assert.ThrowsAny<Exception> (() => importer.Import (new ImportSettings { FileName = Path.Combine (folder, "ITEMS.DBF") }, out data));
            // The exchange's licence consumer reads its keys through hidden strings, so it is never made.
            Assert.IsType<NullReferenceException> (error);
            Assert.Contains ("ItemsFromStoryDataImporter.Import", error.StackTrace);
            Assert.Null (data);
        }

        [Fact]
        public void TheRowsArePrintedOnTheCustomerOrderPrinterAHeaderAndValueALine ()
        {
            PresentationTests.ConnectNewDatabase ("exchange-printer");
            using (var printer = new Warehouse.Stubs.FakeKitchenPrinter ()) {
                DeviceManagerTests.AddDevice ("EscPosKitchenPrinter", Business.Devices.DevicePurpose.CustomerOrderPrinter, printer.PortSetting);
                var exporter = Exchanger<IDataExporter> ("non_fiscal_exchanger");
                Assert.True (exporter.IsAvailable);
                exporter.Export (new ExportSettings (), Items ());
                for (int i = 0; i < 100 && printer.Tickets.Length == 0; i++)
                    System.Threading.Thread.Sleep (20);
                Assert.Equal (new [] { "Code: C1", "Name: Coffee; \"Arabica\"", "Price: " + 2.5, "-", "Code: C2", "Name: Tea 1", "Price: " + 1.25, "-" },
                    Assert.Single (printer.Tickets).Select (line => System.Text.RegularExpressions.Regex.Replace (line.Trim (), " +", " ")));
                BusinessDomain.DeviceManager.DisconnectDevices ();
            }
        }

        [Fact]
        public void TheVatGroupsRatesAreSetOnTheReceiptPrinterEachInTheSlotOfItsCode ()
        {
            PresentationTests.ConnectNewDatabase ("exchange-vat");
            using (var printer = new Warehouse.Stubs.FakeUsnPrinter ()) {
                var device = DeviceManagerTests.AddDevice ("SerialCommandDriver", Business.Devices.DevicePurpose.CashReceiptPrinter, printer.PortSetting);
                device.Parameters [Business.Devices.ConnectParameters.DeviceCommandPrefix] = printer.Prefix;
                device.CommitChanges ();
                var exporter = Exchanger<IDataExporter> ("FiscalPrinter");
                Assert.True (exporter.IsAvailable);
                var groups = new [] { new Business.Entities.VATGroup { Code = "B", VatValue = 9 }, new Business.Entities.VATGroup { Code = "A", VatValue = 20 }, new Business.Entities.VATGroup { Code = "Z", VatValue = 5 } };
                exporter.Export (new ExportSettings (), new DataExchangeSet ("VAT", new DataTable (), false, model: groups));
                Assert.Equal ("20000900", printer.VatRates);
                BusinessDomain.DeviceManager.DisconnectDevices ();
            }
        }

        [Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
        public void ItemsAreFoundByTheTagsTheyAreTiedToAndATagByTheTagsUnderIt (string kind)
        {
            DataProvider provider = ModulesDatabaseCollection.Connect (kind);
            if (provider == null)
                return;
            try {
                foreach (var (name, parent) in new [] { ("Food", 0), ("Dairy", 1), ("Tools", 0) })
                    provider.ExecuteNonQuery ("INSERT INTO itemstags (Name, ParentID) VALUES (@name, @parent)", new DbParam ("name", name), new DbParam ("parent", parent));
                foreach (var (name, tag, type) in new [] { ("Milk", 2, Business.Entities.ItemType.None), ("Voucher", 2, Business.Entities.ItemType.ElectronicServices), ("Saw", 3, Business.Entities.ItemType.None) }) {
                    var item = new Business.Entities.Item { Name = name, Type = type }.CommitChanges ();
                    provider.ExecuteNonQuery ("INSERT INTO itemstags_items (ItemID, TagID) VALUES (@item, @tag)", new DbParam ("item", item.Id), new DbParam ("tag", tag));
                }
                Assert.Equal (new [] { "Dairy" }, Business.Entities.ItemsTag.GetById (1).Children.Select (t => t.Name));
                Assert.Equal (new [] { "Milk", "Voucher" }, Business.Entities.Item.GetAll (null, new long [] { 2 }, false, false, true).Select (i => i.Name));
                Assert.Equal (new [] { "Milk", "Saw" }, Business.Entities.Item.GetAll (null, new long [] { 2, 3 }, false, false, true, Business.Entities.ItemType.ElectronicServices).Select (i => i.Name));
            } finally {
                ModulesDatabaseCollection.Drop (provider);
            }
        }

        [Fact]
        public void TheKolkostruvaDialogKeepsAStoreWithoutItsCityFromBeingSavedAndCancelWritesNothing ()
        {
            PresentationTests.ConnectNewDatabase ("exchange-kolkostruva-city");
            BusinessDomain.DataAccessProvider.ExecuteNonQuery ("INSERT INTO itemstags (Name, ParentID) VALUES ('Food', 0)");
            var shop = new Business.Entities.Location { Name = "Shop 1" }.CommitChanges ();
            var config = Business.Entities.CustomConfig.GetOrNew ("Kolkostruva ; Export configuration", string.Empty, "kolkostruva_export_configuration", string.Empty, null, BusinessDomain.CurrentWorkstation.Id, "1.0");
            config.SetJsonData (new { MainCategoryTagId = 1, Locations = new [] { new { LocationId = shop.Id, LocationName = "Shop 1", StoreName = "Corner" } } });
            config.CommitChanges ();
            string message = null;
            ChooseEditTests.AnswerNext (dialog => {
                ChooseEditTests.Find<Button> (dialog, "btnOK").Click ();
                ChooseEditTests.Find<Button> (dialog, "btnCancel").Click ();
            });
            ChooseEditTests.AnswerNext (dialog => {
                message = string.Join ("\n", RegisteredDialogsTests.Descendants (dialog).OfType<Label> ().Select (l => l.Text));
                dialog.Respond (ResponseType.Ok);
            });

            string file = Export ("Kolkostruva", "prices.csv");
            Assert.Contains ("City is empty", message);
            Assert.False (File.Exists (file));
            // Nothing was saved: the stored stores are still those without a city.
            Assert.DoesNotContain ("Settlement", Business.Entities.CustomConfig.GetOrNew ("Kolkostruva ; Export configuration", string.Empty, "kolkostruva_export_configuration", string.Empty, null, BusinessDomain.CurrentWorkstation.Id, "1.0").GetStringData ());
        }
    }
}
