using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The operation property editors that 025 registers at
    /// /Warehouse/Presentation/OperationPropertyEditor: found in the registry, and a date column
    /// of the details grid keeping what is typed in it on the line; the columns on 025's PropertyEditor base.
    /// </summary>
    public class OperationPropertyEditorsTests : DatabaseTests
    {
        static OperationPropertyEditorsTests ()
        {
            Application.Init ();
        }

        [Fact]
        public void TheRegistryOffersTheDateEditorWhoseColumnKeepsTheMomentTypedOnTheLine ()
        {
            database = PresentationTests.ConnectNewDatabase ("operation-property-editors");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            List<OperationPropertyEditor> editors = OperationPropertyEditor.GetAll ().ToList ();
            OperationPropertyEditor date = Assert.Single (editors, e => e.GetType ().Name == "FirstDatePropertyEditor");
            Assert.Contains (editors, e => e.GetType ().Name == "PartnerNameOperationPropertyEditor");
            Assert.True (date.AppliesToDetailsGrid);
            Assert.False (date.CheckAvailableFor (OperationType.Delivery));

            var lines = new List<SaleDetail> { new SaleDetail { ItemId = 1, Quantity = 1 } };
            var grid = new ListView { CellsFucusable = true };
            grid.ColumnController.Add (date.GetColumn (new GridNavigator (grid, (row, column) => grid.BeginCellEdit (new CellEventArgs (column, row)))));
            grid.Model = lines;
            var moment = new DateTime (2026, 3, 4, 10, 30, 0);
            Assert.True (grid.BeginCellEdit (new CellEventArgs (0, 0)));
            Assert.True (grid.EndCellEdit (BusinessDomain.GetFormattedDateTime (moment)));
            Assert.Equal (moment, lines [0].Properties.Single (p => p.Key == "ItemCommentProperty").DateValue);
        }

        // the columns on PropertyEditor: the expiry date (and the storage place, production date and serial number) of a new line comes from the lot its item has at the page's location; a text column keeps the text typed, a date typed as a date
        [Fact]
        public void TheExpiryColumnShowsTheDateOfTheLotTheLocationHoldsAndTheTextColumnKeepsWhatIsTyped ()
        {
            database = PresentationTests.ConnectNewDatabase ("property-editor-lots");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            List<OperationPropertyEditor> editors = OperationPropertyEditor.GetAll ().ToList ();
            OperationPropertyEditor expiry = Assert.Single (editors, e => e.GetType ().Name == "ExpirationDateEditor");
            OperationPropertyEditor text = Assert.Single (editors, e => e.GetType ().Name == "TextPropertyEditor");
            OperationPropertyEditor place = Assert.Single (editors, e => e.GetType ().Name == "LotLocationEditor");
            OperationPropertyEditor expiryDate = Assert.Single (editors, e => e.GetType ().Name == "ExpirationDatePropertyEditor");
            OperationPropertyEditor production = Assert.Single (editors, e => e.GetType ().Name == "ExpirationDatePropertyEditor2");
            OperationPropertyEditor lotName = Assert.Single (editors, e => e.GetType ().Name == "LotNameColumnEditor");
            Assert.True (expiry.CheckAvailableFor (OperationType.Sale));
            Assert.False (text.CheckAvailableFor (OperationType.Quotation));

            var coffee = new Business.Entities.Item { Name = "Coffee", Cost = 0.5 }.CommitChanges ();
            BusinessDomain.DataAccessProvider.ExecuteNonQuery ("INSERT INTO lots (Name, SerialNumber, ExpirationDate, ProductionDate, Location, PriceIn) VALUES ('B-7', 'SN-70', @date, @made, 'Shelf 4', 0.5)", new DbParam ("date", new DateTime (2027, 1, 31)), new DbParam ("made", new DateTime (2026, 2, 1)));
            var purchase = new Purchase ();
            purchase.AddNewDetail ().ItemEvaluate (coffee);
            purchase.Details [0].Quantity = 3;
            purchase.Details [0].LotId = BusinessDomain.DataAccessProvider.GetLastAutoId ();
            purchase.Commit ();

            var page = new Presentation.WbpSale ();
            var sale = (Sale) page.Operation;
            sale.LocationId = purchase.LocationId;
            SaleDetail line = sale.AddNewDetail ();
            line.ItemEvaluate (coffee);
            var grid = new ListView { CellsFucusable = true };
            var navigator = new GridNavigator (grid, (row, column) => grid.BeginCellEdit (new CellEventArgs (column, row)));
            foreach (OperationPropertyEditor editor in new [] { expiry, text, place, expiryDate, production, lotName }) {
                editor.Initialize (page, new List<Button> ());
                grid.ColumnController.Add (editor.GetColumn (navigator));
            }
            grid.Model = sale.Details;
            Assert.Equal (BusinessDomain.GetFormattedDate (new DateTime (2027, 1, 31)), grid.ColumnController [0].ListCell.ObjectToString (new CellPosition (0, 0), line));
            Assert.Equal ("Shelf 4", grid.ColumnController [2].ListCell.ObjectToString (new CellPosition (2, 0), line));
            Assert.Equal (BusinessDomain.GetFormattedDate (new DateTime (2027, 1, 31)), grid.ColumnController [3].ListCell.ObjectToString (new CellPosition (3, 0), line));
            Assert.Equal (BusinessDomain.GetFormattedDate (new DateTime (2026, 2, 1)), grid.ColumnController [4].ListCell.ObjectToString (new CellPosition (4, 0), line));
            Assert.Equal ("SN-70", grid.ColumnController [5].ListCell.ObjectToString (new CellPosition (5, 0), line));

            Assert.True (grid.BeginCellEdit (new CellEventArgs (1, 0)));
            Assert.True (grid.EndCellEdit ("F-12"));
            Assert.Equal ("F-12", line.Properties.Single (p => p.Key == "FechaEmisión").StringValue);
            Assert.True (grid.BeginCellEdit (new CellEventArgs (1, 0)));
            Assert.True (grid.EndCellEdit (BusinessDomain.GetFormattedDate (new DateTime (2026, 5, 6))));
            Assert.Equal (new DateTime (2026, 5, 6), line.Properties.Single (p => p.Key == "FechaEmisión").DateValue);
            page.Destroy ();
        }

        // the note column (OperationNoteEditor2, in WastePreviewOperation.cs) keeps the note typed on the line, also where the page is read-only
        [Fact]
        public void TheNoteColumnKeepsTheNoteTypedOnTheLine ()
        {
            database = PresentationTests.ConnectNewDatabase ("operation-note-column");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            OperationPropertyEditor note = Assert.Single (OperationPropertyEditor.GetAll (), e => e.GetType ().Name == "OperationNoteEditor2");
            Assert.False (note.CheckAvailableFor (OperationType.Proforma));
            var page = new Presentation.WbpSale ();
            SaleDetail line = ((Sale) page.Operation).AddNewDetail ();
            var grid = new ListView { CellsFucusable = true };
            note.Initialize (page, new List<Button> ());
            Column column = note.GetColumn (new GridNavigator (grid, (row, col) => grid.BeginCellEdit (new CellEventArgs (col, row))));
            grid.ColumnController.Add (column);
            grid.Model = ((Sale) page.Operation).Details;
            note.OnSetReadOnly (column);
            Assert.True (grid.BeginCellEdit (new CellEventArgs (0, 0)));
            Assert.True (grid.EndCellEdit ("fragile"));
            Assert.Equal ("fragile", line.Note);
            page.Destroy ();
        }

        // the touch screen's panel editors are read at their path: the note editor's button is made, and it stops at its hidden key as it is bound to an operation
        [Fact]
        public void TheTouchScreensNoteEditorIsReadAtItsPathAndStopsAtItsHiddenKey ()
        {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            TouchOperationPropertyEditor note = Assert.Single (TouchOperationPropertyEditor.GetAll (), e => e.GetType ().Name == "OperationNoteEditor");
            Assert.True (note.CanBeRequired && note.CheckAvailableFor (OperationType.Sale));
            Assert.IsType<Button> (note.EditorWidget);
            Assert.ThrowsAny<Exception> (() => note.Initialize (new Sale ()));
        }

        // the currency editor: a partner chosen on the page puts the operation's prices in the partner's preferred currency
        [Fact]
        public void ThePartnersPreferredCurrencyIsTakenByTheOperationWhenThePartnerIsChosen () => BusinessServicesTests.Run ("SQLite", provider => {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "advanced-operations-addins"));
            BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
            Currency euro = new Currency { Code = "EUR", Name = "Euro", ExchangeRate = 2 }.CommitChanges ();
            Partner client = new Partner { Name = "Client" }.CommitChanges ();
            Partner.Cache.GetById (client.Id).Properties.Add (new PartnerPreferredCurrencyProperty { CurrencyId = euro.Id });
            OperationPropertyEditor currency = Assert.Single (OperationPropertyEditor.GetAll (), e => e.GetType ().Name == "PartnerCurrencyEditor");
            // the page's licence notice is closed as it shows
            EventHandler notice = (sender, e) => GLib.Idle.Add (() => { ((DialogBase) sender).DialogControl.Respond (ResponseType.Cancel); return false; });
            DialogBase.DialogShown += notice;
            try {
                var page = (Presentation.WbpOperationBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("OfferOperationPage"));
                Operation offer = page.Operation;
                offer.DetailsBase.First ().PriceOut = 10;
                currency.Initialize (page, new List<Button> ());
                page.SetPartner (client);
                Assert.Equal ((euro.Id, 5.0), (offer.GetCurrencyId (), offer.DetailsBase.First ().PriceOut));
                page.Destroy ();
            } finally {
                DialogBase.DialogShown -= notice;
                BusinessDomain.LoggedUser = null;
            }
        });

        // the partner code column shows the codes the line's item has with the operation's partner
        [Fact]
        public void ThePartnerCodeColumnShowsTheItemsCodeWithTheOperationsPartner ()
        {
            database = PresentationTests.ConnectNewDatabase ("property-editor-partner-code");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            OperationPropertyEditor code = Assert.Single (OperationPropertyEditor.GetAll (), e => e.GetType ().Name == "OperationPartnerCodeEditor");
            Partner supplier = new Partner { Name = "Supplier" }.CommitChanges ();
            Partner other = new Partner { Name = "Other" }.CommitChanges ();
            var tea = new Business.Entities.Item { Name = "Tea" };
            tea.Properties.Add (new ItemPartnerCodeProperty { Partner = supplier, Code = "T-1" });
            tea.Properties.Add (new ItemPartnerCodeProperty { Partner = other, Code = "X-9" });
            tea.CommitChanges ();
            var page = new Presentation.WbpSale ();
            try {
                var sale = (Sale) page.Operation;
                sale.PartnerId = supplier.Id;
                SaleDetail line = sale.AddNewDetail ();
                line.ItemId = tea.Id;
                code.Initialize (page, new List<Button> ());
                Column column = code.GetColumn (new GridNavigator (new ListView (), (row, col) => true));
                Assert.Equal ("T-1", column.ListCell.ObjectToString (new CellPosition (0, 0), line));
            } finally {
                page.Destroy ();
            }
        }

        // the cumulative discount columns (PercentDiscountPropertyEditor2: the first of five): a percentage typed on a line lowers its price and is saved with the sale; one beyond what the user may give is refused with a warning and the line keeps its discount
        [Fact]
        public void ADiscountTypedInThePercentColumnLowersTheLinesPriceAndIsSavedAndOneBeyondTheUsersLimitIsRefused ()
        {
            database = PresentationTests.ConnectNewDatabase ("property-editor-discount");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            OperationPropertyEditor percent = Assert.Single (OperationPropertyEditor.GetAll (), e => e.GetType ().Name == "PercentDiscountPropertyEditor2");
            var shown = new List<string> ();
            System.EventHandler answer = (sender, e) => {
                shown.Add (sender.GetType ().Name);
                GLib.Idle.Add (() => { ((Presentation.Dialogs.DialogBase) sender).DialogControl.Respond (ResponseType.Ok); return false; });
            };
            Presentation.Dialogs.DialogBase.DialogShown += answer;
            BusinessDomain.AppConfiguration.EnablePercentDiscounts = true;
            BusinessDomain.LoggedUser = new User { Id = 1, MaxAllowedDiscount = 25 };
            var page = new Presentation.WbpSale ();
            try {
                Assert.True (percent.CheckAvailableFor (OperationType.Sale));
                var tea = new Business.Entities.Item { Name = "Tea", RetailPrice = 10 }.CommitChanges ();
                var sale = (Sale) page.Operation;
                SaleDetail line = sale.AddNewDetail ();
                line.ItemEvaluate (tea);
                line.Quantity = 2;
                var grid = new ListView { CellsFucusable = true };
                percent.Initialize (page, new List<Button> ());
                grid.ColumnController.Add (percent.GetColumn (new GridNavigator (grid, (row, column) => grid.BeginCellEdit (new CellEventArgs (column, row)))));
                grid.Model = sale.Details;

                Assert.True (grid.BeginCellEdit (new CellEventArgs (0, 0)));
                Assert.True (grid.EndCellEdit ("20"));
                Assert.Equal (8, line.PriceOut, 2);
                Assert.Equal ("20%", grid.ColumnController [0].ListCell.ObjectToString (new CellPosition (0, 0), grid.ColumnController [0].ListCell.GetValue (0)));
                Assert.Empty (shown);

                Assert.True (grid.BeginCellEdit (new CellEventArgs (0, 0)));
                Assert.True (grid.EndCellEdit ("30"));
                Assert.Equal (new [] { "MessageError" }, shown.ToArray ());
                Assert.Equal (20, line.Discount, 2);
                Assert.Equal (8, line.PriceOut, 2);

                sale.Commit ();
                SaleDetail saved = Sale.GetById (sale.Id).Details.Single (d => d.ItemId == tea.Id);
                Assert.Equal (8, saved.PriceOut, 2);
                Assert.Equal (20, saved.Discount, 2);
            } finally {
                Presentation.Dialogs.DialogBase.DialogShown -= answer;
                BusinessDomain.AppConfiguration.EnablePercentDiscounts = false;
                BusinessDomain.LoggedUser = null;
                page.Destroy ();
            }
        }
    }
}
