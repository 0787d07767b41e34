using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Tests
{
    /// <summary>
    /// 025's document creators (SaleDocumentCreator, PurchaseDocumentCreator at
    /// /Warehouse/Presentation/DocumentCreator), asked by FormHelper.CreateDocument.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class DocumentCreatorsTests
    {
        static DocumentCreatorsTests ()
        {
            Application.Init ();
        }

        // a saved sale's document goes to the sale creator, which stops at its hidden restriction (logged), so the invoice window opens; a purchase's creator opens the invoice dialog
        [Fact]
        public void TheCreatorsTakeTheirOperationsAndThePurchaseOneOpensTheInvoiceDialog () => BusinessServicesTests.Run ("SQLite", provider => {
            BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
            BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
            long tea = new Item { Name = "Tea" }.CommitChanges ().Id;
            var sale = new Sale { PartnerId = new Partner { Name = "Client" }.CommitChanges ().Id };
            sale.Details.Add (new SaleDetail { ItemId = tea, ItemName = "Tea", Quantity = 2, PriceOut = 5 });
            sale.Commit ();
            var purchase = new Purchase { PartnerId = sale.PartnerId };
            purchase.Details.Add (new PurchaseDetail { ItemId = tea, ItemName = "Tea", Quantity = 3, PriceIn = 2 });
            purchase.Commit ();

            var shown = new List<string> ();
            EventHandler answer = (sender, e) => {
                shown.Add (sender.GetType ().Name);
                GLib.Idle.Add (() => { ((Presentation.Dialogs.DialogBase) sender).DialogControl.Respond (ResponseType.Cancel); return false; });
            };
            Presentation.Dialogs.DialogBase.DialogShown += answer;
            try {
                FormHelper.CreateDocument (sale);
                Assert.Equal (new [] { nameof (Presentation.Dialogs.NewInvoice) }, shown);

                IDocumentCreator creator = Mono.Addins.AddinManager.GetExtensionObjects<IDocumentCreator> ("/Warehouse/Presentation/DocumentCreator").Single (c => c.SupportsOperaiton (purchase));
                Assert.False (creator.SupportsOperaiton (sale));
                creator.Run (purchase);
                Assert.Equal ("InvoiceDialog", shown.Last ());
            } finally {
                Presentation.Dialogs.DialogBase.DialogShown -= answer;
                BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
            }
        });
    }
}
