using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The dashboard's report dialogs: the chooser over the program's reports tree, the report
    /// filter that makes a report's query, and the number dialog.
    /// </summary>
    public class ReportsTests
    {
        static readonly Type ChooserType = typeof (PresentationDomain).Assembly.GetType ("ReportChooserDialog");

        static ReportsTests ()
        {
            Application.Init ();
        }

        static ResponseType RunChooser (Action<Dialog, TreeView> answer, out KeyValuePair<Type, object> chosen)
        {
            using (var chooser = (DialogBase) Activator.CreateInstance (ChooserType, true)) {
                ChooseEditTests.AnswerNext (d => answer (d, RegisteredDialogsTests.Descendants (d).OfType<TreeView> ().Single ()));
                ResponseType response = chooser.Run ();
                chosen = (KeyValuePair<Type, object>) ChooserType.GetMethod ("GetSelectedNode").Invoke (chooser, null);
                return response;
            }
        }

        static void Choose (Dialog dialog, TreeView tree, string path)
        {
            tree.ExpandAll ();
            tree.Selection.SelectPath (new TreePath (path));
            ChooseEditTests.Find<Button> (dialog, "btnOK").Click ();
        }

        [Fact]
        public void TheChooserListsTheRegisteredReportsAndGivesTheChosenReportsType ()
        {
            var listed = new List<string> ();
            ResponseType response = RunChooser ((d, tree) => {
                tree.Model.GetIterFirst (out TreeIter menu);
                listed.Add ((string) tree.Model.GetValue (menu, 0));
                for (int i = 0; tree.Model.IterNthChild (out TreeIter report, menu, i); i++)
                    listed.Add ((string) tree.Model.GetValue (report, 0));
                Choose (d, tree, "0:2");
            }, out KeyValuePair<Type, object> chosen);

            Assert.Equal (ResponseType.Ok, response);
            Assert.Equal (new [] { "Reports", "Sales Report", "Sales by Item Report", "Sales by Location Report" }, listed);
            Assert.Equal (typeof (ReportQuerySalesByPointsOfSale), chosen.Key);
        }

        [Fact]
        public void TheChooserSkipsReportsWithoutARestrictionNodeAndKeepsAMenuRowFromBeingChosen ()
        {
            ReportEntryNode menu = PresentationDomain.ReportsTree.FindNode (n => n.Name == "mnuReports");
            var unregistered = new ReportEntryNode ("mnuRepUnregistered", typeof (ReportQuerySalesByGoods));
            menu.Children.Add (unregistered);
            try {
                int rows = 0, warnings = 0;
                ResponseType response = RunChooser ((d, tree) => {
                    tree.Model.GetIterFirst (out TreeIter reports);
                    rows = tree.Model.IterNChildren (reports);
                    ChooseEditTests.AnswerNext (message => { warnings++; message.Respond (ResponseType.Ok); });
                    Choose (d, tree, "0");
                    Choose (d, tree, "0:1");
                }, out KeyValuePair<Type, object> chosen);

                Assert.Equal (3, rows);
                Assert.Equal (1, warnings);
                Assert.Equal (ResponseType.Ok, response);
                Assert.Equal (typeof (ReportQuerySalesByGoods), chosen.Key);
                Assert.Equal (typeof (ReportQuerySalesByGoods), PresentationDomain.ReportsTree.FindNode (n => n.Name == "mnuRepSalesByGoods").Value);
            } finally {
                menu.Children.Remove (unregistered);
            }
        }

        [Fact]
        public void OkBeforeAnyReportIsSelectedWarnsAndKeepsTheDialogOpen ()
        {
            var failed = new List<object> ();
            GLib.UnhandledExceptionHandler caught = args => { failed.Add (args.ExceptionObject); args.ExitApplication = false; };
            GLib.ExceptionManager.UnhandledException += caught;
            try {
                int warnings = 0;
                ResponseType response = RunChooser ((d, tree) => {
                    tree.Selection.UnselectAll ();
                    ChooseEditTests.AnswerNext (message => { warnings++; message.Respond (ResponseType.Ok); });
                    ChooseEditTests.Find<Button> (d, "btnOK").Click ();
                    Choose (d, tree, "0:1");
                }, out KeyValuePair<Type, object> chosen);

                Assert.Empty (failed);
                Assert.Equal (1, warnings);
                Assert.Equal ((ResponseType.Ok, typeof (ReportQuerySalesByGoods)), (response, chosen.Key));
            } finally {
                GLib.ExceptionManager.UnhandledException -= caught;
            }
        }

        /// <summary>The entry boxes of the filter dialog's rows, in the report's filter order.</summary>
        static Entry [] Boxes (Dialog dialog, int row)
        {
            Table table = ChooseEditTests.Find<Table> (dialog, "tblFilters");
            Widget entry = table.Children.OfType<HBox> ().Single (w => ((Table.TableChild) table [w]).TopAttach == row);
            return RegisteredDialogsTests.Descendants (entry).OfType<Entry> ().ToArray ();
        }

        [Fact]
        public void TheReportFilterTurnsTheTypedFiltersIntoTheQueryTheReportRuns ()
        {
            string database = PresentationTests.ConnectNewDatabase ("reports");
            try {
                ChartVisualizerTests.Sell ("Acme Ltd", 2, 5);
                ChartVisualizerTests.Sell ("Other", 1, 3);
                ChartVisualizerTests.Sell ("Acme Old", 1, 7, DateTime.Today.AddDays (-10));
                var report = new ReportQuerySalesByGoods ();
                DataQuery query;
                using (var filter = new ReportFilter (report)) {
                    filter.SetDataQuery ();
                    ChooseEditTests.AnswerNext (d => {
                        Boxes (d, 0) [0].Text = BusinessDomain.GetFormattedDate (DateTime.Today.AddDays (-1));
                        Boxes (d, 2) [0].Text = "acme";
                        ChooseEditTests.Find<Button> (d, "btnOK").Click ();
                    });
                    Assert.Equal (ResponseType.Ok, filter.Run ());
                    Assert.Equal ("Sales by Item Report", filter.Title);
                    query = filter.GetDataQuery (false);
                }

                DataQueryResult result = report.ExecuteReport (query);
                var row = Assert.Single (result.Result);
                Assert.Equal (10, Convert.ToDouble (row [Array.FindIndex (result.Columns, c => c.Name == "OperationDetailTotalOut")]));
            } finally {
                DatabaseTests.Leave (database);
            }
        }

        [Fact]
        public void TheReportFilterOpensOnASavedQueryAndTakesOnlyReadableText ()
        {
            var saved = new ReportQuerySalesByGoods ();
            ((FilterFind) saved.Filters [2]).Text = "acme";
            using (var filter = new ReportFilter (new ReportQuerySalesByGoods ())) {
                filter.SetDataQuery (saved.GetDataQuery ());
                var responses = new List<ResponseType> ();
                filter.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Assert.Equal ("acme", Boxes (filter.DialogControl, 2) [0].Text);

                Boxes (filter.DialogControl, 0) [1].Text = "no date";
                ChooseEditTests.Find<Button> (filter.DialogControl, "btnOK").Click ();
                Assert.Empty (responses);
                Assert.Null (filter.GetDataQuery (true));
            }
        }

        [Fact]
        public void ChooseNumberGivesTheTypedWholeNumber ()
        {
            using (var dialog = new ChooseNumber ()) {
                var responses = new List<ResponseType> ();
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                ChooseEditTests.AnswerNext (d => {
                    Entry number = ChooseEditTests.Find<Entry> (d, "txtNumber");
                    foreach (string text in new [] { "2.5", "abc", " 7 " }) {
                        number.Text = text;
                        ChooseEditTests.Find<Button> (d, "btnOK").Click ();
                    }
                });
                Assert.Equal (ResponseType.Ok, dialog.Run ());
                Assert.Equal (new [] { ResponseType.Ok }, responses.ToArray ());
                Assert.Equal (7, dialog.GetInteger ());
            }
        }
    }
}
