using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;
using Item = Warehouse.Business.Entities.Item;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
    /// <summary>
    /// The sale page (WbpSale), the setup purpose that makes it the startup page with invoices on
    /// sale, and the main window opening the startup page.
    /// </summary>
    public class SaleTests : DatabaseTests
    {
        static SaleTests ()
        {
            Application.Init ();
        }

        [Fact]
        public void ChoosingQuickInvoicingInTheSetupAssistantKeepsTheSalePageAndTheInvoiceDefault ()
        {
            var config = new InMemoryConfigurationHolder ();
            BusinessDomain.AppConfiguration = config;
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            // the database choice searches for a server on a worker: this thread is the one that shows its choices
            ComponentHelper.SetUIThread ();
            AnswerNext (dialog => {
                Enumerable.Range (0, 9).Select (i => Find<RadioButton> (dialog, "rbnPurpose" + i))
                    .First (choice => Find<Label> (choice, "GtkLabel").Text == "Quick invoices generation").Active = true;
                Find<Button> (dialog, "btnNext").Click ();
                // the database choice offers its choices once its search for a server is over; the embedded database finishes the setup
                GLib.Timeout.Add (100, () => {
                    RadioButton sqlite = RegisteredDialogsTests.Descendants (dialog).OfType<RadioButton> ().FirstOrDefault (r => RegisteredDialogsTests.Descendants (r).OfType<Label> ().Any (l => l.Text == "Embedded SQLite database"));
                    if (sqlite == null)
                        return true;
                    sqlite.Active = true;
                    Find<Button> (dialog, "btnNext").Click ();
                    return false;
                });
            });
            try {
                PresentationDomain.RunSetupAssistant ();
                Assert.Equal (typeof (WbpSale).FullName, config.StartupPageClass);
                Assert.True (config.AutoCreateInvoiceOnSale);
            } finally {
                ConfigurationProvider.CustomDefaults.Remove ("AutoCreateInvoiceOnSale");
            }
            Assert.False (new ConfigurationProvider ().AutoCreateInvoiceOnSale);
        }

        [Fact]
        public void TheMainWindowOpensTheStartupPage ()
        {
            BusinessDomain.AppConfiguration = new InMemoryConfigurationHolder { StartupPageClass = typeof (WbpSale).FullName };
            database = PresentationTests.ConnectNewDatabase ("sale");
            var main = new FrmMain ();
            main.Show ();
            Assert.IsType<WbpSale> (main.WorkBook.CurrentPage);
            main.Window.Destroy ();

            // A name that is no page class the program holds opens nothing.
            BusinessDomain.AppConfiguration.StartupPageClass = "BarcodePrintSetup";
            main = new FrmMain ();
            main.Show ();
            Assert.Equal (0, main.WorkBook.PagesCount);
            main.Window.Destroy ();

            // The dashboard stops while it is made (it reads hidden strings): the window goes on without it.
            BusinessDomain.AppConfiguration.StartupPageClass = "Warehouse.Dashboard.DashboardPage";
            main = new FrmMain ();
            main.Show ();
            Assert.Equal (0, main.WorkBook.PagesCount);
            main.Window.Destroy ();
        }

        static long InvoicesOf (Operation sale) =>
            BusinessDomain.DataAccessProvider.ExecuteScalar<long> ("SELECT COUNT(*) FROM invoices WHERE OperationID = @id", new DbParam ("id", sale.Id));

        [Fact]
        public void ASavedSaleKeepsItsLinesAndGetsItsInvoiceOnlyWhenSetToDoSo ()
        {
            BusinessDomain.AppConfiguration = new InMemoryConfigurationHolder ();
            database = PresentationTests.ConnectNewDatabase ("sale");
            Item tea = new Item { Name = "Tea", Code = "T1", MUnit = "pcs", RetailPrice = 2 }.CommitChanges ();
            Partner partner = new Partner { Code = "P1", Name = "Trade Ltd" }.CommitChanges ();
            var page = new WbpSale ();
            Find<ComboBox> (page, "cboPartner").SetSelection (partner.Id);
            var saved = new List<Operation> ();
            page.OperationSaved += (sender, e) => saved.Add (e.Operation);
            Entry item = Find<Entry> (page, "txtItem");
            Button save = Find<Button> (page, "btnSave");

            AnswerNext (warning => warning.Respond (ResponseType.Ok));
            save.Click ();
            Assert.Empty (saved);

            item.Text = "T1";
            item.Activate ();
            page.EditGridCell (0, 2);
            ((CellText) Find<ListView> (page, "grid").ColumnController [2].ListCell).Entry.Text = "3";
            page.CurrentColumnEvaluate ();
            Assert.Equal (Currency.ToString (6, PriceType.SaleTotal), Find<Label> (page, "lblTotalValue").Text);
            // the payment window takes the total in cash, and the payment is saved with the sale
            AnswerNext (payment => payment.Respond (ResponseType.Ok));
            save.Click ();
            Sale first = Sale.GetById (Assert.Single (saved).Id);
            SaleDetail line = Assert.Single (first.Details);
            Assert.Equal ((partner.Id, tea.Id, 3d, 2d), (first.PartnerId, line.ItemId, line.Quantity, line.PriceOut));
            Assert.Equal ((1, 6d), (Payment.GetForOperation (first, PaymentMode.Paid).Single ().TypeId, Payment.GetForOperation (first, PaymentMode.Paid).Single ().Quantity));
            Assert.Equal (0, InvoicesOf (first));
            Assert.Empty (((Sale) page.Operation).Details);

            BusinessDomain.AppConfiguration.AutoCreateInvoiceOnSale = true;
            item.Text = "T1";
            item.Activate ();
            AnswerNext (payment => payment.Respond (ResponseType.Ok));
            AnswerNext (invoice => Find<Button> (invoice, "btnOK").Click ());
            save.Click ();
            Assert.Equal (1, InvoicesOf (saved [1]));
        }
    }
}
