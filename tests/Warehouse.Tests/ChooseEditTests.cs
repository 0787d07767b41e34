using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Reporting;
using Xunit;

[assembly: Warehouse.Tests.ChooseEditTests.DropUnusedAnswers]

namespace Warehouse.Tests
{
    /// <summary>
    /// The list dialogs of Warehouse.Presentation (ChooseEdit) over a SQLite database, driven through
    /// their own buttons; the dialogs they open are answered once they are shown.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class ChooseEditTests
    {
        static ChooseEditTests ()
        {
            Application.Init ();
            DialogBase.DialogShown += (sender, args) => {
                if (answers.Count == 0)
                    return;
                Action<Dialog> answer = answers.Dequeue ();
                Dialog dialog = ((DialogBase) sender).DialogControl;
                GLib.Idle.Add (() => { answer (dialog); return false; });
            };
        }

        internal static T Find<T> (Widget widget, string name) where T : Widget
        {
            if (widget is T found && widget.Name == name)
                return found;
            return (widget as Container)?.Children.Select (child => Find<T> (child, name)).FirstOrDefault (w => w != null);
        }

        static readonly System.Collections.Generic.Queue<Action<Dialog>> answers = new System.Collections.Generic.Queue<Action<Dialog>> ();

        /// <summary>Answers the next dialog that is shown with <paramref name="answer"/>, from its own main loop.</summary>
        internal static void AnswerNext (Action<Dialog> answer) => answers.Enqueue (answer);

        /// <summary>Drops the answers a test left for dialogs that it never showed, so that they don't answer the next test's dialogs.</summary>
        internal sealed class DropUnusedAnswersAttribute : Xunit.Sdk.BeforeAfterTestAttribute
        {
            public override void After (System.Reflection.MethodInfo methodUnderTest)
            {
                if (answers.Count > 0) System.IO.File.AppendAllText ("/tmp/leak.log", methodUnderTest.DeclaringType.Name + "." + methodUnderTest.Name + " " + answers.Count + "\n");
                answers.Clear ();
            }
        }

        static void FillProject (Dialog dialog, string code, string name)
        {
            Find<Entry> (dialog, "txtCode").Text = code;
            Find<Entry> (dialog, "txtName").Text = name;
            Find<Button> (dialog, "btnOK").Click ();
        }

        static string[] Names (ListView grid) => grid.Model.Cast<Proekt> ().Select (p => p.Name).ToArray ();

        [Fact]
        public void ProjectsAreListedAddedEditedAndDeletedThroughTheButtons ()
        {
            DataProvider provider = ModulesDatabaseCollection.Connect ("SQLite");
            try {
                new Proekt { Code = "P1", Name = "Shop fitting" }.CommitChanges ();
                using (var dialog = new ChooseEditProekt ()) {
                    ListView grid = Find<ListView> (dialog.DialogControl, "grid");
                    Assert.Equal (new[] { "Shop fitting" }, Names (grid));

                    AnswerNext (d => FillProject (d, "P2", "Stock"));
                    Find<Button> (dialog.DialogControl, "btnNew").Click ();
                    Assert.Equal (new[] { "Shop fitting", "Stock" }, Names (grid));
                    Assert.Equal ("Stock", Assert.Single (dialog.SelectedItems).Name);

                    AnswerNext (d => FillProject (d, "P2", "Stockroom"));
                    Find<Button> (dialog.DialogControl, "btnEdit").Click ();
                    Assert.Equal ("Stockroom", Proekt.GetByCode ("P2").Name);
                    Assert.Equal (new[] { "Shop fitting", "Stockroom" }, Names (grid));

                    AnswerNext (d => d.Respond (ResponseType.Ok));
                    Find<Button> (dialog.DialogControl, "btnDelete").Click ();
                    Assert.Null (Proekt.GetByCode ("P2"));
                    Assert.Equal (new[] { "Shop fitting" }, Names (grid));
                }
            } finally {
                ModulesDatabaseCollection.Drop (provider);
            }
        }

        [Fact]
        public void ExpenseLinesAreAddedEditedAndDeletedWithTheirTotal ()
        {
            if (BusinessDomain.AppConfiguration == null)
                BusinessDomain.InitAppConfiguration ();
            DataProvider provider = ModulesDatabaseCollection.Connect ("SQLite");
            try {
                var expenses = new Business.Operations.OtherExpenses ();
                using (var dialog = new ChooseEditOtherExpenses (expenses)) {
                    Label total = Find<Label> (dialog.DialogControl, "lblHelp");
                    AnswerNext (d => { Find<Entry> (d, "txtNote").Text = "Transport"; Find<Entry> (d, "txtPrice").Text = "30"; Find<Button> (d, "btnOK").Click (); });
                    Find<Button> (dialog.DialogControl, "btnNew").Click ();
                    Assert.Equal ("Transport", Assert.Single (expenses.Details).Note);
                    Assert.EndsWith (" 30", total.Text);

                    AnswerNext (d => { Find<Entry> (d, "txtPrice").Text = "40+5"; Find<Button> (d, "btnOK").Click (); });
                    Find<Button> (dialog.DialogControl, "btnEdit").Click ();
                    Assert.Equal (45, expenses.Total);
                    Assert.EndsWith (" 45", total.Text);

                    AnswerNext (d => d.Respond (ResponseType.Ok));
                    Find<Button> (dialog.DialogControl, "btnDelete").Click ();
                    Assert.Empty (expenses.Details);
                    Assert.Equal (0, Find<ListView> (dialog.DialogControl, "grid").Model.Count);
                }
            } finally {
                ModulesDatabaseCollection.Drop (provider);
            }
        }

        [Fact]
        public void CashbookTypesShowTheirKindAndTheFirstTenAreKept ()
        {
            DataProvider provider = ModulesDatabaseCollection.Connect ("SQLite");
            try {
                using (var dialog = new ChooseEditCashbookType ()) {
                    ListView grid = Find<ListView> (dialog.DialogControl, "grid");
                    AnswerNext (d => {
                        Find<Entry> (d, "txtName").Text = "Courier";
                        Find<ComboBox> (d, "cboType").SetSelection ((int) TurnoverType.ExpenseRent);
                        Find<Button> (d, "btnOK").Click ();
                    });
                    Find<Button> (dialog.DialogControl, "btnNew").Click ();
                    int row = grid.Model.Cast<CashbookType> ().ToList ().FindIndex (t => t.Name == "Courier");
                    Assert.Equal (new[] { "Courier" }, dialog.SelectedEntitiesText);
                    Assert.Equal ("Expense (rent)", grid.ColumnController[1].ListCell.ObjectToString (new CellPosition (1, row), TurnoverType.ExpenseRent));

                    AnswerNext (d => d.Respond (ResponseType.Ok));
                    AnswerNext (d => d.Respond (ResponseType.Ok));
                    Find<Button> (dialog.DialogControl, "btnDelete").Click ();
                    Assert.Empty (answers);
                    Assert.NotNull (CashbookType.GetByName ("Courier"));
                }
            } finally {
                ModulesDatabaseCollection.Drop (provider);
            }
        }

        [Fact]
        public void OperatorsAreAddedThroughTheirEditor ()
        {
            DataProvider provider = ModulesDatabaseCollection.Connect ("SQLite");
            try {
                using (var dialog = new ChooseEditOperPOS ()) {
                    AnswerNext (d => {
                        Find<Entry> (d, "entname").Text = "Maria";
                        Find<Entry> (d, "entpassw").Text = "1234";
                        Find<Button> (d, "btnOK").Click ();
                    });
                    Find<Button> (dialog.DialogControl, "btnNew").Click ();
                    Assert.Equal (new[] { "Maria" }, dialog.SelectedEntitiesText);
                    Assert.Equal ("1234", Assert.Single (OperatorPOS.GetAll (), o => o.Name == "Maria").Passw);
                }
            } finally {
                ModulesDatabaseCollection.Drop (provider);
            }
        }

        [Fact]
        public void CashRegistersShowTheirTypeAndOnlyTheFreeOnesAreDeleted ()
        {
            DataProvider provider = ModulesDatabaseCollection.Connect ("SQLite");
            try {
                Kassa used = new Kassa { Code = "K1", Name = "Till 1", Fiscal = 1 }.CommitChanges ();
                new Kassa { Code = "K2", Name = "Till 2" }.CommitChanges ();
                new POSterm { IdPOS = "T-1", Name = "Hall", IdFkassa = used.Id }.CommitChanges ();
                using (var dialog = new ChooseEditKassa ()) {
                    ListView grid = Find<ListView> (dialog.DialogControl, "grid");
                    Assert.Equal ("Fiscal", grid.ColumnController[2].ListCell.ObjectToString (new CellPosition (2, 0), (byte) 1));
                    grid.Selection.Select (0);
                    grid.Selection.Select (1);
                    AnswerNext (d => d.Respond (ResponseType.Ok));
                    AnswerNext (d => d.Respond (ResponseType.Ok));
                    Find<Button> (dialog.DialogControl, "btnDelete").Click ();
                    Assert.Empty (answers);
                    Assert.Equal (new[] { "Till 1" }, grid.Model.Cast<Kassa> ().Select (k => k.Name).ToArray ());
                }
            } finally {
                ModulesDatabaseCollection.Drop (provider);
            }
        }

        [Fact]
        public void TerminalsAndCardsAreDeletedFromTheirLists ()
        {
            DataProvider provider = ModulesDatabaseCollection.Connect ("SQLite");
            try {
                new POSterm { IdPOS = "T-1", Name = "Hall" }.CommitChanges ();
                new InfKart { CodKart = "0001", Name = "Gold" }.CommitChanges ();
                using (var terminals = new ChooseEditPOSterm ()) {
                    Assert.Equal (new[] { "Hall" }, terminals.SelectedEntitiesText);
                    AnswerNext (d => d.Respond (ResponseType.Ok));
                    Find<Button> (terminals.DialogControl, "btnDelete").Click ();
                    Assert.Empty (POSterm.GetAll ());
                }
                using (var cards = new ChooseEditInfKart ()) {
                    Assert.Equal (new[] { "Gold" }, cards.SelectedEntitiesText);
                    AnswerNext (d => d.Respond (ResponseType.Ok));
                    Find<Button> (cards.DialogControl, "btnDelete").Click ();
                    Assert.Empty (InfKart.GetAll ());
                    Assert.False (Find<Button> (cards.DialogControl, "btnDelete").Sensitive);
                }
            } finally {
                ModulesDatabaseCollection.Drop (provider);
            }
        }

        [Fact]
        public void DeleteNeedsTheConfirmationAndPickingNeedsARow ()
        {
            DataProvider provider = ModulesDatabaseCollection.Connect ("SQLite");
            try {
                new Proekt { Code = "P1", Name = "Shop fitting" }.CommitChanges ();
                using (var dialog = new ChooseEditProekt (true, "shop")) {
                    var responses = new System.Collections.Generic.List<ResponseType> ();
                    dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                    AnswerNext (d => d.Respond (ResponseType.Cancel));
                    Find<Button> (dialog.DialogControl, "btnDelete").Click ();
                    Assert.NotNull (Proekt.GetByCode ("P1"));

                    Button ok = Find<Button> (dialog.DialogControl, "btnOK");
                    Assert.True (ok.Visible);
                    Find<Entry> (dialog.DialogControl, "txtFilter").Text = "stock";
                    Assert.False (ok.Sensitive || Find<Button> (dialog.DialogControl, "btnDelete").Sensitive);
                    ok.Click ();
                    Assert.Empty (responses);

                    Find<Entry> (dialog.DialogControl, "txtFilter").Text = "fitting";
                    ok.Click ();
                    Assert.Equal (new[] { ResponseType.Ok }, responses.ToArray ());
                    Assert.Equal (new[] { "Shop fitting" }, dialog.SelectedEntitiesText);
                }
            } finally {
                ModulesDatabaseCollection.Drop (provider);
            }
        }

        [Fact]
        public void ReceiptsOfTodayAreListedNewestFirstAndOlderOnesLeftOut ()
        {
            DataProvider provider = ModulesDatabaseCollection.Connect ("SQLite");
            try {
                foreach (var (time, user) in new[] { (DateTime.Today.AddHours (1), "Ann"), (DateTime.Today.AddHours (2), "Bob"), (DateTime.Today.AddHours (-3), "Eve") })
                    provider.ExecuteNonQuery ("INSERT INTO ecrreceipts (UserRealTime, UserName, Total) VALUES (@time, @user, 10)",
                        new DbParam ("time", time), new DbParam ("user", user));
                using (var dialog = new ChooseECRReceipt ()) {
                    ListView grid = Find<ListView> (dialog.DialogControl, "grid");
                    Assert.Equal (new[] { "Bob", "Ann" }, grid.Model.Cast<ECRReceipt> ().Select (r => r.UserName));
                }
            } finally {
                ModulesDatabaseCollection.Drop (provider);
            }
        }
    }

