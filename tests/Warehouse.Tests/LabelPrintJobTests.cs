using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PrintOperationAction = Gtk.PrintOperationAction;
using PrintOperationResult = Gtk.PrintOperationResult;
using Warehouse.BarcodePrinter;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.Documenting;
using Warehouse.Component.Printing;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The label print job (014's LabelPrintJob) lays a sale's items out on a sheet, one label a
    /// unit, and the print document prints them to a PDF file.
    /// </summary>
    public class LabelPrintJobTests : UnlicensedTests
    {
        [Fact]
        public void TheLabelsOfASalesItemsAreLaidOutOnTheSheetOneAUnitAndPrintedToAPdf ()
        {
            BusinessDomain.InitAppConfiguration ();
            database = PresentationTests.ConnectNewDatabase ("label-print-job");
            Item tea = new Item { Name = "Tea", BarCode = "400000000001" }.CommitChanges ();
            Item cups = new Item { Name = "Cups", BarCode = "200#########" }.CommitChanges ();
            var sale = new Sale ();
            sale.Details.Add (new SaleDetail { ItemId = tea.Id, Quantity = 2 });
            sale.Details.Add (new SaleDetail { ItemId = cups.Id, Quantity = 1.5 });

            var document = new GtkFormPrintDocument (new Form ());
            Type jobType = typeof (BusinessDomain).Assembly.GetType ("LabelPrintJob");
            object job = Activator.CreateInstance (jobType, (Func<GtkFormPrintDocument>) (() => document), "A4 Sheet", "A4_50x75_5x4");
            var sheet = new Sheet (true) { Name = "Shelf", Rows = 8, Columns = 2, PaperSize = new System.Drawing.Printing.PaperSize ("A4", 210, 297) };
            jobType.GetMethod ("SetSheet").Invoke (job, new object [] { sheet });
            jobType.GetMethod ("PrintSaleLabels").Invoke (job, new object [] { sale, null });

            // 1.5 units give two labels: four labels in two rows of two.
            Table table = Assert.IsType<Table> (Assert.Single (document.FormToPrint.Children));
            Assert.Equal (new [] { 2, 2 }, table.Children.Cast<TableRow> ().Select (r => r.Children.Count));
            // The pattern's '#' run is the item's id; the other barcode stays as it is.
            Assert.Equal ("200" + cups.Id.ToString ().PadLeft (9, '0'), Item.Cache.GetById (cups.Id).BarCode);
            // A4's 210 mm across two columns: labels 105 mm (297 points) wide.
            Assert.Equal (297, ((BarcodeLabel) jobType.GetMethod ("GetLabel").Invoke (job, null)).Size.Width);

            string file = Path.GetTempFileName ();
            document.ExportFilename = file;
            Assert.Equal (PrintOperationResult.Apply, document.Run (PrintOperationAction.Export));
            string pdf = File.ReadAllText (file);
            File.Delete (file);
            Assert.Equal (1, Regex.Matches (pdf, @"/Type /Page\b").Count);
        }

        [Fact]
        public void TheEntityListsLabelActionPrintsTheSelectedItemsThroughTheChosenQuickSetup ()
        {
            BusinessDomain.InitAppConfiguration ();
            database = PresentationTests.ConnectNewDatabase ("label-action");
            Item tea = new Item { Name = "Tea", BarCode = "400#########" }.CommitChanges ();
            new Warehouse.BarcodePrinter.Entities.QuickBarcodePrintSetup { LabelName = "A4_50x75_5x4", SheetName = "A4 Sheet", PrinterName = "Print to File" }.CommitChanges ();
            var row = new Warehouse.Data.SourceItemId (Warehouse.Data.DbTable.Item) { [(Warehouse.Data.DbField) Warehouse.Data.DataField.ItemId] = tea.Id };

            Warehouse.Presentation.IEntityMenuAction action = Warehouse.Presentation.EntityActionsMenu.CustomActions.Single (a => a.GetType ().Name == "BarcodeLabelMenuAction");
            Assert.True (action.AvailableForSelection (new List<Warehouse.Data.SourceItemId> { row }));
            // Gtk's file printer only: with no print service the other backends wait for one.
            Gtk.Settings.Default.SetStringProperty ("gtk-print-backends", "file", "test");
            RegisteredDialogsTests.WhenShown ("dlgChoose", dialog => ChooseEditTests.Find<Gtk.Button> (dialog, "btnOK").Click ());
            Assert.Equal (Warehouse.Presentation.EntityMenuActionResult.Success, action.Execute (new List<Warehouse.Data.SourceItemId> { row }, "test"));
            // The setup's print job laid the item's label out: its barcode pattern is resolved.
            Assert.Equal ("400" + tea.Id.ToString ().PadLeft (9, '0'), Item.Cache.GetById (tea.Id).BarCode);
        }

        [Fact]
        public void TheItemsListsRightClickOffersTheLabelActionForItsSelectedItems ()
        {
            BusinessDomain.InitAppConfiguration ();
            database = PresentationTests.ConnectNewDatabase ("label-items-list");
            new Item { Name = "Tea", Code = "T1" }.CommitChanges ();
            new Item { Name = "Cups", Code = "C1" }.CommitChanges ();
            new Warehouse.BarcodePrinter.Entities.QuickBarcodePrintSetup { LabelName = "A4_50x75_5x4", SheetName = "A4 Sheet", PrinterName = "Print to File" }.CommitChanges ();
            using (var dialog = new Warehouse.Presentation.Dialogs.ChooseEditGoods ()) {
                var grid = ChooseEditTests.Find<Warehouse.Component.ListView.ListView> (dialog.DialogControl, "grid");
                grid.RowHeightProvider = list => 20;
                dialog.DialogControl.Show ();
                grid.Selection.Select (0);
                grid.Selection.Select (1);
                // A right click (button 3) on the first row, under the header (rows of 20 pixels).
                Gdk.Event press = Gdk.EventHelper.New (Gdk.EventType.ButtonPress);
                System.Runtime.InteropServices.Marshal.WriteIntPtr (press.Handle, IntPtr.Size, grid.GdkWindow.Handle);
                System.Runtime.InteropServices.Marshal.WriteInt64 (press.Handle, 2 * IntPtr.Size + 8, BitConverter.DoubleToInt64Bits (20));
                System.Runtime.InteropServices.Marshal.WriteInt64 (press.Handle, 2 * IntPtr.Size + 16, BitConverter.DoubleToInt64Bits (30));
                System.Runtime.InteropServices.Marshal.WriteInt32 (press.Handle, 3 * IntPtr.Size + 28, 3);
                grid.ProcessEvent (press);

                Gtk.Menu menu = Gtk.Window.ListToplevels ().Where (w => w.Visible).Select (w => w.Child).OfType<Gtk.Menu> ().Single ();
                Assert.Contains ("Barcode Print", menu.Children.Where (item => item.Visible).Select (item => ((Gtk.Label) ((Gtk.Bin) item).Child).Text));
                menu.Popdown ();
                // The selection the menu was given stays: both items.
                Assert.Equal (2, grid.Selection.Count);
            }
        }
    }
}
