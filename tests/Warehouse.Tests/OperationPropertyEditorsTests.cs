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
using Warehouse.Presentation.Widgets;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The operation property editors that 025 registers at
    /// /Warehouse/Presentation/OperationPropertyEditor: found in the registry, and a date column
    /// of the details grid keeping what is typed in it on the line.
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
    }
}
