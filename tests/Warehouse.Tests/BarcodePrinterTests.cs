using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Addins;
using Warehouse.BarcodePrinter;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The label printing add-in (014) as the host makes it: its licence consumer, its settings, its
    /// label sheets and the files it adds to backups; then the rules they rest on.
    /// </summary>
    public class BarcodePrinterTests : UnlicensedTests
    {
        static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

        static object Get (object target, string property) => target.GetType ().GetProperty (property).GetValue (target);

        static void Set (object target, string property, object value) => target.GetType ().GetProperty (property).SetValue (target, value);

        [Fact]
        public void LabelPrintingIsAmongTheLicenceConsumersAndNotLicensedWithoutALicence ()
        {
            ILicenseConsumer consumer = BusinessDomain.AllLicenseConsumers.Single (c => c.GetType ().Name == "LicenseConsumer" && c.GetType ().Namespace == null);
            consumer.Reinit ();
            Assert.Equal ("Barcode Printing", consumer.Name);
            Assert.Equal (LicenseConsumerStatus.Invalid, consumer.Status);
            Assert.Same (consumer, consumer.GetType ().GetMethod ("Current").Invoke (null, null));
        }

        [Fact]
        public void TheLabelSettingsStartAtTheirDefaultsAndAreReadBackFromTheDatabase ()
        {
            database = PresentationTests.ConnectNewDatabase ("barcode-settings");
            System.Type type = warehouse.GetType ("BarcodePrinterConfig");
            object first = new InMemoryConfigurationHolder ().Addins [type];
            Assert.True ((bool) Get (first, "UseDefaultPrinter"));
            Assert.Equal (AskDialogState.NotSaved, Get (first, "AskBeforeBarcodeGeneration"));
            Assert.Equal (AskDialogState.No, Get (first, "AskToPrintOnItemSalePriceChange"));
            Assert.Equal (DefaultQuantityValue.OriginalInOperation, Get (first, "DefaultQttyForBarcodes"));

            Set (first, "UseDefaultPrinter", false);
            Set (first, "BarcodePrinter", "Labels");
            Set (first, "AskBeforeBarcodeGeneration", AskDialogState.Yes);
            Set (first, "LastSheet", "A4 3 x 8");

            object second = new InMemoryConfigurationHolder ().Addins [type];
            Assert.False ((bool) Get (second, "UseDefaultPrinter"));
            Assert.Equal ("Labels", Get (second, "BarcodePrinter"));
            Assert.Equal (AskDialogState.Yes, Get (second, "AskBeforeBarcodeGeneration"));
            Assert.Equal ("A4 3 x 8", BusinessDomain.DataAccessProvider.GetConfigurationByKey ("BarcodePrinterLastSheet"));
        }

        [Fact]
        public void TheSettingsPageShowsTheStoredAnswersAndStoresTheChosenOnesInTheDatabase ()
        {
            BusinessDomain.AppConfiguration = new InMemoryConfigurationHolder ();
            database = PresentationTests.ConnectNewDatabase ("barcode-settings-page");
            string shownAsk = null;
            SettingsPagesTests.ChangeInSettings ("Barcode printer", page => {
                shownAsk = ChooseEditTests.Find<Gtk.ComboBox> (page, "cboAskToGenerate").GetSelectedText ();
                ChooseEditTests.Find<Gtk.ComboBox> (page, "cboAskToGenerate").Active = 2;
                ChooseEditTests.Find<Gtk.ComboBox> (page, "cboDefaultQttyForBarcodes").Active = 1;
            });

            Assert.Equal ("Ask", shownAsk);
            object settings = SettingsPagesTests.Addin (BusinessDomain.AppConfiguration, "BarcodePrinterConfig");
            Assert.Equal (AskDialogState.No, Get (settings, "AskBeforeBarcodeGeneration"));
            Assert.Equal (DefaultQuantityValue.One, Get (settings, "DefaultQttyForBarcodes"));
            Assert.Equal ("No", BusinessDomain.DataAccessProvider.GetConfigurationByKey ("BarcodePrinterAskBeforeBarcodeGeneration"));
        }

        [Fact]
        public void ASheetSavedUnderTheNameOfAnotherReplacesItAndANewSheetOfThatNameTakesItsLayout ()
        {
            BusinessDomain.InitAppConfiguration ();
            database = PresentationTests.ConnectNewDatabase ("barcode-sheets");
            new Sheet (true) { Name = "Shelf labels", Rows = 8, Columns = 3 }.CommitChanges ();
            new Sheet (true) { Name = "Shelf labels", Rows = 10, Columns = 4, RowPadding = 2 }.CommitChanges ();

            Sheet stored = Assert.Single (Sheet.GetAll ());
            Assert.Equal (10, stored.Rows);
            var reopened = new Sheet ("Shelf labels", true);
            Assert.Equal (new [] { 10, 4, 2 }, new [] { reopened.Rows, reopened.Columns, reopened.RowPadding });
            // A name that no stored sheet has takes the predefined sheet's layout: one A4 label.
            var a4 = new Sheet ("A4 Sheet", true);
            Assert.Equal (new [] { 1, 1 }, new [] { a4.Rows, a4.Columns });
            Assert.Equal (210, a4.GetLabelSize ().Width);
            // 13 rows of 5 labels on A4's 210 x 297 mm, less the sheet's margins.
            var sheet = new Sheet ("99.1 x 38.1mm (13L x 5R)", true);
            Assert.Equal (new [] { 38, 21 }, new [] { sheet.GetLabelSize ().Width, sheet.GetLabelSize ().Height });
            // The sheets reach the database a second after the last change.
            System.Threading.Thread.Sleep (1500);
            Assert.Contains ("Shelf labels", System.Text.Encoding.UTF8.GetString (Assert.Single (Business.Entities.CustomConfig.Get ("labels")).Data));
        }

        [Fact]
        public void TheLabelFilesAndTheReportDesignersLayoutAreNamedForBackups ()
        {
            string [] paths = AddinManager.GetExtensionObjects<IConfigFileBackupPathsProvider> ("/Warehouse/Data/ConfigFileBackupPaths")
                .Where (p => p.GetType ().Name.StartsWith ("ConfigFileBackupPaths")).SelectMany (p => p.GetAll ()).ToArray ();
            Assert.Contains (Path.Combine (StoragePaths.UserAppDataFolder, "plugin_wazzabarcodeprinter.xml"), paths);
            Assert.Contains (Path.Combine (StoragePaths.UserAppDataFolder, "exportconfig"), paths);
            Assert.Contains (Path.Combine (StoragePaths.UserAppDataFolder, "CustomReportDockLayout.xml"), paths);
        }

        [Fact]
        public void ALabelSavedUnderANameReplacesTheLabelOfThatNameAndItsBarcodeDrawsTheBoundField ()
        {
            BusinessDomain.InitAppConfiguration ();
            database = PresentationTests.ConnectNewDatabase ("barcode-labels");
            var barcode = new Component.Documenting.Barcode { Settings = { Type = BarCodeType.Ean13, TextPosition = TextPosition.None }, SourceField = "EAN", Style = { RelativeWidth = 100, Height = 40 } };
            var form = new Component.Documenting.Form ();
            form.Children.Add (barcode);
            BarcodeLabel.Save (form, "Shelf");
            barcode.SourceField = "ItemId";
            BarcodeLabel.Save (form, "Shelf");

            BarcodeLabel label = Assert.Single (BarcodeLabel.GetAll ());
            Assert.Equal ("Shelf", BarcodeLabel.GetByName ("Shelf").Name);
            using (var surface = new Cairo.ImageSurface (Cairo.Format.ARGB32, 200, 50))
            using (var context = new Cairo.Context (surface))
            using (Pango.Layout layout = Pango.CairoHelper.CreateLayout (context))
            using (new Component.Printing.DrawingProviderCairo (context, layout)) {
                // The stored template makes a form whose barcode shows the item's code, not the EAN field.
                Component.Documenting.Form printed = Component.Documenting.DocumentHelper.FormObjectCreator.CreateForm (label.Template,
                    new Component.Documenting.BindableFieldsContainer { ["ItemId"] = "4006381333931", ["EAN"] = "not a code" });
                printed.PageWidth = 200;
                printed.PageHeight = 50;
                printed.Draw (0, new Business.Geometry.PointD ());
                surface.Flush ();
                byte [] pixels = surface.Data;
                int dark = Enumerable.Range (0, 200).Count (x => pixels [(20 * 200 + x) * 4 + 3] > 0);
                Assert.InRange (dark, 40, 160);
            }

            label.Delete ();
            Assert.Null (BarcodeLabel.GetByName ("Shelf"));
        }

        [Fact]
        public void ThePredefinedLabelsAreTheA4TemplatesFirstThenFourDesignsOfEachBarcodeTypeAndAnUnknownNameGivesTheFirst ()
        {
            BarcodeLabel.FlushCache ();
            var groups = BarcodeLabel.PredefinedLabels;
            Assert.Equal (10, groups [0].Value.Count);
            Assert.All (groups [0].Value, l => Assert.NotNull (l.Template.Descendants ("Barcode").SingleOrDefault ()));
            Assert.Equal (new [] { "Code39", "Ean13", "QrCode" }, groups.Skip (1).Select (g => g.Key));
            BarcodeLabel leftEan = groups [2].Value [0];
            Assert.Equal (4, groups [2].Value.Count);
            Assert.Equal ("ItemId", (string) leftEan.Template.Descendants ("Barcode").Single ().Attribute ("sourceField"));
            Assert.Equal (210f, BarcodeLabel.GetPredefinedByName ("no such label").Size.Width);
            Assert.NotSame (groups [0].Value [0], BarcodeLabel.GetPredefinedByName (groups [0].Value [0].Name));
        }
    
        [Fact]
        public void APriceLabelRowShowsTheItemsPriceAndTheRunningPromotionOrTheLinesOwnForAPriceGroup ()
        {
            database = PresentationTests.ConnectNewDatabase ("barcode-price-list");
            var milk = new Warehouse.Business.Entities.Item { Name = "Milk", BarCode = "4800001", MUnit = "l", RetailPrice = 3 }.CommitChanges ();
            var promotion = new Warehouse.Business.Operations.Promotion { Start = BusinessDomain.Today.AddDays (-1), End = BusinessDomain.Today.AddDays (1) };
            promotion.Details.Add (new Warehouse.Business.Operations.PromotionDetail { ItemId = milk.Id, Quantity = 1, PriceOut = 2.5 });
            promotion.Commit ();
            System.Type rowType = warehouse.GetType ("PriceListItem");
            var line = new Warehouse.Business.Operations.SaleDetail { ItemId = milk.Id, Lot = "L7", PriceOut = 2 };
            line.SetPropertyValue (Warehouse.Business.Operations.PromotionDescription.PROMOTION_START_PROP, BusinessDomain.Today);
            line.SetPropertyValue (Warehouse.Business.Operations.PromotionDescription.PROMOTION_END_PROP, BusinessDomain.Today.AddDays (7));

            // the running promotion of the item's location gives the retail promotion price
            object row = System.Activator.CreateInstance (rowType, line, null);
            Assert.Equal (("Milk", "L7"), (Get (row, "Name"), Get (row, "LotNumber")));
            Assert.Equal (Currency.ToString (3, PriceType.Sale), Get (row, "RetailPriceString"));
            Assert.Equal (Currency.ToString (2.5, PriceType.Sale), Get (row, "RetailPricePromoString"));
            // a line with its own promotion dates gives its own price to the group asked for, in place of the stored one
            row = System.Activator.CreateInstance (rowType, line, Warehouse.Business.Entities.PriceGroup.RetailPrice);
            Assert.Equal (Currency.ToString (2, PriceType.Sale), Get (row, "RetailPricePromoString"));
            Assert.Equal (BusinessDomain.GetFormattedDate (BusinessDomain.Today.AddDays (7)), Get (row, "PromoEndDate"));
        }
}
}
