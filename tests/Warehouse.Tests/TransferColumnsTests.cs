using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 025's transfer columns at /Warehouse/Presentation/OperationPropertyEditor: what the source
    /// location holds of a line's item, with the button that reads it again, and the lot typed on
    /// a line.
    /// </summary>
    public class TransferColumnsTests : DatabaseTests
    {
        static TransferColumnsTests ()
        {
            Application.Init ();
        }

        [Fact]
        public void TheAvailableColumnShowsTheSourcesStockUntilTheSourceChangesAndTheLotColumnKeepsTheLotTyped ()
        {
            database = PresentationTests.ConnectNewDatabase ("transfer-columns");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            List<OperationPropertyEditor> editors = OperationPropertyEditor.GetAll ().ToList ();
            OperationPropertyEditor available = Assert.Single (editors, e => e.GetType ().Name == "TransferClearEditor");
            OperationPropertyEditor lot = Assert.Single (editors, e => e.GetType ().Name == "LotNameEditor");
            BusinessDomain.LoggedUser = new Business.Entities.User { Id = 1 };
            Assert.True (available.CheckAvailableFor (OperationType.Transfer));
            BusinessDomain.LoggedUser.HideItemsAvailability = true;
            Assert.False (available.CheckAvailableFor (OperationType.Transfer));
            BusinessDomain.LoggedUser = null;
            Assert.False (available.CheckAvailableFor (OperationType.Sale));
            Assert.False (lot.CheckAvailableFor (OperationType.DocumentedDisposal));

            var coffee = new Business.Entities.Item { Name = "Coffee" }.CommitChanges ();
            var purchase = new Purchase ();
            purchase.AddNewDetail ().ItemEvaluate (coffee);
            purchase.Details [0].Quantity = 5;
            purchase.Commit ();

            var page = new WbpTransfer ();
            var transfer = (Transfer) page.Operation;
            transfer.SourceLocationId = purchase.LocationId;
            TransferDetail line = transfer.AddNewDetail ();
            line.ItemEvaluate (coffee);
            var buttons = new List<Button> ();
            available.Initialize (page, buttons);
            available.Initialize (page, buttons);
            // one button for the page, however many times the editor is set up on it
            Assert.Same (Assert.Single (buttons), Assert.Single (page.AdditionalButtons.Children));
            lot.Initialize (page, buttons);

            var grid = new ListView { CellsFucusable = true };
            var navigator = new GridNavigator (grid, (row, column) => grid.BeginCellEdit (new CellEventArgs (column, row)));
            grid.ColumnController.Add (available.GetColumn (navigator));
            grid.ColumnController.Add (lot.GetColumn (navigator));
            grid.Model = transfer.Details;
            Assert.Equal (Quantity.ToString (5), grid.ColumnController [0].ListCell.ObjectToString (new CellPosition (0, 0), line));

            // the number is kept for the same item and source: a change of the stock shows only once the source is read again
            var waste = new Waste { LocationId = purchase.LocationId };
            waste.AddNewDetail ().ItemEvaluate (coffee);
            waste.Details [0].Quantity = 2;
            waste.Commit ();
            Assert.Equal (Quantity.ToString (5), grid.ColumnController [0].ListCell.ObjectToString (new CellPosition (0, 0), line));
            transfer.SourceLocationId = 99;
            Assert.Equal (Quantity.ToString (0), grid.ColumnController [0].ListCell.ObjectToString (new CellPosition (0, 0), line));
            transfer.SourceLocationId = purchase.LocationId;
            Assert.Equal (Quantity.ToString (3), grid.ColumnController [0].ListCell.ObjectToString (new CellPosition (0, 0), line));

            Assert.True (grid.BeginCellEdit (new CellEventArgs (1, transfer.Details.IndexOf (line))));
            Assert.True (grid.EndCellEdit ("L-42"));
            Assert.Equal ("L-42", line.Properties.Single (p => p.Key == Transfer.PropertyKeys.TransferredLot).StringValue);
            page.Destroy ();
        }
    }
}
