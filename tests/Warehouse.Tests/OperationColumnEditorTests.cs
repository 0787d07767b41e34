using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Presentation.Widgets;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 025's add-ins at /Warehouse/Presentation/OperationPropertyEditor and ItemPropertyEditor:
    /// the "Parent credit note" line column (OperationTextColumnEditor on
    /// OperationColumnEditorBase) and the due date's editor (ItemPropertyValueEditor).
    /// </summary>
    public class OperationColumnEditorTests : DatabaseTests
    {
        static OperationColumnEditorTests ()
        {
            Application.Init ();
        }

        // each line shows the parent credit note's number the operation keeps under the column's key
        [Fact]
        public void TheParentCreditNoteColumnShowsTheNumberTheOperationKeepsUnderItsKey ()
        {
            database = PresentationTests.ConnectNewDatabase ("parent-credit-note-column");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            OperationPropertyEditor column = Assert.Single (OperationPropertyEditor.GetAll (), e => e.GetType ().Name == "OperationTextColumnEditor");
            Assert.True (column.AppliesToDetailsGrid);
            Assert.Equal (("Parent", "Parent credit note"), (column.Key, column.Name));

            var page = new Presentation.WbpSale ();
            try {
                var sale = (Sale) page.Operation;
                sale.AddNewDetail ().Quantity = 1;
                sale.AddNewDetail ().Quantity = 2;
                var grid = new ListView ();
                column.Initialize (page, new List<Button> ());
                grid.ColumnController.Add (column.GetColumn (new GridNavigator (grid, (row, col) => grid.BeginCellEdit (new CellEventArgs (col, row)))));
                grid.Model = sale.Details;
                var cell = grid.ColumnController [0].ListCell;
                Assert.Equal (string.Empty, cell.ObjectToString (new CellPosition (0, 0), cell.GetValue (0)));

                sale.SetPropertyValue ("Parent", 17);
                Assert.Equal (new [] { "17", "17" }, new [] { 0, 1 }.Select (row => cell.ObjectToString (new CellPosition (0, row), cell.GetValue (row))));
            } finally {
                page.Destroy ();
            }
        }

        // the due date's editor names two of its units by hidden strings: the host leaves it out, and the expiry property stays without an editor
        [Fact]
        public void TheDueDateEditorStopsAtItsHiddenUnitNamesAndTheHostGoesOn ()
        {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            Type editor = typeof (ItemPropertyEditor).Assembly.GetType ("ItemPropertyValueEditor");

            Exception stop = Assert.ThrowsAny<Exception> (() => Activator.CreateInstance (editor, true));
            Assert.Contains ("StringResolver", stop.InnerException.StackTrace);
            Assert.DoesNotContain (ItemPropertyEditor.GetAll (), e => e.GetType () == editor);
        }
    }
}