    /// <summary>The report filters of Warehouse.Presentation, typed into and read as query filters.</summary>
    public class ReportFilterTests
    {
        static ReportFilterTests ()
        {
            Application.Init ();
        }

        [Fact]
        public void DateRangeGivesTheQueryFilterOfItsDays ()
        {
            var range = new ReportFilterDateRange (true, true, DataFilterLabel.DocumentDate, DataField.DocumentDate);
            int changes = 0;
            range.FilterChanged += (sender, e) => changes++;
            Entry[] boxes = RegisteredDialogsTests.Descendants (range.EntryWidget).OfType<Entry> ().ToArray ();
            boxes[0].Text = BusinessDomain.GetFormattedDate (new DateTime (2026, 3, 1));
            boxes[1].Text = BusinessDomain.GetFormattedDate (new DateTime (2026, 3, 31));

            DataFilter filter = range.GetDataFilter ();
            Assert.Equal (new object[] { new DateTime (2026, 3, 1), new DateTime (2026, 3, 31) }, filter.Values);
            Assert.True (filter.IsValid);
            Assert.Equal (DataFilterLogic.IntervalBetween, filter.Logic);
            Assert.Equal (new DbField[] { DataField.DocumentDate }, filter.FilteredFields);
            Assert.Equal (2, changes);
            Assert.Equal ("Document date:", ((Label) range.Label).Text);

            boxes[1].Text = string.Empty;
            Assert.Equal (new object[] { new DateTime (2026, 3, 1), null }, range.GetDataFilter ().Values);
            boxes[0].Text = "no date";
            Assert.False (range.ValidateFilter (true, false));
            range.ClearFilter ();
            Assert.False (range.GetDataFilter ().IsValid);
            range.SetDataFilter (filter);
            Assert.Equal (BusinessDomain.GetFormattedDate (new DateTime (2026, 3, 31)), boxes[1].Text);

            ChooseEditTests.AnswerNext (d => { ChooseEditTests.Find<Calendar> (d, "calDate").Date = new DateTime (2026, 2, 14); d.Respond (ResponseType.Ok); });
            ChooseEditTests.Find<Button> (range.EntryWidget, "btnFrom").Click ();
            Assert.Equal (BusinessDomain.GetFormattedDate (new DateTime (2026, 2, 14)), boxes[0].Text);
        }

