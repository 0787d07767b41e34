using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Item = Warehouse.Business.Entities.Item;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Visualization;
using Xunit;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
    /// <summary>
    /// The editing dialogs of Warehouse.Presentation (items, translations, invoices, the POS
    /// terminal records), built from their layouts and driven through their own handlers.
    /// </summary>
    public class DialogsTests : DatabaseTests
    {
        string folder;

        static DialogsTests ()
        {
            Application.Init ();
        }

        public override void Dispose ()
        {
            if (folder != null)
                Directory.Delete (folder, true);
            base.Dispose ();
        }

        [Fact]
        public void TranslationsEditorSavesAnEnteredTranslationToTheUsersCatalog ()
        {
            database = PresentationTests.ConnectNewDatabase ("dialogs");
            folder = Path.Combine (Path.GetTempPath (), "dialogs-" + Guid.NewGuid ().ToString ("N"));
            string package = "dialogs" + Guid.NewGuid ().ToString ("N");
            string shipped = Path.Combine (StoragePaths.LocaleFolder, "de", "LC_MESSAGES");
            Directory.CreateDirectory (shipped);
            StoragePaths.UserAppDataFolder = folder;
            BusinessDomain.AppConfiguration.LocalePackageFileName = package;
            BusinessDomain.AppConfiguration.Localization = "de";
            BusinessDomain.AppConfiguration.UseSystemLocalization = false;
            File.WriteAllText (Path.Combine (shipped, package + ".po"), "msgid \"Save\"\nmsgstr \"Speichern\"\n\nmsgid \"Open\"\nmsgstr \"\"\n");
            File.WriteAllText (Path.Combine (shipped, package + ".mo"), string.Empty);
            try {
                using (var dialog = new EditTranslations ()) {
                    ListView grid = Find<ListView> (dialog.DialogControl, "gridTranslations");
                    Assert.Equal (2, grid.Model.Count);
                    // The status filter shows only what is left to translate.
                    ComboBox status = Find<ComboBox> (dialog.DialogControl, "cboStatus");
                    status.Active = 1;
                    Assert.Equal (1, grid.Model.Count);
                    grid.Selection.Select (0);
                    Find<TextView> (dialog.DialogControl, "txtTranslation").Buffer.Text = "Öffnen";
                    Find<Button> (dialog.DialogControl, "btnSave").Click ();
                }
                string saved = File.ReadAllText (Path.Combine (folder, "locale", "de", "LC_MESSAGES", package + ".po"));
                Assert.Contains ("msgid \"Open\"\nmsgstr \"Öffnen\"", saved);
                Assert.DoesNotContain ("Speichern", saved);
            } finally {
                File.Delete (Path.Combine (shipped, package + ".po"));
                File.Delete (Path.Combine (shipped, package + ".mo"));
                StoragePaths.UserAppDataFolder = null;
            }
        }

        [Fact]
        public void NamedReportFormPrintsAReportUnderItsOwnNameAndKeepsAFormRegisteredBefore ()
        {
            NamedReportForm.Register ("Sales chart");
            var report = new Report { ReportName = "Sales by month", ReportDate = "01.12.2026" };
            Form form = ComponentHelper.LoadForm (NamedFormReport.From (report, "Sales chart"));
            Assert.Equal ("Sales chart", form.FormName);
            var texts = form.Children.OfType<Component.Documenting.VBox> ().SelectMany (box => box.Children.OfType<Component.Documenting.TextBox> ())
                .Select (box => box.BindableFields [box.SourceField]).ToArray ();
            Assert.Equal (new object [] { "Sales by month", "01.12.2026" }, texts);

            CustomFormProvider provider = ComponentHelper.AddonForms ["Sales chart"];
            NamedReportForm.Register ("Sales chart");
            Assert.Same (provider, ComponentHelper.AddonForms ["Sales chart"]);
        }

        [Fact]
        public void ItemEditorSavesANewItemWithItsProjectPricesAndGeneratedCodes ()
        {
            database = PresentationTests.ConnectNewDatabase ("dialogs");
            Proekt project = new Proekt { Code = "P1", Name = "Shop" }.CommitChanges ();
            new Item { Name = "Coffee", MUnit = "pcs", CodVes = 7 }.CommitChanges ();
            using (var dialog = new EditNewGoods (null)) {
                var responses = new List<ResponseType> ();
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Find<Entry> (dialog.DialogControl, "txtName").Text = "Tea";
                Find<Entry> (dialog.DialogControl, "txtProekt").Text = "P1";
                Find<ComboBoxEntry> (dialog.DialogControl, "cboMesUnit").Entry.Text = "kg";
                Find<Entry> (dialog.DialogControl, "txtRegularPrice").Text = "2*1,5";
                Find<Entry> (dialog.DialogControl, "txtMinimalQty").Text = "4";
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                Assert.Equal (new [] { ResponseType.Ok }, responses.ToArray ());
                dialog.GetGoods ().CommitChanges ();
            }

            Item saved = Item.GetByName ("Tea");
            Assert.Equal ("Tea", saved.Name2);
            Assert.Equal ("2", saved.Code);
            Assert.Equal (8, saved.CodVes);
            Assert.Equal (project.Id, saved.ProektId);
            Assert.Equal ("kg", saved.MUnit);
            Assert.Equal (3, saved.RetailPrice);
            Assert.Equal (4, saved.MinimalQuantity);
            Assert.Contains (MesUnit.GetAll (), unit => unit.Name == "kg");
        }

        [Fact]
        public void ItemRulesStopABarcodeAnotherItemHasOrNoMeasureAndWarnOfItsName ()
        {
            database = PresentationTests.ConnectNewDatabase ("dialogs");
            new Item { Name = "Coffee", MUnit = "pcs", BarCode = "111,222" }.CommitChanges ();
            var told = new List<Item.ErrorCodes> ();
            Item.ValidateCallback stopOnErrors = (message, severity, code, state) => {
                told.Add (code);
                return severity != ErrorSeverity.Error;
            };

            Assert.False (new Item { Name = "Tea", Code = "T", MUnit = "pcs", BarCode2 = "5,222" }.Validate (stopOnErrors));
            Assert.True (new Item { Name = "Coffee", Code = "C", MUnit = "pcs", BarCode = "22" }.Validate (stopOnErrors));
            Assert.False (new Item { Name = "Milk", Code = "M" }.Validate (stopOnErrors));
            Assert.Equal (new [] { Item.ErrorCodes.BarcodeDuplication, Item.ErrorCodes.NameAlreadyExists, Item.ErrorCodes.MeasureIsEmpty }, told.ToArray ());
        }

        internal static void Press (Widget widget, Gdk.Key key)
        {
            Gdk.EventKey evnt = WidgetsTests.MakeKey (key);
            System.Runtime.InteropServices.Marshal.WriteIntPtr (evnt.Handle, IntPtr.Size, widget.GdkWindow.Handle);
            widget.ProcessEvent (evnt);
        }

        [Fact]
        public void ItemsListAddsAnItemThroughTheItemEditorAndMarksADeletedOne ()
        {
            database = PresentationTests.ConnectNewDatabase ("dialogs");
            new Proekt { Code = "P1", Name = "Shop" }.CommitChanges ();
            new Item { Name = "Coffee", Code = "C1", MUnit = "pcs" }.CommitChanges ();
            using (var dialog = new ChooseEditGoods ()) {
                ListView grid = Find<ListView> (dialog.DialogControl, "grid");
                AnswerNext (editor => {
                    Find<Entry> (editor, "txtName").Text = "Tea";
                    Find<Entry> (editor, "txtProekt").Text = "Shop";
                    Find<ComboBoxEntry> (editor, "cboMesUnit").Entry.Text = "pcs";
                    Find<Button> (editor, "btnOK").Click ();
                });
                Find<Button> (dialog.DialogControl, "btnNew").Click ();
                Assert.Equal (new [] { "Coffee", "Tea" }, grid.Model.Cast<Item> ().Select (item => item.Name).OrderBy (n => n).ToArray ());

                grid.Selection.Clear ();
                grid.Selection.Select (grid.Model.Cast<Item> ().ToList ().FindIndex (item => item.Name == "Coffee"));
                AnswerNext (question => question.Respond (ResponseType.Ok));
                Find<Button> (dialog.DialogControl, "btnDelete").Click ();
                Assert.Equal (new [] { "Tea" }, grid.Model.Cast<Item> ().Select (item => item.Name).ToArray ());
            }
            Assert.True (Item.GetByCode ("C1") == null && Item.GetById (1).Deleted);
        }

        [Fact]
        public void PlanPricesSavesAPlannedRetailPriceAndDateOnApply ()
        {
            database = PresentationTests.ConnectNewDatabase ("dialogs");
            Item tea = new Item { Name = "Tea", Code = "T1", MUnit = "pcs", Cost = 2 }.CommitChanges ();
            DateTime date = BusinessDomain.Today.AddDays (3);
            using (var dialog = new EditPlanPrices ()) {
                ListView grid = Find<ListView> (dialog.DialogControl, "grid");
                Assert.Equal (1, grid.Model.Count);
                dialog.DialogControl.Show ();
                grid.BeginCellEdit (new CellEventArgs (6, 0));
                Entry entry = ((CellText) grid.ColumnController [6].ListCell).Entry;
                entry.Text = "5";
                Press (entry, Gdk.Key.Return);
                grid.BeginCellEdit (new CellEventArgs (7, 0));
                entry = ((CellText) grid.ColumnController [7].ListCell).Entry;
                entry.Text = BusinessDomain.GetFormattedDate (date);
                Press (entry, Gdk.Key.Return);

                AnswerNext (question => question.Respond (ResponseType.Yes));
                Find<Button> (dialog.DialogControl, "btnNew").Click ();
            }
            CenaGoods plan = CenaGoods.GetById ((int) tea.Id);
            Assert.Equal (5, plan.RegularPrice);
            Assert.Equal (date, plan.PlanDate.Date);
        }

        [Fact]
        public void PlanPricesSavesADatePickedAfterTabbingThroughAnUnchangedDate ()
        {
            database = PresentationTests.ConnectNewDatabase ("dialogs");
            Item tea = new Item { Name = "Tea", Code = "T1", MUnit = "pcs", Cost = 2 }.CommitChanges ();
            new CenaGoods { Id = (int) tea.Id, RegularPrice = 5, PlanDate = BusinessDomain.Today.AddDays (3) }.CommitChanges ();
            DateTime picked = BusinessDomain.Today.AddDays (5);
            using (var dialog = new EditPlanPrices ()) {
                ListView grid = Find<ListView> (dialog.DialogControl, "grid");
                dialog.DialogControl.Show ();
                grid.BeginCellEdit (new CellEventArgs (7, 0));
                AnswerNext (chooser => { Find<Calendar> (chooser, "calDate").Date = picked; Find<Button> (chooser, "btnOK").Click (); });
                Press (((CellText) grid.ColumnController [7].ListCell).Entry, Gdk.Key.Tab);
                AnswerNext (question => question.Respond (ResponseType.Yes));
                Find<Button> (dialog.DialogControl, "btnNew").Click ();
            }
            Assert.Equal (picked, CenaGoods.GetById ((int) tea.Id).PlanDate.Date);
        }

        [Fact]
        public void PlanPricesRightArrowInsideTheTypedPriceStaysInTheCell ()
        {
            database = PresentationTests.ConnectNewDatabase ("dialogs");
            new Item { Name = "Tea", Code = "T1", MUnit = "pcs", Cost = 2 }.CommitChanges ();
            using (var dialog = new EditPlanPrices ()) {
                ListView grid = Find<ListView> (dialog.DialogControl, "grid");
                dialog.DialogControl.Show ();
                grid.BeginCellEdit (new CellEventArgs (6, 0));
                Entry entry = ((CellText) grid.ColumnController [6].ListCell).Entry;
                entry.Text = "55";
                entry.Position = 1;
                Press (entry, Gdk.Key.Right);
                Assert.Equal (6, grid.EditedCell.Column);
                Assert.Equal ("55", entry.Text);
            }
        }

        [Fact]
        public void CashRegisterEditorSavesTheLocationAndProjectsPickedFromTheirLists ()
        {
            database = PresentationTests.ConnectNewDatabase ("dialogs");
            new CompanyRecord { Code = "C1", Name = "Trade Ltd" }.CommitChanges ();
            Location store = new Location { Code = "S1", Name = "Store" }.CommitChanges ();
            Proekt project = new Proekt { Code = "P1", Name = "Shop" }.CommitChanges ();
            new Proekt { Id = 257, Code = "P2", Name = "Shop 2" }.CommitChanges ();
            Action<Dialog> pick = chooser => {
                Find<Entry> (chooser, "txtFilter").Text = chooser.Title == "Locations" ? "Store" : "Shop";
                Find<ListView> (chooser, "grid").Selection.Select (0);
                Find<Button> (chooser, "btnOK").Click ();
            };
            using (var dialog = new EditNewKassa (null)) {
                var responses = new List<ResponseType> ();
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Find<Entry> (dialog.DialogControl, "txtCode").Text = "K1";
                Find<Entry> (dialog.DialogControl, "txtName").Text = "Till 1";
                Find<Entry> (dialog.DialogControl, "txtCompRec").Text = "C1";
                AnswerNext (pick);
                Find<Button> (dialog.DialogControl, "btnSkl").Click ();
                Assert.Equal ("Store", Find<Entry> (dialog.DialogControl, "txtSkl").Text);
                AnswerNext (chooser => { Find<ListView> (chooser, "grid").Selection.Select (1); Find<ListView> (chooser, "grid").Selection.Select (0); Find<Button> (chooser, "btnOK").Click (); });
                Find<Button> (dialog.DialogControl, "btnvib").Click ();
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                Assert.Equal (new [] { ResponseType.Ok }, responses.ToArray ());
                dialog.GetKassa ().CommitChanges ();
            }
            Kassa saved = Kassa.GetByCode ("K1");
            Assert.Equal ((int) store.Id, saved.IdSklad);
            Assert.Equal ((int) CompanyRecord.GetByCode ("C1").Id, saved.IdRegistr);
            Assert.Equal (new [] { (byte) project.Id, (byte) 0 }, saved.Proekts.Take (2));
        }

        [Fact]
        public void CashRegisterEditorSavesAnEditedAmount ()
        {
            database = PresentationTests.ConnectNewDatabase ("dialogs");
            using (var dialog = new EditNewKassa (new Kassa { Code = "K1", Name = "Till", Summa = 1250 })) {
                Entry amount = Find<Entry> (dialog.DialogControl, "txtSumma");
                Assert.Equal ((12.5).ToString (), amount.Text);
                amount.Text = "20";
                Assert.Equal (2000, dialog.GetKassa ().Summa);
            }
        }

        [Fact]
        public void ProjectEditorRefusesAnExistingCodeTypedWithALeadingSpace ()
        {
            database = PresentationTests.ConnectNewDatabase ("dialogs");
            new Proekt { Code = "P1", Name = "Shop" }.CommitChanges ();
            using (var dialog = new EditNewProekt (null)) {
                var responses = new List<ResponseType> ();
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Find<Entry> (dialog.DialogControl, "txtCode").Text = " P1";
                Find<Entry> (dialog.DialogControl, "txtName").Text = "Stock";
                AnswerNext (error => error.Respond (ResponseType.Ok));
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                Assert.Empty (responses);
            }
        }

        [Fact]
        public void CardEditorSavesTheOwnerPickedFromThePartnersAndRefusesADiscountOfAHundred ()
        {
            database = PresentationTests.ConnectNewDatabase ("dialogs");
            Partner owner = new Partner { Code = "P7", Name = "Ivan Petrov" }.CommitChanges ();
            using (var dialog = new EditNewInfKart (null)) {
                var responses = new List<ResponseType> ();
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Find<Entry> (dialog.DialogControl, "entcodkart").Text = "0001";
                Find<Entry> (dialog.DialogControl, "entname").Text = "Gold";
                Find<ComboBox> (dialog.DialogControl, "cmbtipk").Active = 0;
                AnswerNext (chooser => {
                    Find<Entry> (chooser, "txtFilter").Text = "Ivan";
                    Find<ListView> (chooser, "grid").Selection.Select (0);
                    Find<Button> (chooser, "btnOK").Click ();
                });
                Find<Button> (dialog.DialogControl, "btnvlad").Click ();
                Find<Entry> (dialog.DialogControl, "entdatefrom").Text = BusinessDomain.GetFormattedDate (new DateTime (2026, 1, 1));
                Find<Entry> (dialog.DialogControl, "entdateto").Text = BusinessDomain.GetFormattedDate (new DateTime (2026, 12, 31));
                Find<Entry> (dialog.DialogControl, "entskid").Text = "100";
                AnswerNext (error => error.Respond (ResponseType.Ok));
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                Assert.Empty (responses);

                Find<Entry> (dialog.DialogControl, "entskid").Text = "12.5";
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                Assert.Equal (new [] { ResponseType.Ok }, responses.ToArray ());
                dialog.GetInfKart ().CommitChanges ();
            }
            InfKart saved = InfKart.GetByCode ("0001");
            Assert.Equal ((int) owner.Id, saved.IdVlad);
            Assert.Equal (1250, saved.Skid);
        }

        [Fact]
        public void TerminalEditorSavesTheCashRegistersPickedFromTheirList ()
        {
            database = PresentationTests.ConnectNewDatabase ("dialogs");
            new Kassa { Code = "K1", Name = "Fiscal till" }.CommitChanges ();
            new Kassa { Code = "K2", Name = "Plain till" }.CommitChanges ();
            using (var dialog = new EditNewPOSterm (null)) {
                Find<Entry> (dialog.DialogControl, "IdPOS").Text = "T-1";
                Find<Entry> (dialog.DialogControl, "txtName").Text = "Hall";
                AnswerNext (chooser => {
                    Find<Entry> (chooser, "txtFilter").Text = "Fiscal";
                    Find<ListView> (chooser, "grid").Selection.Select (0);
                    Find<Button> (chooser, "btnOK").Click ();
                });
                Find<Button> (dialog.DialogControl, "btnFisc").Click ();
                Find<Entry> (dialog.DialogControl, "txtnFisc").Text = "K2";
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                dialog.GetPOSterm ().CommitChanges ();
            }
            POSterm saved = POSterm.GetByCode ("T-1");
            Assert.Equal (Kassa.GetByCode ("K1").Id, saved.IdFkassa);
            Assert.Equal (Kassa.GetByCode ("K2").Id, saved.IdnFkassa);
        }

        [Fact]
        public void InvoicesAreNumberedAfterTheLastIssuedAndAnIssuedNumberIsUsedOnce ()
        {
            database = PresentationTests.ConnectNewDatabase ("dialogs");
            Partner partner = new Partner { Code = "P1", Name = "Trade Ltd", LiablePerson = "Ivan" }.CommitChanges ();
            var sale = new Warehouse.Business.Operations.Sale { Id = 5, PartnerId = partner.Id };
            Invoice first = Invoice.CreateFromSale (sale);
            Assert.Equal ("0000000001", first.NumberString);
            first.Recipient = "Maria";
            first.CommitChanges ();
            // Its printed form shows the number and the recipient.
            Form form = ComponentHelper.LoadForm (first, new InvoiceFormProvider ().GetFormRoot ());
            var shown = form.Children.OfType<Component.Documenting.VBox> ().SelectMany (box => box.Children)
                .SelectMany (child => child is Component.Documenting.HBox row ? row.Children.Cast<Component.Documenting.FormObject> () : new [] { child })
                .OfType<Component.Documenting.TextBox> ().Where (box => box.SourceField != null).Select (box => box.BindableFields [box.SourceField]).ToList ();
            Assert.Contains ("0000000001", shown);
            Assert.Contains ("Maria", shown);

            Invoice second = Invoice.CreateFromSale (sale);
            Assert.Equal (2, second.Number);
            Assert.True (Invoice.IsNumberUsed ("1"));
            Assert.Equal (new [] { "Ivan", "Maria" }, Invoice.GetRecipientSuggestions (partner.Id).ToArray ());
            second.Number = 1;
            Assert.Throws<InvoiceNumberInUseException> (() => second.CommitChanges ());
            // A received invoice keeps the supplier's number, whatever the issued ones are.
            Invoice received = Invoice.CreateFromPurchase (new Warehouse.Business.Operations.Purchase { Id = 6, PartnerId = partner.Id });
            received.Number = 1;
            received.CommitChanges ();
        }

        [Fact]
        public void InvoiceDialogSavesTheInvoiceOfASaleAndRefusesANumberAlreadyIssued ()
        {
            database = PresentationTests.ConnectNewDatabase ("dialogs");
            Partner partner = new Partner { Code = "P1", Name = "Trade Ltd", LiablePerson = "Ivan" }.CommitChanges ();
            var sale = new Warehouse.Business.Operations.Sale { Id = 9, PartnerId = partner.Id, Date = new DateTime (2026, 12, 1) };
            Invoice issued = Invoice.CreateFromSale (sale);
            issued.CommitChanges ();
            using (var dialog = new NewInvoice (sale)) {
                var responses = new List<ResponseType> ();
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Assert.Equal ("0000000002", Find<Entry> (dialog.DialogControl, "txtNumber").Text);
                Find<Entry> (dialog.DialogControl, "txtNumber").Text = "1";
                AnswerNext (error => error.Respond (ResponseType.Ok));
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                Assert.Empty (responses);

                Find<Entry> (dialog.DialogControl, "txtNumber").Text = "2";
                Find<ComboBoxEntry> (dialog.DialogControl, "cbeReason").Entry.Text = "Goods";
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                Assert.Equal (new [] { ResponseType.Ok }, responses.ToArray ());
            }
            Assert.True (Invoice.IsNumberUsed ("2"));
            Assert.Equal (new [] { "Goods" }, Invoice.GetReasonSuggestions (partner.Id).ToArray ());
        }
    }
}
