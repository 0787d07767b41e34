/*
 * Adds the add-on's menu entries and opens its document dialogs and pages from the main menu. Each
 * handler runs a modal chooser, reads its selection, disposes it, then opens a page on the main
 * form or a follow-up dialog. The invoice and purchase flows loop back to the chooser while the
 * user rejects a warning. Activity types feed two shared things: a static set of registered add-on
 * form names and a rebuilt CRM submenu. Both must be refreshed after the type list changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Reporting;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Document = Warehouse.Business.Documents.Document;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.AdvancedOperations;
using Warehouse.AdvancedOperations.Presentation.Dialogs;
using Warehouse.AdvancedOperations.Presentation.Operations;
using Warehouse.Presentation.OS;

internal sealed partial class AdvancedOperationsMainMenuLauncher : IMenuLauncher
{
    /// <summary>
    /// Used as the host for new pages and for the CRM submenu. Nothing in this file assigns it, so
    /// RebuildActivityMenu checks it for null.
    /// </summary>
    private FrmMain mainForm;
    /// <summary>
    /// Template names registered as add-on forms by RegisterAddonForms. It is static, so it is
    /// shared by every launcher instance. The next call uses it to unregister the old forms before
    /// registering the new ones.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> itemNames = new System.Collections.Generic.HashSet<string>();
    private const string ReportBookedGuestsESTIMenuItemLabel = "mnuRepBookedGuestsESTI";

    /// <summary>
    /// Runs for each workflow manager, but acts only for those localized as FrmMain or WbpAddOn.
    /// The lookup by label makes repeat calls harmless, so the report appears once in the menu and
    /// once in the reports tree, both placed after the Bank entry.
    /// </summary>
    private void AddReportMenuEntry(object o, EntityActionEventArgs<Warehouse.Presentation.Workflow.UIWorkflowManagerBase> e)
    {
        if (!e.Entity.LocalizationCode.IsIn("FrmMain", "WbpAddOn"))
        {
            return;
        }
        if (PresentationDomain.MainForm.MainMenu.FindMenuItem(ReportBookedGuestsESTIMenuItemLabel, true) != null)
        {
            return;
        }
        // The label is built lazily by a lambda, so the text is translated when the menu is shown.
        // Activation is wired to OpenReport.
        var guestsESTI = PresentationDomain.OSIntegration.CreateMenuItem(ReportBookedGuestsESTIMenuItemLabel, () => Warehouse.Presentation.GettextCatalog.GetString("Приходи от хостинг услуги")).SetToolbarImage("stock_report-template").OnActivated(OpenReport);
        PresentationDomain.MainForm.MainMenu.InsertAfter("Bank", guestsESTI, true);
        PresentationDomain.ReportsTree.InsertAfter("Bank", new[] { new ReportEntryNode(guestsESTI.Name, typeof(ReportBookedGuestsESTI)) });
    }

    /// <summary>
    /// If the user picks a sale, its details are loaded and a Return operation page opens with that
    /// sale as its source. If the user cancels, an empty ReturnPage opens instead.
    /// </summary>
    private void OnNewSaleActivated(object o, EventArgs e)
    {
        using (var frm = new ChooseSale(DocumentChoiceType.Choose))
        {
            if (frm.Run() == Gtk.ResponseType.Ok)
            {
                Sale sale = frm.SelectedItem;
                // Details are loaded before the page is built, so the return page gets the sale's
                // lines.
                sale.LoadDetails();
                OperationPageFactory.OpenOperationPage(new[] { sale }, OperationType.Return, OperationDetailsType.Source, OperationDetailsType.Source, false, false, true, false);
            }
            else
            {
                mainForm.AddNewPage(new ReturnPage());
            }
        }
    }

    /// <summary>
    /// The chooser is run for child-document creation. Anything further happens inside the dialog,
    /// and its result is ignored here.
    /// </summary>
    private void OpenDocumentChooser(object o, EventArgs e)
    {
        using (var frm = new DebitNoteChooser(DocumentChoiceType.CreateChildDocument))
        {
            frm.Run();
        }
    }

    /// <summary>
    /// Re-shows the chooser while relogin is true. Cancelling the chooser or picking nothing exits
    /// without an invoice. Picking sales that already have child documents asks for confirmation,
    /// and declining goes back to the chooser. A negative total always goes back to the chooser
    /// after an OK-only message.
    /// </summary>
    private void ProcessSalesInvoices(object o, EventArgs e)
    {
        IList<Sale> selectedSales;
        bool relogin;
        do
        {
            relogin = false;
            using (var frm = new ChooseSale(DocumentChoiceType.AddNew))
            {
                frm.DialogControl.Title = Warehouse.Business.Translator.GetString("Invoice", null);
                if (frm.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
                selectedSales = frm.SelectedItems;
            }
            if (selectedSales.Count == 0)
            {
                return;
            }
            // GetAllChildDocuments(true) counts documents already made from a sale. A single sale
            // with any child triggers the prompt, but OK still lets the batch through.
            if (selectedSales.Any(on => on.GetAllChildDocuments(true).Count > 0))
            {
                using (var dlg = new MessageOkCancel(Warehouse.Business.Translator.GetString("Invoice", null), string.Empty, Warehouse.Business.Translator.GetString("One of the orders is already child of another!", null), "Cancel"))
                {
                    dlg.DialogControl.Icon = FormHelper.LoadLocalImage("image-add_small").Pixbuf;
                    if (dlg.Run() != Gtk.ResponseType.Ok)
                    {
                        relogin = true;
                    }
                }
            }
            // The sum is rounded with sale-price precision before the sign test. For example,
            // sales of 10.00 and -15.00 sum to -5.00, which shows the message and sets relogin,
            // while a tiny negative sum that rounds to zero passes. This check runs even when the
            // previous prompt already set relogin.
            if (Currency.Round(selectedSales.Sum(on => on.Total), Warehouse.Business.Entities.PriceType.SalePrice) < 0)
            {
                using (var dlg = new MessageOkCancel(Warehouse.Business.Translator.GetString("Invoice", null), string.Empty, Warehouse.Business.Translator.GetString("You cannot invoice an operation with negative total!", null), "Cancel"))
                {
                    dlg.DialogControl.Icon = FormHelper.LoadLocalImage("image-add_small").Pixbuf;
                    // Switching to an OK-only button set means the user's answer is not read.
                    // relogin is set unconditionally afterwards.
                    dlg.Buttons = MessageButtons.OK;
                    dlg.Run();
                    relogin = true;
                }
            }

        } while (relogin);
        // Reached only with a non-empty selection that passed both checks. The sales go to the
        // dialog as an array.
        using (var dlg = new InvoiceDialog(selectedSales.ToArray()))
        {
            dlg.Run();
        }
       
    }

    /// <summary>
    /// Follows the same loop as ProcessSalesInvoices, but for sales orders. The only difference is
    /// the end: the invoice is built here before the dialog opens.
    /// </summary>
    private void ProcessSalesOrders(object o, EventArgs e)
    {
        IList<SalesOrder> salesOrders;
        bool relogin;
        do
        {
            relogin = false;
            using (var frm = new SalesOrderChooser(DocumentChoiceType.AddNew))
            {
                frm.DialogControl.Title = Warehouse.Business.Translator.GetString("Invoice", null);
                if (frm.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
                salesOrders = frm.SelectedItems;
            }
            if (salesOrders.Count == 0)
            {
                return;
            }
            if (salesOrders.Any(on => on.GetAllChildDocuments(true).Count > 0))
            {
                using (var dlg = new MessageOkCancel(Warehouse.Business.Translator.GetString("New Invoice from Sales Order", null), string.Empty, Warehouse.Business.Translator.GetString("One of the orders is already child of another!", null), "Cancel"))
                {
                    dlg.DialogControl.Icon = FormHelper.LoadLocalImage("image-add_small").Pixbuf;
                    if (dlg.Run() != Gtk.ResponseType.Ok)
                    {
                        relogin = true;
                    }
                }
            }
            if (Currency.Round(salesOrders.Sum(_ => _.Total), Warehouse.Business.Entities.PriceType.SalePrice) < 0)
            {
                using (var dlg = new MessageOkCancel(Warehouse.Business.Translator.GetString("Invoice", null), string.Empty, Warehouse.Business.Translator.GetString("You cannot invoice an operation with negative total!", null), "Cancel"))
                {
                    dlg.DialogControl.Icon = FormHelper.LoadLocalImage("image-add_small").Pixbuf;
                    dlg.Buttons = MessageButtons.OK;
                    dlg.Run();
                    relogin = true;
                }
            }

        } while (relogin);

        // A new invoice is filled from the chosen orders through LoadOperations. The dialog gets
        // both the invoice and the orders, so it can link them.
        InvoiceBase doc = new Invoice();
        doc.LoadOperations(salesOrders, true);
        using (var dlg = new InvoiceDialog(doc, salesOrders))
        {
            dlg.Run();
        }
    }

    /// <summary>
    /// Uses the same reselect loop for purchases but has no negative-total check. Declining the
    /// prompt about child documents returns to the chooser, and the final selection opens a
    /// DebitNoteDialog.
    /// </summary>
    private void ProcessPurchases(object sender, EventArgs e)
    {
        IList<Purchase> selectedPurchases;
        bool relogin;
        do
        {
            relogin = false;
            using (var frm = new ChoosePurchase(DocumentChoiceType.AddNew))
            {
                frm.DialogControl.Title = Warehouse.Business.Translator.GetString("New Purchase Invoice", null);
                if (frm.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
                selectedPurchases = frm.SelectedItems;
            }
            if (selectedPurchases.Count == 0)
            {
                return;
            }
            if (selectedPurchases.Any(on => on.GetAllChildDocuments(true).Count > 0))
            {
                using (var dlg = new MessageOkCancel(Warehouse.Business.Translator.GetString("New Purchase Invoice", null), string.Empty, Warehouse.Business.Translator.GetString("You cannot invoice for future dates!", null), "Cancel"))
                {
                    dlg.DialogControl.Icon = FormHelper.LoadLocalImage("new-from-activity_small").Pixbuf;
                    if (dlg.Run() != Gtk.ResponseType.Ok)
                    {
                        relogin = true;
                    }
                }
            }

        } while (relogin);
        using (var dlg = new DebitNoteDialog(selectedPurchases))
        {
            dlg.Run();
        }
    }

    /// <summary>
    /// Works like ProcessPurchases for purchase returns. The accepted selection goes to
    /// CreditNoteChooser2.
    /// </summary>
    private void ProcessPurchaseReturns(object sender, EventArgs e)
    {
        IList<PurchaseReturn> selectedPurchaseReturns;
        bool relogin;
        do
        {
            relogin = false;
            using (var frm = new PurchaseReturnChooseDialog(DocumentChoiceType.AddNew))
            {
                frm.DialogControl.Title = Warehouse.Business.Translator.GetString("New Purchase Return Invoice", null);
                if (frm.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
                selectedPurchaseReturns = frm.SelectedItems;
            }
            if (selectedPurchaseReturns.Count == 0)
            {
                return;
            }
            if (selectedPurchaseReturns.Any(on => on.GetAllChildDocuments(true).Count > 0))
            {
                using (var dlg = new MessageOkCancel(Warehouse.Business.Translator.GetString("New Purchase Return Invoice", null), string.Empty, Warehouse.Business.Translator.GetString("You cannot invoice for future dates!", null), "Cancel"))
                {
                    dlg.DialogControl.Icon = FormHelper.LoadLocalImage("image-preview_small").Pixbuf;
                    if (dlg.Run() != Gtk.ResponseType.Ok)
                    {
                        relogin = true;
                    }
                }
            }

        } while (relogin);
        using (var dlg = new CreditNoteChooser2(selectedPurchaseReturns))
        {
            dlg.Run();
        }
    }

    /// <summary>
    /// Does nothing when purchase prices are disabled for the user. Otherwise it opens an empty
    /// PurchaseOrderPage.
    /// </summary>
    private void OpenNewPurchase(object o, EventArgs args)
    {
        if (PresentationDomain.CheckPurchasePricesDisabled())
        {
            return;
        }
        mainForm.AddNewPage(new PurchaseOrderPage());
    }

    /// <summary>
    /// Turns a mixed selection into loaded operations for transformation. Operations have their
    /// details loaded. Invoices are converted to their operation, which takes the invoice's number
    /// and date. Anything else, or an operation whose loading throws ArgumentException, is dropped.
    /// </summary>
    private void ProcessOperations(object o, EventArgs e)
    {
        IList<object> selectedSales;
        using (var frm = new TransformationSourceDialog())
        {
            if (frm.Run() != Gtk.ResponseType.Ok)
            {
                return;
            }
            selectedSales = frm.SelectedItems;
        }

        var sales = selectedSales.Select(input =>
        {
            var sale = input as Operation;
            if (sale != null)
            {
                try
                {
                    sale.LoadDetails();
                    return sale;
                }
                catch (ArgumentException)
                {
                    return null;
                }
            }
            var invoice = input as Invoice;
            if (invoice != null)
            {
                sale = ((InvoiceBase) invoice).GetOperation();
                // Properties are set by name, so the operation shows the invoice's number and date
                // instead of its own.
                sale.SetPropertyValue("OperationNumber", invoice.Number);
                sale.SetPropertyValue("OperationDate", invoice.Date);
                return sale;
            }
            return null;
        }).Where(_ => _ != null).ToArray();
        if (sales.Length == 0)
        {
            return;
        }
        // If any one item cannot be transformed, the whole action stops silently, with no partial
        // dialog.
        if (sales.Any(_ => !OperationPageFactory.CanTransformOperation(_)))
        {
            return;
        }

        using (var dlg = new ChooseTargetOperationDialog(sales))
        {
            dlg.Run();
        }
    }

    /// <summary>
    /// Opens a BlankDocumentPage for each chosen id. With DoNotDisplay, the chooser only returns
    /// ids.
    /// </summary>
    private void OpenWriteOffs(object sender, EventArgs e)
    {
        IList<long> selectedSales;
        using (var frm = new WriteOffChooser(DocumentChoiceType.DoNotDisplay))
        {
            if (frm.Run() != Gtk.ResponseType.Ok)
            {
                return;
            }
            selectedSales = frm.SelectedItemIds;
        }
        // One try wraps the whole loop. An OperationNotFoundException stops the remaining ids, and
        // pages already added stay open.
        try { foreach (long sale in selectedSales) { mainForm.AddNewPage(new BlankDocumentPage(sale)); } }
        catch (OperationNotFoundException) { }
    }

    /// <summary>
    /// Checks the purchase-price restriction before showing the chooser. After that it follows the
    /// same id-to-page loop as OpenWriteOffs.
    /// </summary>
    private void OpenPurchaseReturns(object o, EventArgs e)
    {
        if (PresentationDomain.CheckPurchasePricesDisabled())
        {
            return;
        }
        IList<long> selectedSales;
        using (var frm = new PurchaseReturnChooseDialog(DocumentChoiceType.DoNotDisplay))
        {
            if (frm.Run() != Gtk.ResponseType.Ok)
            {
                return;
            }
            selectedSales = frm.SelectedItemIds;
        }
        try { foreach (long sale in selectedSales) { mainForm.AddNewPage(new PurchaseReturnPage(sale)); } }
        catch (OperationNotFoundException) { }
    }

    /// <summary>
    /// Opens one consignment page for the chosen id. The page is read-only when the chooser was in
    /// read-only view.
    /// </summary>
    private void OpenConsignment(object o, EventArgs e)
    {
        using (var frm = new ConsignmentChooser(DocumentChoiceType.DoNotDisplay, true))
        {
            if (frm.Run() == Gtk.ResponseType.Ok)
            {
                try { mainForm.AddNewPage(new ConsignmentPage(frm.SelectedItemId).SetReadOnly(frm.ReadOnlyView)); }
                catch (OperationNotFoundException) { }
            }
        }
    }

    /// <summary>
    /// The chooser is limited to ConsignmentSale operations. The chosen one opens in a
    /// ConsignmentSalePage, which also honours the chooser's read-only view.
    /// </summary>
    private void OpenSale(object o, EventArgs e)
    {
        using (var frm = new ChooseSale(DocumentChoiceType.DoNotDisplay, OperationType.ConsignmentSale))
        {
            if (frm.Run() == Gtk.ResponseType.Ok)
            {
                try { mainForm.AddNewPage(new ConsignmentSalePage(frm.SelectedItemId).SetReadOnly(frm.ReadOnlyView)); }
                catch (OperationNotFoundException) { }
            }
        }
    }

    /// <summary>
    /// Opens the chosen consignment return. A missing operation is ignored.
    /// </summary>
    private void OpenConsignmentReturn(object o, EventArgs e)
    {
        using (var frm = new ConsignmentReturnChooser(DocumentChoiceType.DoNotDisplay))
        {
            if (frm.Run() == Gtk.ResponseType.Ok)
            {
                try { mainForm.AddNewPage(new ConsignmentReturnPage(frm.SelectedItemId)); }
                catch (OperationNotFoundException) { }
            }
        }
    }

    /// <summary>
    /// Opens a PageSix for each chosen proforma id. A missing operation ends the loop early.
    /// </summary>
    private void OpenProformaInvoices(object o, EventArgs e)
    {
        IList<long> selectedSales;
        using (var frm = new ProformaInvoiceChooser(DocumentChoiceType.DoNotDisplay))
        {
            if (frm.Run() != Gtk.ResponseType.Ok)
            {
                return;
            }
            selectedSales = frm.SelectedItemIds;
        }
        try { foreach (long sale in selectedSales) { mainForm.AddNewPage(new PageSix(sale)); } }
        catch (OperationNotFoundException) { }
    }

    /// <summary>
    /// The read-only flag is read through the Choose base type before the chooser is disposed. The
    /// same flag is then applied to every opened sales order page.
    /// </summary>
    private void OpenSalesOrders(object o, EventArgs e)
    {
        IList<long> ids;
        bool readOnlyView;
        using (var frm = new SalesOrderChooser(DocumentChoiceType.DoNotDisplay))
        {
            if (frm.Run() != Gtk.ResponseType.Ok)
            {
                return;
            }
            ids = frm.SelectedItemIds;
            readOnlyView = ((Warehouse.Presentation.Dialogs.Choose)frm).ReadOnlyView;
        }
        try { foreach (long id in ids) { mainForm.AddNewPage(new SalesOrderPage(id).SetReadOnly(readOnlyView)); } }
        catch (OperationNotFoundException) { }
    }

    private void OpenWarrantyCard(object o, EventArgs e)
    {
        using (var frm = new WarrantyCardChooseDialog(DocumentChoiceType.DoNotDisplay))
        {
            if (frm.Run() == Gtk.ResponseType.Ok)
            {
                try { mainForm.AddNewPage(new WarrantyCardPage(frm.SelectedItemId)); }
                catch (OperationNotFoundException) { }
            }
        }
    }

    /// <summary>
    /// Only ids of zero or more open a page, even when the chooser returns Ok.
    /// </summary>
    private void OpenCrmActivity(object o, EventArgs e)
    {
        using (var frm = new CrmActivityChooser(DocumentChoiceType.DoNotDisplay))
        {
            if (frm.Run() == Gtk.ResponseType.Ok && frm.SelectedItemId >= 0)
            {
                try { mainForm.AddNewPage(new CrmActivityPage(frm.SelectedItemId)); }
                catch (OperationNotFoundException) { }
            }
        }
    }

    /// <summary>
    /// Unregisters every form from the previous call, then registers one form per distinct
    /// non-empty template name. If two documents share a template name, only the first one is
    /// registered. Listeners are notified once at the end.
    /// </summary>
    private static void RegisterAddonForms()
    {
        foreach (var name in itemNames)
        {
            ComponentHelper.UnregisterAddonForm(name);
        }
        itemNames.Clear();

        foreach (var doc in CrmActivityTypeManager.GetAllDocuments())
        {
            if (!string.IsNullOrEmpty(doc.TemplateName) && !itemNames.Contains(doc.TemplateName))
            {
                ComponentHelper.RegisterAddonForm(CrmActivityDynamicFormProvider.Create(doc, null));
                itemNames.Add(doc.TemplateName);
            }
        }
        ComponentHelper.NotifyAddonFormsChanged();
    }

    /// <summary>
    /// Clears the CRM category submenu and refills it. It adds one item per activity type, then a
    /// separator, then the management entry. If the form or the menu path is missing, it returns
    /// without changes.
    /// </summary>
    private void RebuildActivityMenu()
    {
        if (mainForm == null)
        {
            return;
        }
        var os = PresentationDomain.OSIntegration;
        const string menuPath = "FrmMain/Menu/Maintenance/CrmCategory";
        var baseItem = mainForm.MainMenu.FindMenuItem(menuPath, true);
        if (baseItem == null)
        {
            return;
        }
        baseItem.SubItems.Clear();

        foreach (var type in CrmActivityTypeManager.GetAll())
        {
            // Each handler gets its own copy of the type. Every item opens a page for its own
            // activity type, and the item name combines WindowNamePrefix with the type id.
            var localType = type;
            baseItem.SubItems.Add(os.CreateMenuItem(CrmActivityDynamicFormProvider.WindowNamePrefix + localType.Id, () => localType.Name).SetImage("stock_report-template").OnActivated((_, __) =>
            {
                mainForm.AddNewPage(new CrmActivityPage(localType));
            }), true);
        }

        baseItem.SubItems.Add(os.CreateSeparator(string.Empty));
        baseItem.SubItems.Add(os.CreateMenuItem("Manage CRM Types", () => Warehouse.Presentation.GettextCatalog.GetString("Manage CRM Types")).SetImage("default.settings").OnActivated((_, __) =>
        {
            using (var dlg = new CrmActivityTypeChooser())
            {
                dlg.Run();
            }
            // The submenu is rebuilt after the management dialog closes. Added, renamed or removed
            // types then show up straight away.
            RebuildActivityMenu();
        }), true);

        // Restrictions are applied for the logged-in user's id after the items are built.
        // Shortcuts are refreshed last so they cover the new items.
        long restriction = BusinessDomain.LoggedInUser.Id;
        baseItem.ApplyRestriction(restriction);

        mainForm.RefreshMenuShortcuts();
    }

    /// <summary>
    /// Opens a PriceChangePage for each chosen id. A missing operation stops the rest of the loop.
    /// </summary>
    private void OpenPriceChanges(object o, EventArgs e)
    {
        IList<long> selectedItemIds;
        using (var frm = new PriceChangeChooser(DocumentChoiceType.DoNotDisplay))
        {
            if (frm.Run() != Gtk.ResponseType.Ok)
            {
                return;
            }
            selectedItemIds = frm.SelectedItemIds;
        }
        try { foreach (var id in selectedItemIds) { mainForm.AddNewPage(new PriceChangePage(id)); } }
        catch (OperationNotFoundException) { }
    }

    /// <summary>
    /// Opens a BookingPage for each chosen id. It uses the same early stop on
    /// OperationNotFoundException as the other loops.
    /// </summary>
    private void OpenBookings(object o, EventArgs e)
    {
        IList<long> selectedItemIds;
        using (var frm = new BookingChooseDialog(DocumentChoiceType.DoNotDisplay))
        {
            if (frm.Run() != Gtk.ResponseType.Ok)
            {
                return;
            }
            selectedItemIds = frm.SelectedItemIds;
        }
        try { foreach (var id in selectedItemIds) { mainForm.AddNewPage(new BookingPage(id)); } }
        catch (OperationNotFoundException) { }
    }
}