        [Fact]
        public void FindDateTimeAddsTheSpunTimeToTheTypedDate ()
        {
            var find = new ReportFilterFindDateTime (true, true, DataFilterLabel.Date, DataField.OperationDate);
            Entry date = RegisteredDialogsTests.Descendants (find.EntryWidget).OfType<Entry> ().First (e => !(e is SpinButton));
            SpinButton[] time = RegisteredDialogsTests.Descendants (find.EntryWidget).OfType<SpinButton> ().ToArray ();
            date.Text = BusinessDomain.GetFormattedDate (new DateTime (2026, 3, 5));
            time[0].Value = 14;
            time[1].Value = 30;
            time[2].Value = 15;

            DataFilter filter = find.GetDataFilter ();
            Assert.Equal (new object[] { new DateTime (2026, 3, 5, 14, 30, 15) }, filter.Values);
            Assert.Equal (DataFilterLogic.LessThan, filter.Logic);

            find.SetDataFilter (new DataFilter { Values = new object[] { new DateTime (2026, 4, 1, 8, 5, 0) } });
            Assert.Equal (new object[] { new DateTime (2026, 4, 1, 8, 5, 0) }, find.GetDataFilter ().Values);
        }
    }

    public class AddAdvanceValueTests
    {
        static AddAdvanceValueTests ()
        {
            Application.Init ();
        }

        [Fact]
        public void OkTakesOnlyANumberAsTheAdvance ()
        {
            using (var dialog = new AddAdvanceValue (250)) {
                var responses = new System.Collections.Generic.List<ResponseType> ();
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Entry value = ChooseEditTests.Find<Entry> (dialog.DialogControl, "txtValue");
                Assert.Equal ("250", value.Text);
                Button ok = ChooseEditTests.Find<Button> (dialog.DialogControl, "btnOK");
                value.Text = "abc";
                ok.Click ();
                Assert.Empty (responses);
                value.Text = "100+20";
                ok.Click ();
                Assert.Equal (new[] { ResponseType.Ok }, responses.ToArray ());
                Assert.Equal (120, dialog.ValueDiscount);
                Assert.Null (dialog.PercentDiscount);
            }
        }
    }
}
