using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Presentation.Widgets;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 025's price column in the secondary currency (SecondaryCurrencyColumnEditor) and its discount
    /// percent column (DiscountPercentEditor), registered at /Warehouse/Presentation/OperationPropertyEditor.
    /// </summary>
    public class SecondaryCurrencyColumnEditorTests : DatabaseTests
    {
        static SecondaryCurrencyColumnEditorTests ()
        {
            Application.Init ();
        }

        // the line's price shown and typed in the secondary currency: 10 at a rate of 2 shows 5; 6 typed gives the line 12
        [Fact]
        public void TheColumnShowsTheLinesPriceInTheSecondaryCurrencyAndTakesAPriceTypedInIt ()
        {
            database = PresentationTests.ConnectNewDatabase ("secondary-currency-column");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            List<OperationPropertyEditor> editors = OperationPropertyEditor.GetAll ().ToList ();
            OperationPropertyEditor column = Assert.Single (editors, e => e.GetType ().Name == "SecondaryCurrencyColumnEditor");
            new Currency { Code = "EUR", Name = "Euro", ExchangeRate = 2 }.CommitChanges ();
            Assert.True (column.CheckAvailableFor (Data.OperationType.Sale));
            Assert.Equal ("Euro Price", column.Name);

            var page = new Presentation.WbpSale ();
            try {
                var sale = (Sale) page.Operation;
                SaleDetail line = sale.AddNewDetail ();
                line.ItemEvaluate (new Business.Entities.Item { Name = "Tea", RetailPrice = 10 }.CommitChanges ());
                line.Quantity = 1;
                var grid = new ListView { CellsFucusable = true };
                column.Initialize (page, new List<Button> ());
                grid.ColumnController.Add (column.GetColumn (new GridNavigator (grid, (row, col) => grid.BeginCellEdit (new CellEventArgs (col, row)))));
                grid.Model = sale.Details;
                var cell = grid.ColumnController [0].ListCell;
                Assert.Equal (Currency.ToString (5, PriceType.Sale), cell.ObjectToString (new CellPosition (0, 0), cell.GetValue (0)));

                Assert.True (grid.BeginCellEdit (new CellEventArgs (0, 0)));
                Assert.True (grid.EndCellEdit ("6"));
                Assert.Equal (12, line.PriceOut, 2);
                Assert.True (grid.BeginCellEdit (new CellEventArgs (0, 0)));
                Assert.False (grid.EndCellEdit ("-1"));
                Assert.Equal (12, line.PriceOut, 2);

                // the discount percent column beside it names itself by a hidden string
                OperationPropertyEditor percent = Assert.Single (editors, e => e.GetType ().Name == "DiscountPercentEditor");
                Assert.Contains ("StringResolver", Record.Exception (() => percent.Key).StackTrace);
            } finally {
                page.Destroy ();
            }
        }
    }
}
