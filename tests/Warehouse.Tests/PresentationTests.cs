using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Xunit;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
    /// <summary>
    /// The dialogs and pages of Warehouse.Presentation, built from their layouts and driven
    /// through their own handlers.
    /// </summary>
    public class PresentationTests : DatabaseTests
    {
        /// <summary>Connects a new SQLite database, as the program does at its first start; its file.</summary>
        internal static string ConnectNewDatabase (string name)
        {
            if (BusinessDomain.AppConfiguration == null)
                BusinessDomain.InitAppConfiguration ();
            ConfigurationHolder config = BusinessDomain.AppConfiguration;
            config.DbProvider = typeof (Data.SQLite.DataProvider).FullName;
            string database = Path.Combine (Path.GetTempPath (), name + "-" + Guid.NewGuid ().ToString ("N") + ".db3");
            config.DbDatabase = database;
            BusinessDomain.InitDataAccessProvider ();
            BusinessDomain.DataAccessProvider.CreateDatabase (database);
            BusinessDomain.OnDatabaseCreated ();
            Assert.Equal (DatabaseConnectResult.Connected, BusinessDomain.InitDataAccessProvider ());
            return database;
        }

        static List<ResponseType> Responses (DialogBase dialog)
        {
            var responses = new List<ResponseType> ();
            dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
            return responses;
        }
        static PresentationTests ()
        {
            Application.Init ();
        }

        [Fact]
        public void ChooseCatalogAnswersOkWithTheTrimmedCatalog ()
        {
            using (var dialog = new ChooseCatalog ("  Main  ")) {
                var responses = new List<ResponseType> ();
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Assert.Equal ("Catalog:", Find<Label> (dialog.DialogControl, "lblCatalog").Text);
                Assert.Equal ("Main", dialog.Catalog);

                Find<Entry> (dialog.DialogControl, "txtCatalog").Text = " Shop 2 ";
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                Find<Button> (dialog.DialogControl, "btnCancel").Click ();
                Assert.Equal (new [] { ResponseType.Ok, ResponseType.Cancel }, responses.ToArray ());
                Assert.Equal ("Shop 2", dialog.Catalog);
            }
        }

        [Fact]
        public void MessageShowsTheAskedButtonsAndRemembersTheChoice ()
        {
            using (var dialog = new MessageYesNoRemember ("Title", null, "Print it?", null)) {
                Button [] buttons = dialog.DialogControl.ActionArea.Children.OfType<Button> ().OrderBy (b => b.Name).ToArray ();
                Assert.Equal (new [] { "No", "Yes" }, buttons.Select (b => b.Name).ToArray ());
                var responses = new List<ResponseType> ();
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Assert.False (dialog.RememberChoice);
                Find<CheckButton> (dialog.DialogControl, "GtkCheckButton").Active = true;
                buttons [1].Click ();
                Assert.Equal (new [] { ResponseType.Yes }, responses.ToArray ());
                Assert.True (dialog.RememberChoice);

                dialog.Buttons = Business.MessageButtons.OKCancel;
                Assert.Equal (new [] { "Cancel", "Ok" }, dialog.DialogControl.ActionArea.Children.Select (b => b.Name).OrderBy (n => n).ToArray ());
                Assert.False (Find<CheckButton> (dialog.DialogControl, "GtkCheckButton").Visible);
            }
        }
    
        [Fact]
        public void RunTellsEveryoneTheDialogIsShownAndAnswersItsResponse ()
        {
            using (var dialog = new MessageOkCancel ("Title", null, "Go on?", null)) {
                object shown = null;
                EventHandler onShown = (sender, e) => shown = shown ?? (sender == dialog ? sender : null);
                DialogBase.DialogShown += onShown;
                GLib.Timeout.Add (50, () => { dialog.DialogControl.Respond (ResponseType.Ok); return false; });
                try {
                    Assert.Equal (ResponseType.Ok, dialog.Run ());
                } finally {
                    DialogBase.DialogShown -= onShown;
                }
                Assert.Same (dialog, shown);
            }
        }

        sealed class BusyPage : EntityBookPage
        {
            public override bool RequestPageClose () => false;
        }

        [Fact]
        public void EntityBookClosesTheLaterPagesUntilOneRefuses ()
        {
            var book = new CustomEntityBook { AutoRemovePages = true };
            var pages = new EntityBookPage [] {
                new EntityBookPage { PageTitle = "General" }, new BusyPage { PageTitle = "Unsaved" },
                new EntityBookPage { PageTitle = "Details" } };
            foreach (var page in pages)
                book.AddPage (page, true);
            Assert.Same (pages [1], book.FindPageByTitle ("Unsaved"));

            pages [0].TabButton.Click ();
            Assert.Equal (2, book.PagesCount);
            Assert.Same (pages [1], book.CurrentPage);
        }

        [Fact]
        public void BackupRestoreConfirmTakesOnlyAValidName ()
        {
            database = ConnectNewDatabase ("presentation");
            var backup = new Business.Backup.BackupFileInfo {
                Path = "/tmp/shop-backup.zip",
                Manifest = new Business.Backup.BackupManifest { Database = "shop", Engine = "SQLite", CreatedAt = DateTime.Now }
            };
            using (var dialog = new BackupRestoreConfirm (backup)) {
                var responses = Responses (dialog);
                Assert.Contains ("shop-backup.zip", Find<Label> (dialog.DialogControl, "lblRestoreSummary").Text);
                var name = Find<Entry> (dialog.DialogControl, "txtRestoreName");
                var ok = Find<Button> (dialog.DialogControl, "btnRestoreOK");

                name.Text = "  ";
                Assert.False (ok.Sensitive);
                Assert.NotEqual (string.Empty, Find<Label> (dialog.DialogControl, "lblRestoreNameError").Text);
                name.Text = "restored_shop";
                Assert.True (ok.Sensitive);
                ok.Click ();
                Assert.Equal (new [] { ResponseType.Ok }, responses.ToArray ());
                Assert.Equal ("restored_shop", dialog.DatabaseName);
            }
        }

        [Fact]
        public void ChooseDateTimeAnswersTheDayAtTheSetTimeAndRejectsWithoutADay ()
        {
            if (BusinessDomain.AppConfiguration == null)
                BusinessDomain.InitAppConfiguration ();
            var responses = new List<ResponseType> ();
            using (var dialog = new ChooseDateTime ("Valid until", new DateTime (2026, 3, 5, 8, 0, 0))) {
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Assert.Equal (BusinessDomain.GetFormattedDate (new DateTime (2026, 3, 5)), Find<Entry> (dialog.DialogControl, "txtDate").Text);
                Find<SpinButton> (dialog.DialogControl, "spbHours").Value = 14;
                Find<SpinButton> (dialog.DialogControl, "spbMinutes").Value = 30;
                Find<SpinButton> (dialog.DialogControl, "spbSeconds").Value = 0;
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                Assert.Equal (new DateTime (2026, 3, 5, 14, 30, 0), dialog.Date);
            }
            using (var dialog = new ChooseDateTime ("Valid until", DateTime.MinValue)) {
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
            }
            Assert.Equal (new [] { ResponseType.Ok, ResponseType.Reject }, responses.ToArray ());
        }
    
        [Fact]
        public void EditNewProektAnswersOkWithTheTrimmedProject ()
        {
            database = ConnectNewDatabase ("presentation");
            using (var dialog = new EditNewProekt (null)) {
                List<ResponseType> responses = Responses (dialog);
                Find<Entry> (dialog.DialogControl, "txtCode").Text = " P1 ";
                Find<Entry> (dialog.DialogControl, "txtName").Text = "Shop fitting";
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                Assert.Equal (new [] { ResponseType.Ok }, responses.ToArray ());
                Proekt proekt = dialog.GetProekt ().CommitChanges ();
                Assert.Equal ("P1", Proekt.GetByCode ("P1").Code);
                Assert.Equal ("Shop fitting", proekt.Name);
            }
        }

        [Fact]
        public void EditNewOperPOSAnswersOkWithTheOperator ()
        {
            database = ConnectNewDatabase ("presentation");
            using (var dialog = new EditNewOperPOS (null)) {
                List<ResponseType> responses = Responses (dialog);
                Find<Entry> (dialog.DialogControl, "entname").Text = "Maria";
                Find<Entry> (dialog.DialogControl, "entpassw").Text = "1234";
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                Assert.Equal (new [] { ResponseType.Ok }, responses.ToArray ());
                OperatorPOS oper = dialog.GetOperatorPOS ();
                Assert.Equal ("Maria", oper.Name);
                Assert.Equal ("1234", oper.Passw);
            }
        }
    }

    /// <summary>
    /// A test class whose tests may connect a new database, keeping its file in
    /// <see cref="database"/>: the connection is closed and the file deleted when each test ends.
    /// </summary>
    public abstract class DatabaseTests : IDisposable
    {
        protected string database;

        public virtual void Dispose ()
        {
            if (database != null)
                Leave (database);
        }

        /// <summary>
        /// Leaves the database as the program does, so that what its workers and lazy commits still have for it is
        /// done in it, and deletes it: the next test does not find it connected.
        /// </summary>
        internal static void Leave (string database)
        {
            BusinessDomain.OnChangingDatabase ();
            BusinessDomain.Deinitialize ();
            File.Delete (database);
        }
    }
}
