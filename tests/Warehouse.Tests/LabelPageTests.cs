using System;
using System.IO;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.BarcodeGenerators;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The label page of the barcode printer (014's SalePage, opened by its printing menu launcher)
    /// and what its Print rests on: the barcodes made for items without one (BarcodeGenerator) and
    /// the sheet preview it opens.
    /// </summary>
    public class LabelPageTests : UnlicensedTests
    {
        static readonly Type page = typeof (BusinessDomain).Assembly.GetType ("SalePage");

        static LabelPageTests ()
        {
            Gtk.Application.Init ();
        }

        [Fact]
        public void TheLauncherPutsTheLabelPageAfterToolsWithItsRightsAndOnlyWithAPrinter ()
        {
            database = PresentationTests.ConnectNewDatabase ("label-page-menu");
            var main = new FrmMain ();
            IMenuLauncher launcher = Mono.Addins.AddinManager.GetExtensionObjects<IMenuLauncher> ("/Warehouse/Presentation/Menu").Single (l => l.GetType ().Name == "PrintingMenuLauncher");

            launcher.Initialize (main);

            var names = main.MainMenu.Select (item => item.Name).ToList ();
            // The label menus shown while a sheet preview is current share the entry's name, before File.
            Assert.Equal (names.IndexOf ("mnuTools") + 1, names.LastIndexOf ("Label/_Barcode Printer"));
            Assert.Equal (Component.Printing.PrinterHelper.IsPrintingAvailable (), main.MainMenu.ElementAt (names.LastIndexOf ("Label/_Barcode Printer")).Sensitive);
            Assert.Equal (new [] { "NewSales", "NewReceptions", "NewProductReceptions", "NewCommandsFromKitchen" },
                BusinessDomain.RestrictionTree.FindNode ("Label/_Barcode Printer").Children.Select (n => n.Name));
            main.Window.Destroy ();
            // The launcher listens to the item editor for the rest of the run; the other tests' editors go without it.
            EditNewGoods.EditItemStarted -= Handler (launcher, "EditNewItem_EditItemStarted");
            EditNewGoods.EditItemCompleted -= Handler (launcher, "EditNewItem_EditItemCompleted");
            EditNewGoods.EditItemCancelled -= Handler (launcher, "EditNewItem_EditItemCancelled");
        }

        static EventHandler<EditItemArgs> Handler (object launcher, string method)
        {
            return (EventHandler<EditItemArgs>) Delegate.CreateDelegate (typeof (EventHandler<EditItemArgs>), launcher, method);
        }

        [Fact]
        public void PrintingTwoItemsGivesTheOneWithoutABarcodeItsEanAndOpensThePreviewWhichStopsAtItsHiddenNames ()
        {
            BusinessDomain.InitAppConfiguration ();
            database = PresentationTests.ConnectNewDatabase ("label-page-print");
            Type config = typeof (BusinessDomain).Assembly.GetType ("BarcodePrinterConfig");
            config.GetProperty ("LimitationWarningDisplayed").SetValue (null, true);
            object settings = config.GetProperty ("Addin").GetValue (null);
            config.GetProperty ("AskBeforeBarcodeGeneration").SetValue (settings, AskDialogState.Yes);
            Item tea = new Item { Name = "Tea", Code = "123" }.CommitChanges ();
            Item cups = new Item { Name = "Cups", Code = "124", BarCode = "4000000000017" }.CommitChanges ();
            var sale = new Sale ();
            sale.Details.Add (new SaleDetail { ItemId = tea.Id, Quantity = 2 });
            sale.Details.Add (new SaleDetail { ItemId = cups.Id, Quantity = 1 });
            var labels = (WbpOperationBase) Activator.CreateInstance (page);
            labels.LoadOperation (sale);

            Exception stop = Assert.ThrowsAny<Exception> (() => page.GetMethod ("OnOperationSave").Invoke (labels, new object [] { true }));

            Assert.Contains ("at BarcodeSheetPreview", stop.InnerException.StackTrace);
            Assert.Contains ("at ResourceStrings", stop.InnerException.StackTrace);
            Assert.Equal ("0000000001236", Item.GetById (tea.Id).BarCode);
            Assert.Equal ("4000000000017", Item.GetById (cups.Id).BarCode);
        }

        [Fact]
        public void TheLabelDesignerShowsTheLabelsTemplateAndRefusesToSaveItWithoutALicence ()
        {
            BusinessDomain.InitAppConfiguration ();
            database = PresentationTests.ConnectNewDatabase ("label-designer");
            // The designer's barcodes show the product's name as their sample (Code 39).
            string product = Data.DataHelper.ProductName;
            Data.DataHelper.ProductName = "MineLor";
            Item tea = new Item { Name = "Tea", BarCode = "4000000000017" }.CommitChanges ();
            var document = new Component.Printing.GtkFormPrintDocument (new Component.Documenting.Form ());
            Type jobType = typeof (BusinessDomain).Assembly.GetType ("LabelPrintJob");
            object job = Activator.CreateInstance (jobType, (Func<Component.Printing.GtkFormPrintDocument>) (() => document), "A4 Sheet", "A4_50x75_5x4");
            Type designerType = typeof (BusinessDomain).Assembly.GetType ("BarcodeTemplateDesigner");
            var designer = (DocumentDesigner.WbpDocumentDesigner) designerType.GetMethod ("Create").Invoke (null, new [] { job, new System.Collections.Generic.List<SaleDetail> { new SaleDetail { ItemId = tea.Id, Quantity = 1 } } });
            string notice = null;
            GLib.Timeout.Add (100, () => {
                Gtk.Dialog shown = Gtk.Window.ListToplevels ().OfType<Gtk.Dialog> ().FirstOrDefault (d => d.Visible);
                if (shown == null)
                    return true;
                notice = string.Join (" ", RegisteredDialogsTests.Descendants (shown).OfType<Gtk.Label> ().Select (l => l.Text));
                shown.Respond (Gtk.ResponseType.Ok);
                return false;
            });

            designerType.GetMethod ("btnSave_Clicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke (designer, new object [] { null, EventArgs.Empty });
            Data.DataHelper.ProductName = product;

            Assert.Contains ("Name", designer.DocumentForm.GetXmlElement ().ToString ());
            Assert.Contains ("missing or invalid license", notice);
            Assert.Equal (0L, BusinessDomain.DataAccessProvider.ExecuteScalar<long> ("SELECT COUNT(*) FROM customconfig WHERE Category = 'BarcodeLabel'"));
        }

        [Fact]
        public void TheGeneratedBarcodesCarryTheirCheckDigitAndACodeThatCannotBeOneIsRefused ()
        {
            Assert.Equal ("00000420", BarcodeGenerator.Generate (BarCodeType.Ean8, "42"));
            Assert.Equal ("036000291452", BarcodeGenerator.Generate (BarCodeType.Upca, "03600029145"));
            Assert.Equal ("A-42", BarcodeGenerator.Generate (BarCodeType.Code128, "A-42"));
            Assert.Throws<InvalidDataException> (() => BarcodeGenerator.Generate (BarCodeType.Ean13, "A-42"));
            Assert.Throws<InvalidDataException> (() => BarcodeGenerator.Generate (BarCodeType.Ean8, "123456789"));
        }
    }
}
