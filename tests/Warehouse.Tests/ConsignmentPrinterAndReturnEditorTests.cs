using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 025's consignment printer (ConsignmentDocumentPrinter at /Warehouse/Presentation/OperationPrinter)
    /// and its return editor (SaleOperationEditor at /Warehouse/Presentation/OperationEditor).
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class ConsignmentPrinterAndReturnEditorTests
    {
        static ConsignmentPrinterAndReturnEditorTests ()
        {
            Application.Init ();
        }

        // the printer registered for consignments reprints a saved one as its protocol (the documents dialog) once its lines load
        [Fact]
        public void TheConsignmentPrinterStopsAtTheHiddenQueryOfTheConsignmentsLines () => BusinessServicesTests.Run ("SQLite", provider => {
            BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
            long itemId = new Business.Entities.Item { Code = "C1", Name = "Chairs", RetailPrice = 2 }.CommitChanges ().Id;
            long partnerId = new Partner { Name = "Consignee" }.CommitChanges ().Id;
            // Consignment.Commit stops at the data extender's hidden string: the consignment's line is written as it would be saved
            provider.ExecuteNonQuery ("INSERT INTO operations (OperType, Acct, GoodID, PartnerID, ObjectID, Qtty, PriceOut, Date) VALUES (@type, 7, @item, @partner, 1, 5, 2, @day)",
                new DbParam ("type", (int) OperationType.Consignment), new DbParam ("item", itemId), new DbParam ("partner", partnerId), new DbParam ("day", System.DateTime.Today));
            var shown = new System.Collections.Generic.List<string> ();
            System.EventHandler answer = (sender, e) => {
                shown.Add (sender.GetType ().Name);
                GLib.Idle.Add (() => { ((Presentation.Dialogs.DialogBase) sender).DialogControl.Respond (ResponseType.Cancel); return false; });
            };
            Presentation.Dialogs.DialogBase.DialogShown += answer;
            try {
                // the printer loads the saved consignment, whose lines stop at the data extender's hidden query: the error is shown, nothing printed
                Assert.False (EntityPrinter.PrintOperations (OperationType.Consignment, 7));
                Assert.Equal (new [] { "MessageError" }, shown);
                // a number no consignment has: nothing to print, nothing shown
                Assert.False (EntityPrinter.PrintOperations (OperationType.Consignment, 107));
                Assert.Single (shown);
            } finally {
                Presentation.Dialogs.DialogBase.DialogShown -= answer;
            }
        });

        // the editor registered for returns opens the return page, which stops at its hidden string
        [Fact]
        public void TheReturnEditorOpensTheReturnPageWhichStopsAtItsHiddenString () => BusinessServicesTests.Run ("SQLite", provider => {
            BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
            IOperationEditor editor = Mono.Addins.AddinManager.GetExtensionObjects<IOperationEditor> ("/Warehouse/Presentation/OperationEditor").Single (e => e.SupportedType == OperationType.Return);
            Assert.True (editor.CanEditOperation (1));
            Assert.Contains ("StringResolver", Record.Exception (() => editor.GetEditorPage (1L)).StackTrace);
        });
    }
}
