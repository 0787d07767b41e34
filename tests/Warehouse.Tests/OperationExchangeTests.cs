using System.IO;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Stubs;
using Xunit;
using Item = Warehouse.Business.Entities.Item;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
    /// <summary>
    /// 017's exchange of operations: the rows OperationExchangeDataModel makes of an operation and
    /// the operation it makes of them, the exporters that take them (the label scales, FiskalSer,
    /// ECOD) and the exchange menu that exports and imports them.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class OperationExchangeTests
    {
        static readonly Assembly exchange = typeof (Warehouse.Exchange.Exchangers.OperationExchangeDataModel).Assembly;

        static OperationExchangeTests ()
        {
            Application.Init ();
        }

        static object Launcher (string method, params object [] args) =>
            exchange.GetType ("Warehouse.Exchange.MenuLauncher").GetMethod (method, BindingFlags.Static | BindingFlags.NonPublic).Invoke (null, args);

        static Sale SaveSale (Item item, double quantity, double price)
        {
            var partner = new Partner { Code = "P1", Name = "Ann" }.CommitChanges ();
            var location = new Location { Code = "L1", Name = "Shop" }.CommitChanges ();
            var sale = new Sale { PartnerId = partner.Id, LocationId = location.Id, Date = new DateTime (2026, 12, 1) };
            sale.Details.Add (new SaleDetail { ItemId = item.Id, Quantity = quantity, OriginalPriceOut = price, PriceOut = price });
            sale.Commit ();
            return sale;
        }

        [Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
        public void ASaleGoesOutAsRowsAndComesBackAsANewSaleOfTheSamePartnerLocationAndLines (string kind) => BusinessServicesTests.Run (kind, provider => {
            var coffee = new Item { Code = "C1", Name = "Coffee", MUnit = "kg" }.CommitChanges ();
            Sale sale = SaveSale (coffee, 3, 2.5);
            sale.LoadDetails ();

            var rows = Warehouse.Exchange.Exchangers.OperationExchangeDataModel.Create (sale);
            var row = Assert.Single (rows);
            Assert.Equal (("Sale", sale.Id, "Ann", "Shop", "C1", 3.0, (double?) 2.5), (row.OperationType, row.OperationNumber, row.PartnerName, row.LocationName, row.ItemCode, row.Quantity, row.Price));

            var state = new StateHolder { OperationType = OperationType.Sale };
            Assert.True (row.Validate (args => throw new InvalidOperationException (args.Message), state));
            Operation imported = row.CreateOperation ("sales.csv");
            row.CreateOperationDetail (imported);
            imported.Commit ();

            Sale back = Sale.GetById (imported.Id);
            back.LoadDetails ();
            Assert.NotEqual (sale.Id, back.Id);
            Assert.Equal ((sale.PartnerId, sale.LocationId, sale.Date), (back.PartnerId, back.LocationId, back.Date));
            SaleDetail line = Assert.Single (back.Details);
            Assert.Equal ((coffee.Id, 3.0, 2.5), (line.ItemId, line.Quantity, line.PriceOut));
        });

        [Fact]
        public void TheRowsWrittenToAFileAreReadBackCheckedForTheImportsTypeAndARowTheUserStopsAtIsLeftOut () => BusinessServicesTests.Run ("SQLite", provider => {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
            SuppressLicenceWarning ();
            Sale sale = SaveSale (new Item { Code = "C1", Name = "Coffee" }.CommitChanges (), 2, 3);
            sale.LoadDetails ();
            var rows = Warehouse.Exchange.Exchangers.OperationExchangeDataModel.Create (sale);
            rows.Add (new Warehouse.Exchange.Exchangers.OperationExchangeDataModel { OperationNumber = 9, OperationDate = sale.Date, PartnerName = "Ann", LocationName = "Nowhere", ItemName = "Tea" });
            string file = Path.Combine (Path.GetTempPath (), "operations-" + Guid.NewGuid ().ToString ("N") + ".bsv");
            BusinessDomain.DataExporters.Single (e => e.GetType ().Name == "CSVDataExporter").Export (new ExportSettings { FileName = file },
                new DataExchangeSet ("Sales", null, false, null, new Data.Model.BindingListModel<Warehouse.Exchange.Exchangers.OperationExchangeDataModel> (rows)));

            GLib.Timeout.Add (20, () => {
                var chooser = Window.ListToplevels ().OfType<FileChooserDialog> ().FirstOrDefault (w => w.Visible);
                if (chooser == null)
                    return true;
                if (chooser.Filename != file) {
                    chooser.SetFilename (file);
                    return true;
                }
                chooser.Respond (ResponseType.Accept);
                return false;
            });
            string message = null;
            AnswerNext (d => {
                message = string.Join ("\n", RegisteredDialogsTests.Descendants (d).OfType<Label> ().Select (l => l.Text));
                d.Respond (ResponseType.Cancel);
            });
            var read = new List<Warehouse.Exchange.Exchangers.OperationExchangeDataModel> ();
            var settings = new ImportSettings { State = new StateHolder { OperationType = OperationType.Sale } };
            Assert.True (Presentation.FormHelper.ImportData<Warehouse.Exchange.Exchangers.OperationExchangeDataModel> (
                BusinessDomain.DataImporters.Single (i => i.GetType ().Name == "CSVDataImporter"), (sender, args) => read.Add (args.Entity), settings));
            Assert.Contains ("Nowhere", message);
            var row = Assert.Single (read);
            // the row was checked for the import's type, which the operation it makes takes
            Assert.IsType<Sale> (row.CreateOperation (file));
            Assert.Equal (("Ann", "Shop", "Coffee", 2.0), (row.PartnerName, row.LocationName, row.ItemName, row.Quantity));
        });

        [Fact]
        public void TheChecksReportEachMissingFieldInTurnAndStopWhereTheCallbackSaysSo () => BusinessServicesTests.Run ("SQLite", provider => {
            var found = new List<int> ();
            var empty = new Warehouse.Exchange.Exchangers.OperationExchangeDataModel ();
            // a sale needs a partner and a known location; the callback going on hears every check
            Assert.True (empty.Validate (args => { found.Add (args.FieldIndex); return true; }, new StateHolder { OperationType = OperationType.Sale }));
            Assert.Equal (new [] { 0, 1, 2, 3, 4, 5 }, found);
            // a scrap names no partner or location
            found.Clear ();
            empty.Validate (args => { found.Add (args.FieldIndex); return true; }, new StateHolder { OperationType = OperationType.Scrap });
            Assert.Equal (new [] { 3, 4, 5 }, found);
            // the callback saying no stops at the first check
            found.Clear ();
            Assert.False (empty.Validate (args => { found.Add (args.FieldIndex); return false; }, new StateHolder { OperationType = OperationType.Sale }));
            Assert.Equal (new [] { 0 }, found);
        });

        [Fact]
        public void ARecipeGoesOutAsConsumptionAndRecipeLinesAndComesBackWithItsProductsNamedAfterThem () => BusinessServicesTests.Run ("SQLite", provider => {
            var flour = new Item { Code = "F", Name = "Flour" }.CommitChanges ();
            var bread = new Item { Code = "B", Name = "Bread" }.CommitChanges ();
            new Location { Code = "L1", Name = "Bakery" }.CommitChanges ();
            var recipe = new ComplexRecipe { LocationId = Location.GetByCode ("L1").Id };
            recipe.DetailsMat.Add (new ComplexRecipeDetail { ItemId = flour.Id, Quantity = 2 });
            recipe.DetailsProd.Add (new ComplexRecipeDetail { ItemId = bread.Id, Quantity = 1 });

            var rows = Warehouse.Exchange.Exchangers.OperationExchangeDataModel.Create (recipe);
            Assert.Equal (new [] { ("Consumption", "Flour"), ("Recipe", "Bread") }, rows.Select (r => (r.OperationType, r.ItemName)));

            var state = new StateHolder { OperationType = OperationType.ComplexRecipe };
            rows.ForEach (r => r.Validate (args => true, state));
            var imported = (ComplexRecipe) rows [0].CreateOperation (null);
            rows.ForEach (r => r.CreateOperationDetail (imported));
            Assert.Equal (new [] { flour.Id }, imported.Ingredients.Select (d => d.ItemId));
            Assert.Equal (new [] { bread.Id }, imported.Products.Select (d => d.ItemId));
            Assert.Equal ("Bread", imported.Name);

            // an item no code, catalog or name finds is made
            var unknown = new Warehouse.Exchange.Exchangers.OperationExchangeDataModel { ItemCode = "N1", ItemName = "Rye", OperationType = "Consumption" };
            unknown.Validate (args => true, state);
            unknown.CreateOperationDetail (imported);
            Assert.Equal ("Rye", Item.GetByCode ("N1").Name);
        });

        /// <summary>An item the scale export sends: one of its barcodes carries the scale's marker.</summary>
        static Item ScaleItem (string code, string name, string barcode, double price) =>
            new Item { Code = code, Name = name, Name2 = name, BarCode = barcode, RetailPrice = price }.CommitChanges ();

        /// <summary>The licence warning an unlicensed exchange shows first reads hidden strings: it counts as shown, as after its first showing.</summary>
        static void SuppressLicenceWarning () =>
            exchange.GetType ("Warehouse.Exchange.Exchangers.ExchangerBase").GetProperty ("SuppressLicenseLimitationWarning", BindingFlags.Static | BindingFlags.NonPublic).SetValue (null, true);

        static Device AddScale (string name, int port)
        {
            SuppressLicenceWarning ();
            return new Device {
            Name = name, Driver = DriverInfo.GetAll ().Single (d => d.Name == "EthernetPrinterDriver6").DriverType.FullName, Purpose = DevicePurpose.ElectronicScale,
            Parameters = { [ConnectParameters.NetworkAddress] = "127.0.0.1", [ConnectParameters.NetworkPort] = port }
            }.CommitChanges ();
        }

        [Fact]
        public void AnImportedSalesItemsMarkedForTheScaleAreSentToTheLabelScaleChosenAtTheirPromotionPriceThere ()
        {
            PresentationTests.ConnectNewDatabase ("exchange-scale");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
            using (var scale = new FakeLabelScale ()) {
                AddScale ("Label scale", scale.Port);
                Item cheese = ScaleItem ("7", "Cheese", "A B C D E F G H", 12.34);
                ScaleItem ("8", "Bag", "3800000000001", 0.1);
                // a promotion runs at the sale's location
                var shop = new Location { Name = "Shop" }.CommitChanges ();
                var promotion = new Promotion { LocationId = shop.Id, Start = BusinessDomain.Today.AddDays (-1), End = BusinessDomain.Today.AddDays (1) };
                promotion.Details.Add (new PromotionDetail { ItemId = cheese.Id, Quantity = 1, PriceOut = 9.99 });
                promotion.Commit ();
                var sale = new Sale { LocationId = shop.Id, Date = new DateTime (2026, 12, 1) };
                sale.Details.Add (new SaleDetail { ItemId = cheese.Id, Quantity = 1 });
                sale.Details.Add (new SaleDetail { ItemId = Item.GetByCode ("8").Id, Quantity = 1 });

                AnswerNext (d => {
                    Assert.Equal (new [] { "Label scale" }, Find<Component.ListView.ListView> (d, "gridDevices").Model.Cast<Data.Model.BindingListModel.Pair> ().Select (p => p.Name));
                    Find<Button> (d, "btnOK").Click ();
                });
                Launcher ("ChooseOperation_OperationExport", sale, new StateHolder ());
                BusinessDomain.DeviceManager.DisconnectDevices ();

                var (price, text) = Assert.Single (scale.Items).Value;
                Assert.Equal ("999", price);
                Assert.StartsWith ("Cheese", text);
            }
        }

        [Fact]
        public void AScaleThatRefusesIsReportedByItselfAndTheExportGoesOnWithoutIt ()
        {
            PresentationTests.ConnectNewDatabase ("exchange-scale-refused");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
            var listener = new System.Net.Sockets.TcpListener (System.Net.IPAddress.Loopback, 0);
            listener.Start ();
            int closed = ((System.Net.IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop ();
            Device refusing = AddScale ("Closed scale", closed);
            Item cheese = ScaleItem ("7", "Cheese", "A B C D E F G H", 12.34);
            var reported = new List<object> ();
            EventHandler<HandleHardwareErrorArgs> handler = (sender, args) => reported.Add (args.Exception.Error.Sender);
            BusinessDomain.DeviceManager.HardwareErrorMessage += handler;
            try {
                var exporter = BusinessDomain.DataExporters.Single (e => e.ExchangeId == "Items to scale");
                AnswerNext (d => Find<Button> (d, "btnOK").Click ());
                exporter.Export (new ExportSettings (), new DataExchangeSet ("Items", null, false, null, new List<Item> { cheese }));
            } finally {
                BusinessDomain.DeviceManager.HardwareErrorMessage -= handler;
            }
            Assert.Equal ("Closed scale", Assert.IsType<Device> (Assert.Single (reported)).Name);
        }

        [Fact]
        public void TheFiskalSerExportOfOperationRowsStopsAtTheHiddenKeysOfItsMapping () => BusinessServicesTests.Run ("SQLite", provider => {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
            string file = Path.Combine (Path.GetTempPath (), "fiskalser-" + Guid.NewGuid ().ToString ("N") + ".txt");
            var exporter = BusinessDomain.DataExporters.Single (e => e.ExchangeId == "FiskalSer");
            var rows = new List<Warehouse.Exchange.Exchangers.OperationExchangeDataModel> { new Warehouse.Exchange.Exchangers.OperationExchangeDataModel { OperationNumber = 1 } };
            Exception error = Record.Exception (() => exporter.Export (new ExportSettings { FileName = file }, new DataExchangeSet ("CRM", null, false, null, rows)));
            Assert.Contains ("ResourceStrings", error.StackTrace);
            Assert.Contains ("FiskalSerExportMappingManager", error.StackTrace);
            Assert.False (File.Exists (file));
        });

        [Fact]
        public void TheEcodInvoiceStopsAtItsHiddenTagsBeforeAFileIsWrittenAndTheSalesExporterIsLeftOutOfTheSaveDialog () => BusinessServicesTests.Run ("SQLite", provider => {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
            new CompanyRecord { Name = "Firma", IsDefault = true }.CommitChanges ();
            Sale sale = SaveSale (new Item { Code = "C1", Name = "Coffee" }.CommitChanges (), 1, 2);
            var invoice = new Warehouse.Business.Documents.Invoice { OperationNumber = sale.Id, OperationType = OperationType.Sale, Number = 1, Date = sale.Date };
            string file = Path.Combine (Path.GetTempPath (), "ecod-" + Guid.NewGuid ().ToString ("N") + ".xml");

            var ecod = Mono.Addins.AddinManager.GetExtensionObjects<Warehouse.Component.IDocumentExporter> ("/Warehouse/Component/DocumentExchange").Single (e => e.GetType ().Name == "ECODDocumentExporter");
            ecod.GetType ().BaseType.GetProperty ("SuppressLicenseLimitationWarning", BindingFlags.Static | BindingFlags.NonPublic).SetValue (null, true);
            var form = new Warehouse.Component.Documenting.Form (new System.Xml.Linq.XElement ("Form"), new Warehouse.Component.Documenting.BindableFieldsContainer (invoice));
            Exception error = Record.Exception (() => ecod.Export (new Warehouse.Component.Documenting.ExportDocumentSettings { FileName = file }, new List<Warehouse.Component.Documenting.Form> { form }));
            Assert.Equal ("Warehouse.Exchange.Exchangers.ECODDataExporter", Assert.IsType<TypeInitializationException> (error).TypeName);
            Assert.Contains ("ResourceStrings", error.InnerException.StackTrace);
            Assert.False (File.Exists (file));

            // so is the sales exporter as the host makes it: the host leaves it out
            Assert.DoesNotContain (BusinessDomain.DataExporters, e => e.GetType ().Name == "ECODDataExporter");
        });

        [Fact]
        public void TheMenuStopsAtItsHiddenNamesAndItsExportAndImportAtTheirHiddenTitles () => BusinessServicesTests.Run ("SQLite", provider => {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
            object launcher = Activator.CreateInstance (exchange.GetType ("Warehouse.Exchange.MenuLauncher"), true);
            var error = Record.Exception (() => launcher.GetType ().GetMethod ("Initialize").Invoke (launcher, new object [] { null })).InnerException;
            Assert.True (error.StackTrace.Contains ("ResourceStrings"), error.ToString ());

            // the export builds the rows of the operations shown, then stops at its title
            Sale sale = SaveSale (new Item { Code = "C1", Name = "Coffee" }.CommitChanges (), 1, 2);
            error = Record.Exception (() => Launcher ("ChooseOperation_OperationsExporting", null,
                new OperationsExportingEventArgs (new List<object> { Sale.GetById (sale.Id) }, new List<object> ()))).InnerException;
            Assert.True (error.StackTrace.Contains ("MenuLauncher.ChooseOperation_OperationsExporting"), error.ToString ());
            Assert.True (error.StackTrace.Contains ("ResourceStrings"), error.ToString ());

            // the import asks for the type and the file, then stops at its progress title, having made nothing
            AnswerNext (d => {
                var list = Find<Component.ListView.ListView> (d, "lstvImportType");
                list.FocusedCell = new Component.ListView.CellPosition (0, list.Model.Cast<KeyValuePair<OperationType, string>> ().ToList ().FindIndex (p => p.Key == OperationType.Purchase));
                Find<Button> (d, "btnOK").Click ();
            });
            GLib.Timeout.Add (20, () => {
                var chooser = Window.ListToplevels ().OfType<FileChooserDialog> ().FirstOrDefault (w => w.Visible);
                chooser?.Respond (ResponseType.Cancel);
                return chooser == null;
            });
            long operations = provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM operations");
            error = Record.Exception (() => Launcher ("importDataToUT_Activated", null, EventArgs.Empty)).InnerException;
            Assert.True (error.StackTrace.Contains ("MenuLauncher.importDataToUT_Activated"), error.ToString ());
            Assert.True (error.StackTrace.Contains ("ResourceStrings"), error.ToString ());
            Assert.Equal (operations, provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM operations"));
        });
    }
}
