/*
 * Adds entries to the main window's menu, the user restriction tree and the reports tree for
 * creating, editing and printing many document kinds, plus setup, maintenance and report items.
 * Initialize does all of it in one pass. The first item of each group is placed with InsertAfter
 * next to an item already in the menu, and each later item next to the Name of the item created
 * just before it, so the order of calls fixes the final menu order. Most entries get a restriction
 * node, and report entries also get a ReportEntryNode keyed by the same Name. Handlers run later,
 * on activation, and reach the window through the mainForm field set first. Several groups exist
 * only when CrmActivityTypeManager.EnableCrmActivities is true, and the anchors after them fall
 * back when they are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Reporting;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Document = Warehouse.Business.Documents.Document;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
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
using Warehouse.Presentation.Workflow;

internal sealed partial class AdvancedOperationsMainMenuLauncher : IMenuLauncher
{
    /// <summary>
    /// Builds everything in one call. Anchor items named by resolver keys must already be in the
    /// menu and restriction tree when it runs, because InsertAfter, InsertBefore and FindNode look
    /// them up by name. Each call adds fresh event subscriptions with +=, so running Initialize
    /// twice would subscribe the DatabaseConnected, Shown, RestrictionsReloaded and
    /// WorkflowManagerCreated handlers twice.
    /// </summary>
    public void Initialize(FrmMain o)
    {
        // Stored before anything else because the handlers created below read this.mainForm when
        // they fire, not the parameter o. The parameter itself is used again only at the end, to
        // hook Window.Shown and RestrictionsReloaded.
        this.mainForm = o;
        // Local aliases for the integration object that builds menu items and for the tree that
        // holds per-item user restrictions. Both are used throughout the method.
        OSIntegration instance = PresentationDomain.OSIntegration;
        RestrictionTree restrictionTree = BusinessDomain.RestrictionTree;
        // Reused for each group. It is reassigned whenever a new parent node is looked up, so
        // every Children.Add goes to the node most recently assigned, never to an earlier group.
        RestrictionNode restrictionNode;

        // The first new item is anchored to an item that must already be in the menu. Each
        // following top-level item is then anchored to the Name of the item created just before
        // it, so the items keep their creation order.
        MenuItemBase newWasteItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291006869), DelegateCache.Instance.GetText1).SetLocalImage(StringResolver.ResolveString(-1290975260)).OnActivated(new EventHandler(this.OpenPageOne));
        this.mainForm.MainMenu.InsertAfter(StringResolver.ResolveString(-1291006858), newWasteItem, true);

        // The handler is an inline delegate, so each activation builds a fresh BlankDocumentPage.
        // Every page opener in this method passes false as the second AddNewPage argument.
        MenuItemBase newWriteOffItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291006884), DelegateCache.Instance.GetText2).SetLocalImage(StringResolver.ResolveString(-1290976244)).OnActivated(delegate(object sender, EventArgs args)
        {
            this.mainForm.AddNewPage(new BlankDocumentPage(), false);
        });
        this.mainForm.MainMenu.InsertAfter(newWasteItem.Name, newWriteOffItem, true);
        // Unlike its neighbours, this item uses SetImage instead of SetLocalImage, and it carries
        // a search provider, as several later items do.
        MenuItemBase newReturnItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291006550), DelegateCache.Instance.GetText3).SetImage(StringResolver.ResolveString(-1290948276)).OnActivated(new EventHandler(this.OnNewSaleActivated)).SetSearchProvider(new PartnerSearchProvider3());

        // An item's Name is only available after the item is created, which is why each item is
        // created before the next one is inserted after it.
        this.mainForm.MainMenu.InsertAfter(newWriteOffItem.Name, newReturnItem, true);
        MenuItemBase newPurchaseReturnItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291006538), DelegateCache.Instance.GetText4).SetLocalImage(StringResolver.ResolveString(-1290947044)).OnActivated(delegate(object sender, EventArgs args)
        {
            // When CheckPurchasePricesDisabled returns true, the activation does nothing. The same
            // check guards the edit entry for purchase orders and the print entry for purchase
            // returns further down.
            if (!PresentationDomain.CheckPurchasePricesDisabled())
            {
                this.mainForm.AddNewPage(new PurchaseReturnPage(), false);
            }
        }).SetSearchProvider(new PartnerSearchProvider2());
        this.mainForm.MainMenu.InsertAfter(newReturnItem.Name, newPurchaseReturnItem, true);
        // A submenu holder with a caption but no handler. Its entries are added to SubItems only
        // after the holder has been placed in the main menu.
        MenuItemBase newDebitCreditNotesMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291006566), DelegateCache.Instance.GetText5);
        // Placed after newPurchaseReturnItem. A separator inserted later with the same anchor ends
        // up just ahead of this submenu.
        this.mainForm.MainMenu.InsertAfter(newPurchaseReturnItem.Name, newDebitCreditNotesMenu, true);
        // Here SetSearchProvider is chained on the created item before it is passed to
        // SubItems.Add. Some later entries chain it on the value that Add returns instead.
        newDebitCreditNotesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291006491), DelegateCache.Instance.GetText6).SetLocalImage(StringResolver.ResolveString(-1290950944)).OnActivated(new EventHandler(this.OpenPageTwo)).SetSearchProvider(new PartnerSearchProvider4()), true);
        newDebitCreditNotesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291006516), DelegateCache.Instance.GetText7).SetLocalImage(StringResolver.ResolveString(-1290954188)).OnActivated(new EventHandler(this.OpenPageThree)).SetSearchProvider(new StockSearchProvider()), true);
        // This entry and the next have no search provider, unlike the two entries above them.
        newDebitCreditNotesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291006508), DelegateCache.Instance.GetText8).SetLocalImage(StringResolver.ResolveString(-1290950944)).OnActivated(new EventHandler(this.ProcessPurchases)), true);
        newDebitCreditNotesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291006662), DelegateCache.Instance.GetText9).SetLocalImage(StringResolver.ResolveString(-1290954188)).OnActivated(new EventHandler(this.ProcessPurchaseReturns)), true);
        // Separators inside a submenu are added with the one-argument Add, without the boolean
        // that regular entries pass.
        newDebitCreditNotesMenu.SubItems.Add(instance.CreateSeparator(string.Empty));
        newDebitCreditNotesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290950982), DelegateCache.Instance.GetText10).SetLocalImage(StringResolver.ResolveString(-1290950944)).OnActivated(new EventHandler(this.OpenDocumentChooser)), true);
        // The caption is given as an inline lambda over Translator.GetString instead of a cached
        // getter. Either way it is a delegate, so the text is produced only when the menu calls
        // it.
        newDebitCreditNotesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290954036), () => Translator.GetString(StringResolver.ResolveString(-1290978854))).SetLocalImage(StringResolver.ResolveString(-1290954188)).OnActivated(delegate(object sender, EventArgs args)
        {
            // The chooser opens in Annul mode and is only run. The result of Run is not inspected,
            // so any work on the chosen notes happens inside the dialog itself.
            using (CreditNoteChooser creditNoteChooser = new CreditNoteChooser(DocumentChoiceType.Annul))
            {
                creditNoteChooser.Run();
            }
        }), true);
        // Handlers taken from DelegateCache.Instance are shared delegate targets held outside this
        // launcher, not methods of it.
        newDebitCreditNotesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291006695), DelegateCache.Instance.GetText11).SetLocalImage(StringResolver.ResolveString(-1290950944)).OnActivated(new EventHandler(DelegateCache.Instance.OpenFirstDialog)), true);
        newDebitCreditNotesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291006604), () => Translator.GetString(StringResolver.ResolveString(-1290979048))).SetLocalImage(StringResolver.ResolveString(-1290954188)).OnActivated(new EventHandler(DelegateCache.Instance.OpenSecondDialog)), true);
        // Inserted after the same anchor as newDebitCreditNotesMenu, so it lands between
        // newPurchaseReturnItem and that submenu. Separators pass false as the last InsertAfter
        // argument, where items pass true.
        this.mainForm.MainMenu.InsertAfter(newPurchaseReturnItem.Name, instance.CreateSeparator(string.Empty), false);
        // Continues the chain: this submenu follows newDebitCreditNotesMenu.
        MenuItemBase newInvoicesMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291006640), DelegateCache.Instance.GetText12);
        this.mainForm.MainMenu.InsertAfter(newDebitCreditNotesMenu.Name, newInvoicesMenu, true);
        // This entry sets both a menu image and a separate toolbar image.
        newInvoicesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290992141), DelegateCache.Instance.GetText13).SetImage(StringResolver.ResolveString(-1290952827)).SetToolbarLocalImage(StringResolver.ResolveString(-1290952101)).OnActivated(new EventHandler(this.ProcessSalesInvoices)), true);
        newInvoicesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291007299), DelegateCache.Instance.GetText14).SetLocalImage(StringResolver.ResolveString(-1290944587)).OnActivated(new EventHandler(this.ProcessSalesOrders)), true);
        newInvoicesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291007333), DelegateCache.Instance.GetText15).SetLocalImage(StringResolver.ResolveString(-1290956386)).OnActivated(delegate(object sender, EventArgs args)
        {
            // PrintSalesInvoice receives a factory rather than a selection. The factory opens a
            // BookingChoice and returns null when the user does not confirm. Otherwise it wraps
            // the selected bookings together with the result of IsWarningAccepted, reading both
            // before the using block disposes the dialog.
            BookingOperationPage.PrintSalesInvoice(() =>
            {
                using (BookingChoice bookingChoice = new BookingChoice(DocumentChoiceType.CreateChildDocument, null, null, null))
                {
                    ((Gtk.Window)bookingChoice.DialogControl).Title = Translator.GetString(StringResolver.ResolveString(-1291006831));
                    // Any response other than Ok, including closing the window, makes the factory
                    // return null.
                    if (bookingChoice.Run() != Gtk.ResponseType.Ok)
                    {
                        return null;
                    }
                    // IsWarningAccepted is called while the dialog still exists, inside the using
                    // block, together with SelectedItems.
                    return new ObjectsContainer<IList<Booking>, bool>(bookingChoice.SelectedItems, bookingChoice.IsWarningAccepted());
                }
            });
        }), true);
        newInvoicesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290990627), DelegateCache.Instance.GetText16).SetImage(StringResolver.ResolveString(-1291007242)).OnActivated(delegate(object sender, EventArgs args)
        {
            // The loop lets the user go back to the purchase chooser after declining the warning
            // about existing child documents. purchases keeps the selection from the last pass for
            // the InvoiceDialog.
            bool chooseAgain;
            IList<Purchase> purchases;
            do
            {
                // Reset on each pass, so only a warning declined in the current pass repeats the
                // loop.
                chooseAgain = false;
                using (ChoosePurchase choosePurchase = new ChoosePurchase(DocumentChoiceType.CreateChildDocument))
                {
                    ((Gtk.Window)choosePurchase.DialogControl).Title = Translator.GetString(StringResolver.ResolveString(-1291000290));
                    // Cancelling the chooser leaves the whole handler, and no invoice dialog
                    // opens.
                    if (choosePurchase.Run() != Gtk.ResponseType.Ok)
                    {
                        return;
                    }
                    // SelectedItems is read inside the using block, before the chooser is
                    // disposed.
                    purchases = choosePurchase.SelectedItems;
                }
                // An Ok with nothing selected also ends the handler, so InvoiceDialog is never
                // given an empty array.
                if (purchases.Count == 0)
                {
                    return;
                }
                // Any calls GetAllChildDocuments(true) on one purchase after another and stops at
                // the first with at least one child. For example, with three purchases where the
                // second already has a child document, the third is never checked and the warning
                // is shown.
                if (purchases.Any(purchase => purchase.GetAllChildDocuments(true).Count > 0))
                {
                    // The confirmation shows an icon loaded from local images. Ok goes ahead with
                    // the same selection. Any other response sets chooseAgain and reopens the
                    // chooser.
                    using (MessageOkCancel messageOkCancel = new MessageOkCancel(Translator.GetString(StringResolver.ResolveString(-1290969785)), string.Empty, Translator.GetString(StringResolver.ResolveString(-1291000144)), StringResolver.ResolveString(-1290936915)))
                    {
                        ((Gtk.Window)messageOkCancel.DialogControl).Icon = FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290952101)).Pixbuf;
                        if (messageOkCancel.Run() != Gtk.ResponseType.Ok)
                        {
                            chooseAgain = true;
                        }
                    }
                }
            }
            while (chooseAgain);
            // Reached only with a non-empty selection that either had no child documents or whose
            // warning was accepted. ToArray passes the dialog an array built from the list.
            using (InvoiceDialog invoiceDialog = new InvoiceDialog(purchases.ToArray()))
            {
                // The result of Run is ignored, so the handler ends when the dialog closes.
                invoiceDialog.Run();
            }
        }), true);
        newInvoicesMenu.SubItems.Add(instance.CreateSeparator(string.Empty));
        newInvoicesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290952502), DelegateCache.Instance.GetText17).SetLocalImage(StringResolver.ResolveString(-1290952101)).OnActivated(new EventHandler(DelegateCache.Instance.OpenThirdDialog)), true);
        newInvoicesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290947706), DelegateCache.Instance.GetText18).SetLocalImage(StringResolver.ResolveString(-1290952101)).OnActivated(delegate(object sender, EventArgs args)
        {
            // Opened in Annul mode. As with the credit note annul entry above, the result of Run
            // is not used here.
            using (InvoiceChoiceDialog2 invoiceChoiceDialog = new InvoiceChoiceDialog2(DocumentChoiceType.Annul))
            {
                invoiceChoiceDialog.Run();
            }
        }), true);
        // Every FindNode call in this method comes after the matching InsertAfter or SubItems.Add.
        // The children added here have their own keys and no menu entries of their own in this
        // method.
        restrictionNode = restrictionTree.FindNode(newInvoicesMenu.Name);
        // Node captions are delegates, either inline Translator.GetString lambdas or cached
        // getters, so the text is produced whenever the tree calls them, not now.
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1290969498), () => Translator.GetString(StringResolver.ResolveString(-1291008500))));
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1290969531), DelegateCache.Instance.GetText19));
        // The handler is attached through the Activated event with +=, instead of the fluent
        // OnActivated used elsewhere.
        MenuItemBase cashbookItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291007271), DelegateCache.Instance.GetText20).SetImage(StringResolver.ResolveString(-1291007454));
        cashbookItem.Activated += this.OpenPageFour;
        // Continues the chain after newInvoicesMenu.
        this.mainForm.MainMenu.InsertAfter(newInvoicesMenu.Name, cashbookItem, true);
        // RestrictByDefaultFor receives a one-element array whose only element is the default
        // value of BaseUserLevel, as in most calls below. It returns the node, which then takes
        // child nodes.
        restrictionNode = restrictionTree.FindNode(cashbookItem.Name).RestrictByDefaultFor(new BaseUserLevel[1]);
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291007483), DelegateCache.Instance.GetText21));
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291007388), DelegateCache.Instance.GetText22));
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291007420), DelegateCache.Instance.GetText23));
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291007066), DelegateCache.Instance.GetText24));
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291007102), () => Translator.GetString(StringResolver.ResolveString(-1291008091))));
        // This item has both a local image and a big toolbar image.
        MenuItemBase saleOverviewItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291006984), DelegateCache.Instance.GetText25).SetLocalImage(StringResolver.ResolveString(-1291007033)).SetBigToolbarLocalImage(StringResolver.ResolveString(-1291007224));
        saleOverviewItem.Activated += delegate(object sender, EventArgs args)
        {
            this.mainForm.AddNewPage(new SaleOverviewPage(), false);
        };

        // Continues the chain after cashbookItem.
        this.mainForm.MainMenu.InsertAfter(cashbookItem.Name, saleOverviewItem, true);

        // Same pattern as for cashbookItem: a one-element default restriction, then two child
        // nodes.
        restrictionNode = restrictionTree.FindNode(saleOverviewItem.Name).RestrictByDefaultFor(new BaseUserLevel[1]);
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291007119), DelegateCache.Instance.GetText26));
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291007145), DelegateCache.Instance.GetText27));
        MenuItemBase newConsignmentsMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291007817), DelegateCache.Instance.GetText28);
        // Continues the chain after saleOverviewItem.
        this.mainForm.MainMenu.InsertAfter(saleOverviewItem.Name, newConsignmentsMenu, true);
        newConsignmentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291007847), () => Translator.GetString(StringResolver.ResolveString(-1291008109))).SetLocalImage(StringResolver.ResolveString(-1290952918)).OnActivated(new EventHandler(this.OpenPageFive)), true);
        newConsignmentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291007745), DelegateCache.Instance.GetText29).SetLocalImage(StringResolver.ResolveString(-1290965549)).OnActivated(delegate(object sender, EventArgs args)
        {
            using (ConsignmentChooser consignmentChooser = new ConsignmentChooser(DocumentChoiceType.Choose, false))
            {
                if (consignmentChooser.Run() == Gtk.ResponseType.Ok)
                {
                    // LoadDetails is called only on SelectedItem, while the whole SelectedItems
                    // list is handed to OpenOperationPage. Both consignment entries open the same
                    // chooser and differ only in the OperationType they pass.
                    consignmentChooser.SelectedItem.LoadDetails(false, null);
                    // The boolean flags here are false, false, true, true, while the warranty card
                    // entry below passes false, true, true, false. What they control is decided
                    // inside OperationPageFactory.
                    OperationPageFactory.OpenOperationPage(consignmentChooser.SelectedItems, OperationType.ConsignmentSale, OperationDetailsType.Source, OperationDetailsType.Source, false, false, true, true);
                }
            }
        }), true);
        newConsignmentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291007781), DelegateCache.Instance.GetText30).SetLocalImage(StringResolver.ResolveString(-1290953642)).OnActivated(delegate(object sender, EventArgs args)
        {
            using (ConsignmentChooser consignmentChooser = new ConsignmentChooser(DocumentChoiceType.Choose, false))
            {
                if (consignmentChooser.Run() == Gtk.ResponseType.Ok)
                {
                    consignmentChooser.SelectedItem.LoadDetails(false, null);
                    // Identical to the entry above except for OperationType.ConsignmentReturn.
                    OperationPageFactory.OpenOperationPage(consignmentChooser.SelectedItems, OperationType.ConsignmentReturn, OperationDetailsType.Source, OperationDetailsType.Source, false, false, true, true);
                }
            }
        }), true);
        MenuItemBase newDocumentsMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291007941), DelegateCache.Instance.GetText31);
        // Continues the chain after newConsignmentsMenu.
        this.mainForm.MainMenu.InsertAfter(newConsignmentsMenu.Name, newDocumentsMenu, true);
        // Here SetSearchProvider is chained on the result of SubItems.Add, not on the created
        // item.
        newDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291007997), DelegateCache.Instance.GetText32).SetLocalImage(StringResolver.ResolveString(-1290949272)).OnActivated(new EventHandler(this.OpenPageSix)), true).SetSearchProvider(new ProformaSearchProvider());
        newDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291007901), DelegateCache.Instance.GetText33).SetLocalImage(StringResolver.ResolveString(-1290949113)).OnActivated(delegate(object sender, EventArgs args)
        {
            // Uses the parameterless OfferOperationPage constructor. The edit entry below passes
            // an id instead.
            this.mainForm.AddNewPage(new OfferOperationPage(), false);
        }), true).SetSearchProvider(new PartnerSearchProvider6());
        newDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291007935), () => Translator.GetString(StringResolver.ResolveString(-1291008231))).SetLocalImage(StringResolver.ResolveString(-1290944587)).OnActivated(new EventHandler(this.OpenPageSeven)), true).SetSearchProvider(new PartnerSearchProvider5());
        newDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291007577), DelegateCache.Instance.GetText34).SetLocalImage(StringResolver.ResolveString(-1290950220)).OnActivated(new EventHandler(this.OpenNewPurchase)), true).SetSearchProvider(new PartnerSearchProvider());
        newDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291007609), DelegateCache.Instance.GetText35).SetLocalImage(StringResolver.ResolveString(-1290946188)).OnActivated(delegate(object sender, EventArgs args)
        {
            // Passes OperationType.Any where the consignment print entry passes
            // OperationType.ConsignmentSale.
            using (ChooseSale chooseSale = new ChooseSale(DocumentChoiceType.Choose, OperationType.Any))
            {
                if (chooseSale.Run() == Gtk.ResponseType.Ok)
                {
                    // Follows the same sequence as the consignment entries, loading details on
                    // SelectedItem and then opening a page for SelectedItems, here with
                    // OperationType.WarrantyCard.
                    chooseSale.SelectedItem.LoadDetails(false, null);
                    OperationPageFactory.OpenOperationPage(chooseSale.SelectedItems, OperationType.WarrantyCard, OperationDetailsType.Source, OperationDetailsType.Source, false, true, true, false);
                }
            }
        }), true);
        newDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291007519), () => Translator.GetString(StringResolver.ResolveString(-1291008164))).SetLocalImage(StringResolver.ResolveString(-1290949680)).OnActivated(new EventHandler(this.OpenPageEight)), true);
        newDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291007549), DelegateCache.Instance.GetText36).SetLocalImage(StringResolver.ResolveString(-1290949454)).OnActivated(new EventHandler(this.OpenPageNine)), true);
        newDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291007681), DelegateCache.Instance.GetText37).SetLocalImage(StringResolver.ResolveString(-1291007722)).SetBigToolbarLocalImage(StringResolver.ResolveString(-1291007659)).OnActivated(new EventHandler(this.OpenPageTen)), true);
        // Stays null when CRM activities are turned off, and the next group then anchors to
        // newDocumentsMenu instead.
        MenuItemBase crmActivitiesMenu = null;
        // Read once, when Initialize runs. The CRM submenu, its restriction nodes and the
        // DatabaseConnected and DocumentTemplatesChanged subscriptions exist only if the flag was
        // true at that moment.
        if (CrmActivityTypeManager.EnableCrmActivities)
        {
            // Created and inserted only inside this branch, so crmActivitiesMenu stays null
            // otherwise.
            crmActivitiesMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291004268), () => Translator.GetString(StringResolver.ResolveString(-1291008890)));
            this.mainForm.MainMenu.InsertAfter(newDocumentsMenu.Name, crmActivitiesMenu, true);
            // This is the only entry added to the CRM submenu in this method.
            crmActivitiesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291004161), DelegateCache.Instance.GetText38).SetImage(StringResolver.ResolveString(-1290935490)).OnActivated(new EventHandler(this.ShowDialogAndRefresh)), true);
            // Found by the same resolver key that created the entry just added, so these
            // restriction children belong to that entry.
            RestrictionNode activityTypesRestrictionNode = restrictionTree.FindNode(StringResolver.ResolveString(-1291004161)).RestrictByDefaultFor(new BaseUserLevel[1]);
            activityTypesRestrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1290950811), () => Translator.GetString(StringResolver.ResolveString(-1290939193), StringResolver.ResolveString(-1290951658))));
            activityTypesRestrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1290950817), DelegateCache.Instance.GetText39));
            activityTypesRestrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1290951502), DelegateCache.Instance.GetText40));
            activityTypesRestrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1290951449), () => Translator.GetString(StringResolver.ResolveString(-1291008771))));
            activityTypesRestrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1290951468), DelegateCache.Instance.GetText41));
            // Subscribed once per Initialize. On every later database connection the activity menu
            // is rebuilt first, and the add-on forms are registered after it.
            BusinessDomain.DatabaseConnected += delegate(object sender, DatabaseConnectedArgs args)
            {
                this.RebuildActivityMenu();
                RegisterAddonForms();
            };
            // DocumentTemplatesChanged is routed to a cached handler, not to a method of this
            // launcher.
            CrmActivityTypeManager.DocumentTemplatesChanged += new EventHandler(DelegateCache.Instance.RunCommand1);
        }
        MenuItemBase bookingsMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291004197), () => Translator.GetString(StringResolver.ResolveString(-1290941362)));
        // Whichever anchor is picked, bookingsMenu ends up after newDocumentsMenu, with the CRM
        // submenu between them when it was created.
        this.mainForm.MainMenu.InsertAfter((crmActivitiesMenu != null) ? crmActivitiesMenu.Name : newDocumentsMenu.Name, bookingsMenu, true);
        // The key of this first bookings entry is used again by the restriction handler near the
        // end, to find this entry in the menu and toolbar.
        bookingsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290944196), DelegateCache.Instance.GetText42).SetLocalImage(StringResolver.ResolveString(-1290956386)).OnActivated(new EventHandler(this.OpenPageEleven)), true);
        restrictionNode = restrictionTree.FindNode(StringResolver.ResolveString(-1290944196));
        // This child is restricted by default for three named levels, Operator, Manager and
        // Administrator, instead of the one-element default array used elsewhere.
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291004384), () => Translator.GetString(StringResolver.ResolveString(-1291008825))).RestrictByDefaultFor(new BaseUserLevel[] { BaseUserLevel.Operator, BaseUserLevel.Manager, BaseUserLevel.Administrator }));
        bookingsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291004389), () => Translator.GetString(StringResolver.ResolveString(-1291008968))).SetLocalImage(StringResolver.ResolveString(-1290942455)).OnActivated(new EventHandler(this.OpenPageTwelve)), true);
        bookingsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291004296), DelegateCache.Instance.GetText43).SetLocalImage(StringResolver.ResolveString(-1291004328)).OnActivated(delegate(object sender, EventArgs args)
        {
            // Opens a new BookingPlanPage on each activation.
            this.mainForm.AddNewPage(new BookingPlanPage(), false);
        }), true);
        bookingsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291004029), DelegateCache.Instance.GetText44).SetLocalImage(StringResolver.ResolveString(-1291003908)).OnActivated(new EventHandler(this.OpenPageThirteen)), true);
        // Looked up by the key of the entry that opens BookingPlanPage, added just above.
        restrictionNode = restrictionTree.FindNode(StringResolver.ResolveString(-1291004296));
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291004128), DelegateCache.Instance.GetText45).RestrictByDefaultFor(new BaseUserLevel[1]));
        // The key of this item is used again by the restriction handler near the end.
        MenuItemBase openWorkingDaysItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291004130), () => Translator.GetString(StringResolver.ResolveString(-1291008952))).SetLocalImage(StringResolver.ResolveString(-1291004057));
        openWorkingDaysItem.Activated += this.OpenPageFourteen;
        // Anchored to an existing key rather than to the chain above, so it starts a separate
        // chain.
        this.mainForm.MainMenu.InsertAfter(StringResolver.ResolveString(-1291004758), openWorkingDaysItem, true);
        restrictionNode = restrictionTree.FindNode(openWorkingDaysItem.Name);
        // These three children get no default restriction, unlike the transformation children
        // below.
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291004747), DelegateCache.Instance.GetText46));
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291004774), DelegateCache.Instance.GetText47));
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291004673), DelegateCache.Instance.GetText48));
        MenuItemBase transformationItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291004708), () => Translator.GetString(StringResolver.ResolveString(-1291008535))).SetLocalImage(StringResolver.ResolveString(-1290948366));
        transformationItem.Activated += this.ProcessOperations;
        string anchor;
        // FindMenuItem is used as an existence test, and null means the item is missing. In that
        // case the anchor falls back to bookingsMenu.Name, so transformationItem always has an
        // anchor created in this run or found in the menu.
        if (this.mainForm.MainMenu.FindMenuItem(StringResolver.ResolveString(-1291004890), true) != null)
        {
            anchor = StringResolver.ResolveString(-1291004890);
        }
        else
        {
            anchor = bookingsMenu.Name;
        }
        this.mainForm.MainMenu.InsertAfter(anchor, transformationItem, true);
        restrictionNode = restrictionTree.FindNode(transformationItem.Name);
        // All five transformation children share the one-element default restriction.
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291004915), DelegateCache.Instance.GetText49).RestrictByDefaultFor(new BaseUserLevel[1]));
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291004819), DelegateCache.Instance.GetText50).RestrictByDefaultFor(new BaseUserLevel[1]));
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291004814), DelegateCache.Instance.GetText51).RestrictByDefaultFor(new BaseUserLevel[1]));
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291004499), () => Translator.GetString(StringResolver.ResolveString(-1291008643))).RestrictByDefaultFor(new BaseUserLevel[1]));
        restrictionNode.Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291004538), DelegateCache.Instance.GetText52).RestrictByDefaultFor(new BaseUserLevel[1]));
        // Adds a top-level restriction node after an existing node. No menu item for it is created
        // in this method.
        restrictionTree.InsertAfter(StringResolver.ResolveString(-1291004448), new RestrictionNode[]
        {
            new RestrictionNode(StringResolver.ResolveString(-1290990238), DelegateCache.Instance.GetText53).RestrictByDefaultFor(new BaseUserLevel[1])
        });
        // The first edit entry, anchored to an existing key. The following edit entries chain
        // after it one by one.
        MenuItemBase editWasteItem = instance.CreateMenuItem(StringResolver.ResolveString(-1290975305), DelegateCache.Instance.GetText54).SetLocalImage(StringResolver.ResolveString(-1290975260)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(delegate(object sender, EventArgs args)
        {
            List<long> selectedItemIds;
            // The ids are read inside the using block, so the chooser is closed and disposed
            // before any page opens.
            using (WasteChoiceDialog wasteChoiceDialog = new WasteChoiceDialog(DocumentChoiceType.Edit))
            {
                // Anything but Ok ends the handler without opening pages.
                if (wasteChoiceDialog.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
                selectedItemIds = wasteChoiceDialog.SelectedItemIds;
            }
            try
            {
                foreach (long id in selectedItemIds)
                {
                    // One OperationEditPage is opened per selected id, and all of them sit inside
                    // one try. The first OperationNotFoundException therefore ends the loop
                    // without any message. For ids 5, 7 and 9 where 7 is missing, the page for 5
                    // stays open and 9 is never tried.
                    this.mainForm.AddNewPage(new OperationEditPage(id), false);
                }
            }
            catch (OperationNotFoundException)
            {
            }
        }).SetSearchProvider(new WasteSearchProvider2());
        this.mainForm.MainMenu.InsertAfter(StringResolver.ResolveString(-1291004466), editWasteItem, true);
        // The child node key is the item's Name followed by the same resolver suffix that every
        // edit entry's child uses.
        restrictionTree.FindNode(editWasteItem.Name).Children.Add(new RestrictionNode(editWasteItem.Name + StringResolver.ResolveString(-1291004464), DelegateCache.Instance.GetText55).RestrictByDefaultFor(new BaseUserLevel[1]));
        MenuItemBase editWriteOffsItem = instance.CreateMenuItem(StringResolver.ResolveString(-1290976056), () => Translator.GetString(StringResolver.ResolveString(-1291009287))).SetLocalImage(StringResolver.ResolveString(-1290976244)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(new EventHandler(this.OpenWriteOffs)).SetSearchProvider(new WriteOffSearchProvider());
        // Continues the edit chain after editWasteItem.
        this.mainForm.MainMenu.InsertAfter(editWasteItem.Name, editWriteOffsItem, true);
        restrictionTree.FindNode(editWriteOffsItem.Name).Children.Add(new RestrictionNode(editWriteOffsItem.Name + StringResolver.ResolveString(-1291004464), DelegateCache.Instance.GetText56).RestrictByDefaultFor(new BaseUserLevel[1]));
        MenuItemBase editReturnsItem = instance.CreateMenuItem(StringResolver.ResolveString(-1290948323), DelegateCache.Instance.GetText57).SetImage(StringResolver.ResolveString(-1290948276)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(delegate(object sender, EventArgs args)
        {
            List<long> selectedItemIds;
            using (ReturnChoiceDialog returnChoiceDialog = new ReturnChoiceDialog(DocumentChoiceType.Edit))
            {
                if (returnChoiceDialog.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
                selectedItemIds = returnChoiceDialog.SelectedItemIds;
            }
            try
            {
                foreach (long id in selectedItemIds)
                {
                    // Same open-per-id loop as for waste. ReturnPage is built with a null second
                    // argument.
                    this.mainForm.AddNewPage(new ReturnPage(id, null), false);
                }
            }
            catch (OperationNotFoundException)
            {
            }
        }).SetSearchProvider(new ReturnSearchProvider2());
        // Continues the edit chain after editWriteOffsItem.
        this.mainForm.MainMenu.InsertAfter(editWriteOffsItem.Name, editReturnsItem, true);
        restrictionTree.FindNode(editReturnsItem.Name).Children.Add(new RestrictionNode(editReturnsItem.Name + StringResolver.ResolveString(-1291004464), () => Translator.GetString(StringResolver.ResolveString(-1291008782))).RestrictByDefaultFor(new BaseUserLevel[1]));
        MenuItemBase editPurchaseReturnsItem = instance.CreateMenuItem(StringResolver.ResolveString(-1290946851), DelegateCache.Instance.GetText58).SetLocalImage(StringResolver.ResolveString(-1290947044)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(new EventHandler(this.OpenPurchaseReturns)).SetSearchProvider(new PurchaseReturnSearchProvider());
        this.mainForm.MainMenu.InsertAfter(editReturnsItem.Name, editPurchaseReturnsItem, true);
        restrictionTree.FindNode(editPurchaseReturnsItem.Name).Children.Add(new RestrictionNode(editPurchaseReturnsItem.Name + StringResolver.ResolveString(-1291004464), DelegateCache.Instance.GetText59).RestrictByDefaultFor(new BaseUserLevel[1]));
        MenuItemBase editInvoicesMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291004640), () => Translator.GetString(StringResolver.ResolveString(-1290978956)));
        // Continues the edit chain after editPurchaseReturnsItem.
        this.mainForm.MainMenu.InsertAfter(editPurchaseReturnsItem.Name, editInvoicesMenu, true);
        editInvoicesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290952467), DelegateCache.Instance.GetText60).SetLocalImage(StringResolver.ResolveString(-1290952101)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(delegate(object sender, EventArgs args)
        {
            using (InvoiceChoiceDialog invoiceChoiceDialog = new InvoiceChoiceDialog(DocumentChoiceType.Edit))
            {
                if (invoiceChoiceDialog.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
                // Only the first selected invoice is edited. FirstOrDefault yields null for an
                // empty list, and the handler then returns without opening anything.
                Invoice invoice = invoiceChoiceDialog.SelectedItems.FirstOrDefault();
                if (invoice == null)
                {
                    return;
                }
                // Nested inside the chooser's using block, so the chooser is disposed only after
                // InvoiceDialog closes, unlike the choose-then-open patterns above.
                using (InvoiceDialog invoiceDialog = new InvoiceDialog(invoice, true))
                {
                    invoiceDialog.Run();
                }
            }
        }), true);
        // The second invoice edit entry uses a cached handler instead of an inline one.
        editInvoicesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290948015), DelegateCache.Instance.GetText61).SetLocalImage(StringResolver.ResolveString(-1290952101)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(new EventHandler(DelegateCache.Instance.OpenInvoiceChooser)), true);
        // Inserted after editPurchaseReturnsItem, which also anchors editInvoicesMenu, so the separator ends
        // up between the two.
        this.mainForm.MainMenu.InsertAfter(editPurchaseReturnsItem.Name, instance.CreateSeparator(string.Empty), false);
        MenuItemBase editConsignmentsMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1290964023), DelegateCache.Instance.GetText62);
        // Continues the edit chain after editInvoicesMenu.
        this.mainForm.MainMenu.InsertAfter(editInvoicesMenu.Name, editConsignmentsMenu, true);
        editConsignmentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290952724), DelegateCache.Instance.GetText63).SetLocalImage(StringResolver.ResolveString(-1290952918)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(new EventHandler(this.OpenConsignment)), true);
        // Each consignment edit entry gets its restriction child right after it is added, found
        // through the entry's own key.
        restrictionTree.FindNode(StringResolver.ResolveString(-1290952724)).Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291004666), DelegateCache.Instance.GetText64).RestrictByDefaultFor(new BaseUserLevel[1]));
        editConsignmentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290964177), DelegateCache.Instance.GetText65).SetLocalImage(StringResolver.ResolveString(-1290965549)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(new EventHandler(this.OpenSale)), true);
        restrictionTree.FindNode(StringResolver.ResolveString(-1290964177)).Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291004551), DelegateCache.Instance.GetText66).RestrictByDefaultFor(new BaseUserLevel[1]));
        editConsignmentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290953724), () => Translator.GetString(StringResolver.ResolveString(-1291009442))).SetLocalImage(StringResolver.ResolveString(-1290953642)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(new EventHandler(this.OpenConsignmentReturn)), true);
        restrictionTree.FindNode(StringResolver.ResolveString(-1290953724)).Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291005270), DelegateCache.Instance.GetText67).RestrictByDefaultFor(new BaseUserLevel[1]));
        MenuItemBase editDocumentsMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291005286), DelegateCache.Instance.GetText68);
        this.mainForm.MainMenu.InsertAfter(editConsignmentsMenu.Name, editDocumentsMenu, true);
        // SetSearchProvider is again chained on the result of SubItems.Add.
        editDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290949338), DelegateCache.Instance.GetText69).SetLocalImage(StringResolver.ResolveString(-1290949272)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(new EventHandler(this.OpenProformaInvoices)), true).SetSearchProvider(new ProformaInvoiceSearchProvider());
        restrictionTree.FindNode(StringResolver.ResolveString(-1290949338)).Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291005187), DelegateCache.Instance.GetText70).RestrictByDefaultFor(new BaseUserLevel[1]));
        editDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290948911), DelegateCache.Instance.GetText71).SetLocalImage(StringResolver.ResolveString(-1290949113)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(delegate(object sender, EventArgs args)
        {
            List<long> selectedItemIds;
            using (OfferChooseDialog offerChooseDialog = new OfferChooseDialog(DocumentChoiceType.Edit))
            {
                if (offerChooseDialog.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
                selectedItemIds = offerChooseDialog.SelectedItemIds;
            }
            try
            {
                foreach (long id in selectedItemIds)
                {
                    // Uses the OfferOperationPage constructor that takes an id, opening one page
                    // per selected offer with the same stop-on-first-missing rule.
                    this.mainForm.AddNewPage(new OfferOperationPage(id), false);
                }
            }
            catch (OperationNotFoundException)
            {
            }
        }), true).SetSearchProvider(new OfferSearchProvider2());
        restrictionTree.FindNode(StringResolver.ResolveString(-1290948911)).Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291005224), DelegateCache.Instance.GetText72).RestrictByDefaultFor(new BaseUserLevel[1]));
        editDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290944950), () => Translator.GetString(StringResolver.ResolveString(-1291009125))).SetLocalImage(StringResolver.ResolveString(-1290944587)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(new EventHandler(this.OpenSalesOrders)), true).SetSearchProvider(new SalesOrderSearchProvider());
        restrictionTree.FindNode(StringResolver.ResolveString(-1290944950)).Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291005383), DelegateCache.Instance.GetText73).RestrictByDefaultFor(new BaseUserLevel[1]));
        editDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290950580), DelegateCache.Instance.GetText74).SetLocalImage(StringResolver.ResolveString(-1290950220)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(delegate(object sender, EventArgs args)
        {
            // The purchase-price check comes before the chooser, so the chooser is not shown at
            // all when the check returns true.
            if (PresentationDomain.CheckPurchasePricesDisabled())
            {
                return;
            }
            List<long> selectedItemIds;
            using (PurchaseOrderChooseDialog purchaseOrderChooseDialog = new PurchaseOrderChooseDialog(DocumentChoiceType.Edit))
            {
                if (purchaseOrderChooseDialog.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
                selectedItemIds = purchaseOrderChooseDialog.SelectedItemIds;
            }
            try
            {
                foreach (long id in selectedItemIds)
                {
                    // Same per-id loop. A missing purchase order ends it silently and leaves
                    // earlier pages open.
                    this.mainForm.AddNewPage(new PurchaseOrderPage(id), false);
                }
            }
            catch (OperationNotFoundException)
            {
            }
        }), true).SetSearchProvider(new PurchaseOrderSearchProvider());
        restrictionTree.FindNode(StringResolver.ResolveString(-1290950580)).Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291005414), () => Translator.GetString(StringResolver.ResolveString(-1291008782))).RestrictByDefaultFor(new BaseUserLevel[1]));
        editDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290946241), () => Translator.GetString(StringResolver.ResolveString(-1291009080))).SetLocalImage(StringResolver.ResolveString(-1290946188)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(new EventHandler(this.OpenWarrantyCard)), true).SetSearchProvider(new WarrantyCardSearchProvider2());
        restrictionTree.FindNode(StringResolver.ResolveString(-1290946241)).Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291005323), DelegateCache.Instance.GetText75).RestrictByDefaultFor(new BaseUserLevel[1]));
        editDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290949654), () => Translator.GetString(StringResolver.ResolveString(-1291009065))).SetLocalImage(StringResolver.ResolveString(-1290949680)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(delegate(object sender, EventArgs args)
        {
            List<long> selectedItemIds;
            // PromotionChooser takes two extra null arguments besides the choice type.
            using (PromotionChooser promotionChooser = new PromotionChooser(DocumentChoiceType.Edit, null, null))
            {
                if (promotionChooser.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
                selectedItemIds = promotionChooser.SelectedItemIds;
            }
            try
            {
                foreach (long id in selectedItemIds)
                {
                    // Same per-id loop, opening PromotionPage instances.
                    this.mainForm.AddNewPage(new PromotionPage(id), false);
                }
            }
            catch (OperationNotFoundException)
            {
            }
        }), true).SetSearchProvider(new PromotionSearchProvider2());
        restrictionTree.FindNode(StringResolver.ResolveString(-1290949654)).Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291005011), () => Translator.GetString(StringResolver.ResolveString(-1291008782))).RestrictByDefaultFor(new BaseUserLevel[1]));
        editDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290948792), DelegateCache.Instance.GetText76).SetLocalImage(StringResolver.ResolveString(-1290949454)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(new EventHandler(this.OpenPriceChanges)), true).SetSearchProvider(new PriceChangeSearchProvider2());
        restrictionTree.FindNode(StringResolver.ResolveString(-1290948792)).Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291005046), () => Translator.GetString(StringResolver.ResolveString(-1291008782))).RestrictByDefaultFor(new BaseUserLevel[1]));
        MenuItemBase editCrmActivitiesItem = null;
        // The CRM flag is read again, independently of the earlier check.
        if (CrmActivityTypeManager.EnableCrmActivities)
        {
            editCrmActivitiesItem = instance.CreateMenuItem(StringResolver.ResolveString(-1290954624), DelegateCache.Instance.GetText77).SetImage(StringResolver.ResolveString(-1290954357)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(new EventHandler(this.OpenCrmActivity)).SetSearchProvider(new CrmActivitySearchProvider2());
            this.mainForm.MainMenu.InsertAfter(editDocumentsMenu.Name, editCrmActivitiesItem, true);
        }
        MenuItemBase editBookingsMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291004959), DelegateCache.Instance.GetText78);
        // Same fallback as for bookingsMenu: the CRM edit item when present, otherwise
        // editDocumentsMenu.
        this.mainForm.MainMenu.InsertAfter((editCrmActivitiesItem != null) ? editCrmActivitiesItem.Name : editDocumentsMenu.Name, editBookingsMenu, true);
        editBookingsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290964347), () => Translator.GetString(StringResolver.ResolveString(-1291009264))).SetLocalImage(StringResolver.ResolveString(-1290956386)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(delegate(object sender, EventArgs args)
        {
            List<long> selectedItemIds;
            using (BookingChoice bookingChoice = new BookingChoice(DocumentChoiceType.Edit, null, null, null))
            {
                if (bookingChoice.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
                selectedItemIds = bookingChoice.SelectedItemIds;
            }
            try
            {
                foreach (long id in selectedItemIds)
                {
                    // Same per-id loop, opening BookingOperationPage instances.
                    this.mainForm.AddNewPage(new BookingOperationPage(id), false);
                }
            }
            catch (OperationNotFoundException)
            {
            }
        }), true).SetSearchProvider(new BookingSearchProvider());
        // The restriction child is added after the entry, found by its key.
        restrictionTree.FindNode(StringResolver.ResolveString(-1290964347)).Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291004982), DelegateCache.Instance.GetText79).RestrictByDefaultFor(new BaseUserLevel[1]));
        editBookingsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291005149), DelegateCache.Instance.GetText80).SetLocalImage(StringResolver.ResolveString(-1290942455)).SetToolbarImage(StringResolver.ResolveString(-1290971766)).OnActivated(new EventHandler(this.OpenBookings)), true);
        restrictionTree.FindNode(StringResolver.ResolveString(-1291005149)).Children.Add(new RestrictionNode(StringResolver.ResolveString(-1291005155), DelegateCache.Instance.GetText81).RestrictByDefaultFor(new BaseUserLevel[1]));
        // Ends the edit group with a separator after editBookingsMenu.
        this.mainForm.MainMenu.InsertAfter(editBookingsMenu.Name, instance.CreateSeparator(string.Empty), false);
        // The print entries mostly follow one pattern: a chooser in Print mode, and on Ok a call
        // to FormHelper.PrintSelectedOperations with the chooser, a converter from operation to
        // document, a translated title and a factory for a dialog that takes several documents.
        MenuItemBase printWasteItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291005072), DelegateCache.Instance.GetText82).SetLocalImage(StringResolver.ResolveString(-1290975260)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(delegate(object sender, EventArgs args)
        {
            using (WasteChoiceDialog wasteChoiceDialog = new WasteChoiceDialog(DocumentChoiceType.Print))
            {
                if (wasteChoiceDialog.Run() == Gtk.ResponseType.Ok)
                {
                    // The converter is a cached delegate, and the multi-document factory is an
                    // inline lambda building PrintMultipleWasteReceiptsDialog.
                    FormHelper.PrintSelectedOperations<Waste>(wasteChoiceDialog, new Func<Waste, DocumentBase>(DelegateCache.Instance.CreateWasteProtocol), Translator.GetString(StringResolver.ResolveString(-1291000229)), (Document[] docs) => new PrintMultipleWasteReceiptsDialog(docs));
                }
            }
        }).SetSearchProvider(new WasteSearchProvider());
        // The print group starts from an existing key, and the following print items chain after
        // it.
        this.mainForm.MainMenu.InsertAfter(StringResolver.ResolveString(-1291005763), printWasteItem, true);
        MenuItemBase printWriteOffsItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291005795), DelegateCache.Instance.GetText83).SetLocalImage(StringResolver.ResolveString(-1290976244)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(new EventHandler(this.PrintWriteOffReceipts)).SetSearchProvider(new WriteOffSearchProvider2());
        this.mainForm.MainMenu.InsertAfter(printWasteItem.Name, printWriteOffsItem, true);
        MenuItemBase printReturnsItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291005699), () => Translator.GetString(StringResolver.ResolveString(-1291009340))).SetImage(StringResolver.ResolveString(-1290948276)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(delegate(object sender, EventArgs args)
        {
            using (ReturnChoiceDialog returnChoiceDialog = new ReturnChoiceDialog(DocumentChoiceType.Print))
            {
                if (returnChoiceDialog.Run() == Gtk.ResponseType.Ok)
                {
                    // Both the converter and the multi-document dialog factory come from
                    // DelegateCache.Instance here.
                    FormHelper.PrintSelectedOperations<Return>(returnChoiceDialog, new Func<Return, DocumentBase>(DelegateCache.Instance.CreateReturnDocument), Translator.GetString(StringResolver.ResolveString(-1290999862)), new Func<Document[], DialogBase>(DelegateCache.Instance.CreateSecondaryDialog));
                }
            }
        }).SetSearchProvider(new ReturnSearchProvider());
        this.mainForm.MainMenu.InsertAfter(printWriteOffsItem.Name, printReturnsItem, true);
        MenuItemBase printPurchaseReturnsItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291005757), DelegateCache.Instance.GetText84).SetLocalImage(StringResolver.ResolveString(-1290947044)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(delegate(object sender, EventArgs args)
        {
            // The same purchase-price check as elsewhere, placed before the chooser is created.
            if (PresentationDomain.CheckPurchasePricesDisabled())
            {
                return;
            }
            using (PurchaseReturnChooseDialog purchaseReturnChooseDialog = new PurchaseReturnChooseDialog(DocumentChoiceType.Print))
            {
                if (purchaseReturnChooseDialog.Run() == Gtk.ResponseType.Ok)
                {
                    // Converter and factory are inline lambdas building PurchaseReturnDocument and
                    // PrintPurchaseReturnReceiptsDialog.
                    FormHelper.PrintSelectedOperations<PurchaseReturn>(purchaseReturnChooseDialog, (PurchaseReturn operation) => new PurchaseReturnDocument(operation), Translator.GetString(StringResolver.ResolveString(-1290999862)), (Document[] docs) => new PrintPurchaseReturnReceiptsDialog(docs));
                }
            }
        }).SetSearchProvider(new PurchaseReturnSearchProvider2());
        // Continues the print chain after printReturnsItem.
        this.mainForm.MainMenu.InsertAfter(printReturnsItem.Name, printPurchaseReturnsItem, true);
        MenuItemBase printDebitNotesItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291005895), () => Translator.GetString(StringResolver.ResolveString(-1291009165))).SetLocalImage(StringResolver.ResolveString(-1290950944)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(delegate(object sender, EventArgs args)
        {
            IList<DebitNote> debitNotes;
            using (DebitNoteChooser debitNoteChooser = new DebitNoteChooser(DocumentChoiceType.Print))
            {
                if (debitNoteChooser.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
                // The list is read before the chooser is disposed.
                debitNotes = debitNoteChooser.SelectedItems;
            }
            // Zero notes match neither branch, so nothing opens. One note is turned into a
            // document through a cached delegate and shown in DebitNoteDialog; First throws
            // InvalidOperationException if that result is null. With two or more notes, null
            // results are dropped and the rest go to PrintMultipleDebitNotes.
            if (debitNotes.Count == 1)
            {
                using (DebitNoteDialog debitNoteDialog = new DebitNoteDialog(debitNotes.Select(new Func<DebitNote, DebitNoteDocument>(DelegateCache.Instance.GetDebitNoteDocument)).First(document => document != null)))
                {
                    debitNoteDialog.Run();
                }
            }
            else if (debitNotes.Count > 1)
            {
                // The multi-note path uses a different cached delegate, GetDebitNoteDocumentAlt,
                // and filters out nulls before ToArray.
                using (PrintMultipleDebitNotes printMultipleDebitNotes = new PrintMultipleDebitNotes(debitNotes.Select(new Func<DebitNote, DebitNoteDocument>(DelegateCache.Instance.GetDebitNoteDocumentAlt)).Where(document => document != null).ToArray()))
                {
                    printMultipleDebitNotes.Run();
                }
            }
        }).SetSearchProvider(new DebitNoteSearchProvider());
        // Created here, but only added to the submenu below, after printDebitCreditNotesMenu is inserted.
        MenuItemBase printCreditNotesItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291005842), DelegateCache.Instance.GetText85).SetLocalImage(StringResolver.ResolveString(-1290954188)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(new EventHandler(this.PrintCreditNotes)).SetSearchProvider(new CreditNoteSearchProvider());
        MenuItemBase printDebitCreditNotesMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291005860), DelegateCache.Instance.GetText86);
        // The submenu is inserted first, and only then receive its two entries in the order debit,
        // then credit.
        this.mainForm.MainMenu.InsertAfter(printPurchaseReturnsItem.Name, printDebitCreditNotesMenu, true);
        printDebitCreditNotesMenu.SubItems.Add(printDebitNotesItem, true);
        printDebitCreditNotesMenu.SubItems.Add(printCreditNotesItem, true);
        // printPurchaseReturnsItem anchors both the submenu and this separator, so the separator lands
        // between them.
        this.mainForm.MainMenu.InsertAfter(printPurchaseReturnsItem.Name, instance.CreateSeparator(string.Empty), false);
        MenuItemBase printInvoicesMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291005535), DelegateCache.Instance.GetText87);
        // Continues the print chain after printDebitCreditNotesMenu.
        this.mainForm.MainMenu.InsertAfter(printDebitCreditNotesMenu.Name, printInvoicesMenu, true);
        printInvoicesMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291005539), DelegateCache.Instance.GetText88).SetLocalImage(StringResolver.ResolveString(-1290952101)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(delegate(object sender, EventArgs args)
        {
            IList<Invoice> invoices;
            using (InvoiceChoiceDialog invoiceChoiceDialog = new InvoiceChoiceDialog(DocumentChoiceType.Print))
            {
                if (invoiceChoiceDialog.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
                // The selection is read inside the using block, before disposal.
                invoices = invoiceChoiceDialog.SelectedItems;
            }
            if (invoices.Count == 1)
            {
                // A single invoice is looked up again through Invoice.GetIssuedByNumber using its
                // Number. First throws InvalidOperationException if that lookup yields null.
                using (InvoiceDialog invoiceDialog = new InvoiceDialog(invoices.Select(invoice => Invoice.GetIssuedByNumber(invoice.Number)).First(invoice => invoice != null)))
                {
                    invoiceDialog.Run();
                }
            }
            else if (invoices.Count > 1)
            {
                // For several invoices, the cached lookup and presence test drop the ones not
                // found, and the rest are collected as InvoiceBase for PrintMultipleInvoices. For
                // example, with three selected and one not found, two are passed on.
                InvoiceBase[] issuedInvoices = invoices.Select(new Func<Invoice, Invoice>(DelegateCache.Instance.GetIssuedInvoice)).Where(new Func<Invoice, bool>(DelegateCache.Instance.IsInvoicePresent)).ToArray();
                using (PrintMultipleInvoices printMultipleInvoices = new PrintMultipleInvoices(issuedInvoices))
                {
                    printMultipleInvoices.Run();
                }
            }
        }), true).SetSearchProvider(new InvoiceSearchProvider());
        // Three consignment print items are created first and attached to printConsignmentsMenu
        // only after it is inserted. The outer two use named handlers and the middle one an inline
        // delegate.
        MenuItemBase printConsignmentsItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291005456), DelegateCache.Instance.GetText89).SetLocalImage(StringResolver.ResolveString(-1290952918)).SetToolbarImage(StringResolver.ResolveString(-1291005099));
        printConsignmentsItem.Activated += this.PrintConsignments;
        MenuItemBase printConsignmentSalesItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291005656), DelegateCache.Instance.GetText90).SetLocalImage(StringResolver.ResolveString(-1290965549)).SetToolbarImage(StringResolver.ResolveString(-1291005099));
        printConsignmentSalesItem.Activated += delegate(object sender, EventArgs args)
        {
            // The chooser is limited to OperationType.ConsignmentSale, and each sale is turned
            // into a SaleReceipt.
            using (ChooseSale chooseSale = new ChooseSale(DocumentChoiceType.Print, OperationType.ConsignmentSale))
            {
                if (chooseSale.Run() == Gtk.ResponseType.Ok)
                {
                    FormHelper.PrintSelectedOperations<Sale>(chooseSale, (Sale operation) => new SaleReceipt(operation), Translator.GetString(StringResolver.ResolveString(-1291000733)), (Document[] docs) => new PrintMultipleConsignmentSaleReceiptsDialog(docs));
                }
            }
        };
        MenuItemBase printConsignmentReturnsItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291005695), DelegateCache.Instance.GetText91).SetLocalImage(StringResolver.ResolveString(-1290953642)).SetToolbarImage(StringResolver.ResolveString(-1291005099));
        printConsignmentReturnsItem.Activated += this.PrintConsignmentReturns;
        MenuItemBase printConsignmentsMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291005573), () => Translator.GetString(StringResolver.ResolveString(-1291008128)));
        // Continues the print chain after printInvoicesMenu.
        this.mainForm.MainMenu.InsertAfter(printInvoicesMenu.Name, printConsignmentsMenu, true);
        printConsignmentsMenu.SubItems.Add(printConsignmentsItem, true);
        printConsignmentsMenu.SubItems.Add(printConsignmentSalesItem, true);
        printConsignmentsMenu.SubItems.Add(printConsignmentReturnsItem, true);
        MenuItemBase printDocumentsMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291005609), DelegateCache.Instance.GetText92);
        // Continues the print chain after printConsignmentsMenu.
        this.mainForm.MainMenu.InsertAfter(printConsignmentsMenu.Name, printDocumentsMenu, true);
        // SetSearchProvider is chained on the result of SubItems.Add.
        printDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291002192), DelegateCache.Instance.GetText93).SetLocalImage(StringResolver.ResolveString(-1290949272)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(new EventHandler(this.PrintProformaInvoices)), true).SetSearchProvider(new ProformaInvoiceSearchProvider2());
        printDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291002224), DelegateCache.Instance.GetText94).SetLocalImage(StringResolver.ResolveString(-1290949113)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(delegate(object sender, EventArgs args)
        {
            using (OfferChooseDialog offerChooseDialog = new OfferChooseDialog(DocumentChoiceType.Print))
            {
                if (offerChooseDialog.Run() == Gtk.ResponseType.Ok)
                {
                    FormHelper.PrintSelectedOperations<Offer>(offerChooseDialog, new Func<Offer, DocumentBase>(DelegateCache.Instance.CreateOfferReceipt), Translator.GetString(StringResolver.ResolveString(-1290999987)), (Document[] docs) => new PrintMultipleOffersDialog(docs));
                }
            }
        }), true).SetSearchProvider(new OfferSearchProvider());
        printDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291002122), DelegateCache.Instance.GetText95).SetLocalImage(StringResolver.ResolveString(-1290944587)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(delegate(object sender, EventArgs args)
        {
            using (SalesOrderChooser salesOrderChooser = new SalesOrderChooser(DocumentChoiceType.Print))
            {
                if (salesOrderChooser.Run() == Gtk.ResponseType.Ok)
                {
                    FormHelper.PrintSelectedOperations<SalesOrder>(salesOrderChooser, (SalesOrder operation) => new SalesOrderReceipt(operation), Translator.GetString(StringResolver.ResolveString(-1291000647)), (Document[] docs) => new PrintMultipleSalesOrderReceiptsDialog(docs));
                }
            }
        }), true).SetSearchProvider(new SalesOrderSearchProvider2());
        printDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291002156), DelegateCache.Instance.GetText96).SetLocalImage(StringResolver.ResolveString(-1290950220)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(new EventHandler(this.PrintPurchaseOrders)), true).SetSearchProvider(new PurchaseOrderSearchProvider2());
        printDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291002316), () => Translator.GetString(StringResolver.ResolveString(-1291009080))).SetLocalImage(StringResolver.ResolveString(-1290946188)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(new EventHandler(this.PrintWarrantyCards)), true).SetSearchProvider(new WarrantyCardSearchProvider());
        printDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291002346), DelegateCache.Instance.GetText97).SetLocalImage(StringResolver.ResolveString(-1290949680)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(new EventHandler(this.PrintPromotions)), true).SetSearchProvider(new PromotionSearchProvider());
        printDocumentsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1291002256), DelegateCache.Instance.GetText98).SetLocalImage(StringResolver.ResolveString(-1290949454)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(delegate(object sender, EventArgs args)
        {
            using (PriceChangeChooser priceChangeChooser = new PriceChangeChooser(DocumentChoiceType.Print))
            {
                if (priceChangeChooser.Run() == Gtk.ResponseType.Ok)
                {
                    // The multi-document factory is a cached delegate here, unlike the inline
                    // lambdas of the neighbouring entries.
                    FormHelper.PrintSelectedOperations<PriceChange>(priceChangeChooser, (PriceChange operation) => new PriceChangeProtocol(operation), Translator.GetString(StringResolver.ResolveString(-1291000456)), new Func<Document[], DialogBase>(DelegateCache.Instance.CreateQuinaryDialog));
                }
            }
        }), true).SetSearchProvider(new PriceChangeSearchProvider());
        MenuItemBase printCrmActivitiesItem = null;
        // The CRM flag is read a third time, for the print group.
        if (CrmActivityTypeManager.EnableCrmActivities)
        {
            printCrmActivitiesItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291001940), DelegateCache.Instance.GetText99).SetImage(StringResolver.ResolveString(-1290954357)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(delegate(object sender, EventArgs args)
            {
                IList<CrmActivity> selectedItems;
                using (CrmActivityChooser crmActivityChooser = new CrmActivityChooser(DocumentChoiceType.Print))
                {
                    if (crmActivityChooser.Run() != Gtk.ResponseType.Ok)
                    {
                        return;
                    }
                    // Read inside the using block, before the chooser is disposed.
                    selectedItems = crmActivityChooser.SelectedItems;
                }
                // A null list and an empty one both end the handler before any printer is created.
                if (selectedItems == null || selectedItems.Count == 0)
                {
                    return;
                }
                // Only the activity ids are passed on, taken from each selected activity through a
                // cached getter.
                long[] activityIds = selectedItems.Select(new Func<CrmActivity, long>(DelegateCache.Instance.GetCrmActivityId)).ToArray();
                // A new CrmActivityPrinter is created for each activation.
                new CrmActivityPrinter().PrintOperations(activityIds);
            }).SetSearchProvider(new CrmActivitySearchProvider());
            this.mainForm.MainMenu.InsertAfter(printDocumentsMenu.Name, printCrmActivitiesItem, true);
        }
        MenuItemBase printBookingsMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291001975), DelegateCache.Instance.GetText100);
        // Falls back to printDocumentsMenu when no CRM print item was created.
        this.mainForm.MainMenu.InsertAfter((printCrmActivitiesItem != null) ? printCrmActivitiesItem.Name : printDocumentsMenu.Name, printBookingsMenu, true);
        printBookingsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290987757), DelegateCache.Instance.GetText101).SetLocalImage(StringResolver.ResolveString(-1290956386)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(new EventHandler(this.PrintBookingConfirmations)), true);
        printBookingsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290987540), DelegateCache.Instance.GetText102).SetLocalImage(StringResolver.ResolveString(-1290956386)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(new EventHandler(this.PrintBookingConfirmationsForProfile)), true);
        printBookingsMenu.SubItems.Add(instance.CreateMenuItem(StringResolver.ResolveString(-1290988320), DelegateCache.Instance.GetText103).SetLocalImage(StringResolver.ResolveString(-1290956386)).SetToolbarImage(StringResolver.ResolveString(-1291005099)).OnActivated(delegate(object sender, EventArgs args)
        {
            using (BookingChoice bookingChoice = new BookingChoice(DocumentChoiceType.Print, null, null, null))
            {
                if (bookingChoice.Run() == Gtk.ResponseType.Ok)
                {
                    // The last argument is null here, where the other print calls pass a factory
                    // for a multi-document dialog.
                    FormHelper.PrintSelectedOperations<Booking>(bookingChoice, new Func<Booking, DocumentBase>(DelegateCache.Instance.CreateBookingRegistrationCards), Translator.GetString(StringResolver.ResolveString(-1290988336)), null);
                }
            }
        }), true);
        // Ends the print group with a separator after printBookingsMenu.
        this.mainForm.MainMenu.InsertAfter(printBookingsMenu.Name, instance.CreateSeparator(string.Empty), false);
        // Uses the same existence test as the transformation anchor, written as a conditional
        // expression. The first key is used when that item is found, otherwise the second key.
        string reportAnchor = (this.mainForm.MainMenu.FindMenuItem(StringResolver.ResolveString(-1291001880), true) != null) ? StringResolver.ResolveString(-1291001880) : StringResolver.ResolveString(-1291001869);
        MenuItemBase accessControlSetupItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291001900), DelegateCache.Instance.GetText104);
        // The handler is subscribed on the object that InsertAfter returns. The setup and
        // maintenance items below use the same form.
        this.mainForm.MainMenu.InsertAfter(reportAnchor, accessControlSetupItem, true).Activated += new EventHandler(ShowBatchReport);
        MenuItemBase bookingProfilesItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002060), () => Translator.GetString(StringResolver.ResolveString(-1291009994))).SetImage(StringResolver.ResolveString(-1290935490));
        this.mainForm.MainMenu.InsertAfter(accessControlSetupItem.Name, bookingProfilesItem, true).Activated += new EventHandler(CloseAllPagesThenRun);
        // The node returned by RestrictByDefaultFor is not kept, because these entries get no
        // child nodes.
        restrictionTree.FindNode(bookingProfilesItem.Name).RestrictByDefaultFor(new BaseUserLevel[1]);
        MenuItemBase hotelLinkSetupItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002090), DelegateCache.Instance.GetText105);
        this.mainForm.MainMenu.InsertAfter(bookingProfilesItem.Name, hotelLinkSetupItem, true).Activated += new EventHandler(ShowSimpleReport);
        restrictionTree.FindNode(hotelLinkSetupItem.Name).RestrictByDefaultFor(new BaseUserLevel[1]);
        MenuItemBase recalculateCostsItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291001990), () => Translator.GetString(StringResolver.ResolveString(-1291009948)));
        // Starts another chain from an existing key. The following maintenance items chain after
        // recalculateCostsItem.
        this.mainForm.MainMenu.InsertAfter(StringResolver.ResolveString(-1291002025), recalculateCostsItem, true).Activated += new EventHandler(this.RecalculateCosts);
        restrictionTree.FindNode(recalculateCostsItem.Name).RestrictByDefaultFor(new BaseUserLevel[1]);
        MenuItemBase updateItemAvailabilityItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002748), () => Translator.GetString(StringResolver.ResolveString(-1291009983)));
        this.mainForm.MainMenu.InsertAfter(recalculateCostsItem.Name, updateItemAvailabilityItem, true).Activated += new EventHandler(this.UpdateItemAvailability);
        restrictionTree.FindNode(updateItemAvailabilityItem.Name).RestrictByDefaultFor(new BaseUserLevel[1]);
        MenuItemBase automaticProductionsItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002645), DelegateCache.Instance.GetText106);
        this.mainForm.MainMenu.InsertAfter(updateItemAvailabilityItem.Name, automaticProductionsItem, true).Activated += new EventHandler(this.RunAutomaticProductions);
        restrictionTree.FindNode(automaticProductionsItem.Name).RestrictByDefaultFor(new BaseUserLevel[1]);
        // name holds the running anchor. It starts at automaticProductionsItem and moves to
        // managementItem only when that entry is added, so databaseCopyItem always lands right
        // after the last item inserted.
        string name = automaticProductionsItem.Name;
        // Read once, in Initialize. If permanent deletion is not allowed at that moment, this
        // entry is never created in this run.
        if (BusinessDomain.WorkflowManager.AllowPermanentOperationsDeletion)
        {
            MenuItemBase managementItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002679), DelegateCache.Instance.GetText107);
            this.mainForm.MainMenu.InsertAfter(name, managementItem, true).Activated += new EventHandler(this.OpenOwnerPanel);
            // Restricted by default for the Manager, Administrator and Operator levels.
            restrictionTree.FindNode(managementItem.Name).RestrictByDefaultFor(new BaseUserLevel[]
            {
                BaseUserLevel.Manager,
                BaseUserLevel.Administrator,
                BaseUserLevel.Operator
            });
            // Moves the anchor so the next item follows managementItem.
            name = managementItem.Name;
        }
        MenuItemBase databaseCopyItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002845), () => Translator.GetString(StringResolver.ResolveString(-1291009539)));
        this.mainForm.MainMenu.InsertAfter(name, databaseCopyItem, true).Activated += new EventHandler(this.RunDatabaseMigration);
        restrictionTree.FindNode(databaseCopyItem.Name).RestrictByDefaultFor(new BaseUserLevel[]
        {
            BaseUserLevel.Manager,
            BaseUserLevel.Administrator,
            BaseUserLevel.Operator
        });
        MenuItemBase compareItemsItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002859), DelegateCache.Instance.GetText108);
        // Continues the chain after databaseCopyItem.
        this.mainForm.MainMenu.InsertAfter(databaseCopyItem.Name, compareItemsItem, true).Activated += new EventHandler(this.CompareSelectedItems);
        restrictionTree.FindNode(compareItemsItem.Name).RestrictByDefaultFor(new BaseUserLevel[1]);
        MenuItemBase currencySwitchItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002758), DelegateCache.Instance.GetText109).SetImage(StringResolver.ResolveString(-1291002789));
        // The currency switch runs as a fixed sequence, and any step can stop it: owner check,
        // license check, closing all pages, a fresh login, the setup dialog, an optional database
        // copy, and then the switch itself. Currency.Cache is cleared only when every step passes
        // and the first config flag is still false after the switch.
        this.mainForm.MainMenu.InsertAfter(compareItemsItem.Name, currencySwitchItem, true).Activated += new EventHandler(delegate(object sender, EventArgs args)
        {
            // Users whose level is not owner get a warning and nothing else happens.
            if (!BusinessDomain.LoggedInUser.UserLevel.IsOwner)
            {
                MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290999414)), ErrorSeverity.Warning, null, MessageButtons.Ok);
                return;
            }
            // A null license consumer counts the same as a status other than Licensed. For
            // example, if GetInstance returns null, notLicensed becomes true and the license error
            // dialog is shown.
            LicenseStatusConsumer licenseStatusConsumer = LicenseStatusConsumer.GetInstance();
            bool notLicensed;
            if (licenseStatusConsumer == null)
            {
                notLicensed = true;
            }
            else
            {
                notLicensed = licenseStatusConsumer.GetSecondaryStatus() != LicenseConsumerStatus.Licensed;
            }
            if (notLicensed)
            {
                LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1290999325)));
                return;
            }

            // If CloseAllPages returns false, the switch stops before the login dialog.
            if (!PresentationDomain.MainForm.CloseAllPages(Translator.GetString(StringResolver.ResolveString(-1290999531)))) return;

            // A fresh login is required even though a user is already logged in. Any response but
            // Ok stops the switch.
            using (UserLoginBase userLoginBase = UserLoginBase.Create(UserLoginBase.LoginAction.CurrencySwitch))
            {
                if (userLoginBase.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
            }
            // The setup dialog must be confirmed with Ok before anything is changed.
            using (CurrencySwitchSetupDialog currencySwitchSetupDialog = new CurrencySwitchSetupDialog())
            {
                if (currencySwitchSetupDialog.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }
            }

            // boolValue chooses which of two log texts is written, and it also decides whether the
            // copy step may run.
            bool boolValue = LocalConfig.GetBoolValue(StringResolver.ResolveString(-1290976516), false);
            ApplicationLogEntry.AddNewWithWorkstation(boolValue ? Translator.GetString(StringResolver.ResolveString(-1290996075)) : Translator.GetString(StringResolver.ResolveString(-1290996041)), null);
            // The copy runs only when boolValue is false and a second config flag is true. With
            // the first flag false and the second true the database is copied first. With the
            // first flag true the copy is skipped, whatever the second flag says.
            if (!boolValue && LocalConfig.GetBoolValue(StringResolver.ResolveString(-1290976484), false))
            {
                // Both values fall back to the defaults passed in when the keys are absent: null
                // for the server name and false for incremental.
                string serverName = LocalConfig.GetStringValue(StringResolver.ResolveString(-1290976387), null);
                bool incremental = LocalConfig.GetBoolValue(StringResolver.ResolveString(-1290976422), false);

                // The options select all tables from SyncOptions.GetAllTables, use the current
                // data access provider as the source, and set the full-sync flag to false.
                SyncOptions syncOptions = new SyncOptions();
                syncOptions.SetServerName(serverName);
                syncOptions.SetSelectedTables(SyncOptions.GetAllTables());
                syncOptions.SetSourceProvider(BusinessDomain.DataAccessProvider);
                syncOptions.SetIsIncremental(incremental);
                syncOptions.SetIsFullSync(false);
                // The copy is reported to the feedback provider before it starts.
                BusinessDomain.FeedbackProvider.TrackEvent(StringResolver.ResolveString(-1290948116), StringResolver.ResolveString(-1290995973), null);
                DatabaseCloner databaseCloner = new DatabaseCloner(syncOptions);
                bool copied;
                // This progress dialog gets null as its last argument, while the switch dialog
                // below gets the ManualResetEvent.
                using (DoubleProgressDialog progressDialog = new DoubleProgressDialog(Translator.GetString(StringResolver.ResolveString(-1290999171)), StringResolver.ResolveString(-1290958473), Translator.GetString(StringResolver.ResolveString(-1290999228)), null))
                {
                    progressDialog.Show();
                    // RunCopyInBackground receives setters for both progress bars and
                    // ComponentHelper.ProcessUIEvents, and its bool result says whether the copy
                    // succeeded. The progress dialog is disposed as soon as it returns.
                    copied = databaseCloner.RunCopyInBackground(new Action<int, int>(progressDialog.SetOverallProgress), new Action<double, string>(progressDialog.SetStepProgress), new Action(ComponentHelper.ProcessUIEvents));
                }
                // A failed copy is logged and reported, and the currency switch never starts.
                if (!copied)
                {
                    ApplicationLogEntry.AddNewWithWorkstation(Translator.GetString(StringResolver.ResolveString(-1290996178)), null);
                    MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290974091)), ErrorSeverity.Warning, null, MessageButtons.Ok);
                    return;
                }
                // A successful copy is logged before the switch begins.
                ApplicationLogEntry.AddNewWithWorkstation(Translator.GetString(StringResolver.ResolveString(-1290996224)), null);
            }

            // The switch is reported to the feedback provider before it starts.
            BusinessDomain.FeedbackProvider.TrackEvent(StringResolver.ResolveString(-1290948116), StringResolver.ResolveString(-1290996122), null);
            // One ManualResetEvent, created unset, is passed to both the progress dialog and
            // SwitchCurrencies, so the two share it.
            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
            CurrencySwitcher currencySwitcher = new CurrencySwitcher();
            // ex carries a failure out of the using block, so the error dialog is shown only after
            // the progress dialog is disposed.
            Exception ex = null;
            using (DoubleProgressDialog switchProgressDialog = new DoubleProgressDialog(Translator.GetString(StringResolver.ResolveString(-1290977163)), StringResolver.ResolveString(-1290976615), Translator.GetString(StringResolver.ResolveString(-1290999228)), manualResetEvent))
            {
                switchProgressDialog.Show();
                try
                {
                    // ProcessUIEvents is handed in with the two progress setters, as for the copy
                    // above.
                    currencySwitcher.SwitchCurrencies(manualResetEvent, new Action<int, int>(switchProgressDialog.SetOverallProgress), new Action<double, string>(switchProgressDialog.SetStepProgress), new Action(ComponentHelper.ProcessUIEvents));
                }
                catch (Exception ex2)
                {
                    // Any exception is logged with Error severity and kept in ex; it is not
                    // rethrown.
                    ErrorHandling.LogException(ex2, null, ErrorSeverity.Error);
                    ex = ex2;
                }
            }
            if (ex != null)
            {
                ApplicationLogEntry.AddNewWithWorkstation(Translator.GetString(StringResolver.ResolveString(-1290996148)), null);
                // The exception message is inserted into the translated text with string.Format.
                MessageError.ShowDialog(string.Format(Translator.GetString(StringResolver.ResolveString(-1290995801)), ex.Message), ErrorSeverity.Warning, null, MessageButtons.Ok);
                return;
            }
            // The first flag is read again after the switch. If it is now true, a warning is
            // logged and shown, and the handler returns without clearing Currency.Cache.
            if (LocalConfig.GetBoolValue(StringResolver.ResolveString(-1290976516), false))
            {
                ApplicationLogEntry.AddNewWithWorkstation(Translator.GetString(StringResolver.ResolveString(-1290995729)), null);
                MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290995767)), ErrorSeverity.Warning, null, MessageButtons.Ok);
                return;
            }
            // The same translated text is used for the log entry and the information dialog.
            ApplicationLogEntry.AddNewWithWorkstation(Translator.GetString(StringResolver.ResolveString(-1290995947)), null);
            MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290995947)), ErrorSeverity.Information, null, MessageButtons.Ok);
            // Cleared last, only on the success path, so later reads do not get entries cached
            // before the switch.
            Currency.Cache.Clear();
        });
        // Restricted by default for the Manager, Administrator and Operator levels.
        restrictionTree.FindNode(currencySwitchItem.Name).RestrictByDefaultFor(new BaseUserLevel[]
        {
            BaseUserLevel.Manager,
            BaseUserLevel.Administrator,
            BaseUserLevel.Operator
        });
        // Every report entry shares this.OpenReport. Each also gets a ReportEntryNode in
        // PresentationDomain.ReportsTree keyed by its Name and carrying the report type.
        MenuItemBase wasteReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002434), DelegateCache.Instance.GetText110).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        this.mainForm.MainMenu.InsertAfter(StringResolver.ResolveString(-1291002488), wasteReportItem, true);
        // The reports tree is extended after the same anchor key as the menu, so the two keep the
        // same order.
        PresentationDomain.ReportsTree.InsertAfter(StringResolver.ResolveString(-1291002488), new ReportEntryNode[]
        {
            new ReportEntryNode(wasteReportItem.Name, typeof(ReportWastes), new ReportEntryNode[0])
        });
        // Chained after wasteReportItem in both the menu and the reports tree.
        MenuItemBase writeOffsReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002475), DelegateCache.Instance.GetText111).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        this.mainForm.MainMenu.InsertAfter(wasteReportItem.Name, writeOffsReportItem, true);
        PresentationDomain.ReportsTree.InsertAfter(wasteReportItem.Name, new ReportEntryNode[]
        {
            new ReportEntryNode(writeOffsReportItem.Name, typeof(ReportWriteOffs), new ReportEntryNode[0])
        });
        MenuItemBase returnsReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002398), () => Translator.GetString(StringResolver.ResolveString(-1291009770))).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        this.mainForm.MainMenu.InsertAfter(writeOffsReportItem.Name, returnsReportItem, true);
        PresentationDomain.ReportsTree.InsertAfter(writeOffsReportItem.Name, new ReportEntryNode[]
        {
            new ReportEntryNode(returnsReportItem.Name, typeof(ReportReturns), new ReportEntryNode[0])
        });
        MenuItemBase purchaseReturnsReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002419), () => Translator.GetString(StringResolver.ResolveString(-1291009689))).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        this.mainForm.MainMenu.InsertAfter(returnsReportItem.Name, purchaseReturnsReportItem, true);
        PresentationDomain.ReportsTree.InsertAfter(returnsReportItem.Name, new ReportEntryNode[]
        {
            new ReportEntryNode(purchaseReturnsReportItem.Name, typeof(ReportPurchaseReturns), new ReportEntryNode[0])
        });
        // These two items are created credit first, then debit, but added to the submenu debit
        // first, then credit. The reports tree uses the same debit-then-credit order.
        MenuItemBase creditNotesReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002416), DelegateCache.Instance.GetText112).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase debitNotesReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002575), DelegateCache.Instance.GetText113).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase debitCreditNotesReportsMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291002607), DelegateCache.Instance.GetText114);
        this.mainForm.MainMenu.InsertAfter(purchaseReturnsReportItem.Name, debitCreditNotesReportsMenu, true);
        debitCreditNotesReportsMenu.SubItems.Add(debitNotesReportItem, true);
        debitCreditNotesReportsMenu.SubItems.Add(creditNotesReportItem, true);
        // The group node is keyed by the resolver key that also created
        // debitCreditNotesReportsMenu, and its type is null because it only groups the two child
        // reports.
        PresentationDomain.ReportsTree.InsertAfter(purchaseReturnsReportItem.Name, new ReportEntryNode[]
        {
            new ReportEntryNode(StringResolver.ResolveString(-1291002607), null, new ReportEntryNode[]
            {
                new ReportEntryNode(debitNotesReportItem.Name, typeof(ReportDebitNotes), new ReportEntryNode[0]),
                new ReportEntryNode(creditNotesReportItem.Name, typeof(ReportCreditNotes), new ReportEntryNode[0])
            })
        });
        // Inserted after purchaseReturnsReportItem, which also anchors debitCreditNotesReportsMenu, so the separator sits
        // between them.
        this.mainForm.MainMenu.InsertAfter(purchaseReturnsReportItem.Name, instance.CreateSeparator(string.Empty), false);
        MenuItemBase consignmentsReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002525), DelegateCache.Instance.GetText115).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase consignmentsFlowReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002560), DelegateCache.Instance.GetText116).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase consigneesDebtReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003227), DelegateCache.Instance.GetText117).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase consignmentReportsMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291003253), DelegateCache.Instance.GetText118);
        // Continues the report chain after debitCreditNotesReportsMenu.
        this.mainForm.MainMenu.InsertAfter(debitCreditNotesReportsMenu.Name, consignmentReportsMenu, true);
        consignmentReportsMenu.SubItems.Add(consignmentsReportItem, true);
        consignmentReportsMenu.SubItems.Add(consignmentsFlowReportItem, true);
        consignmentReportsMenu.SubItems.Add(consigneesDebtReportItem, true);
        // A null-typed node again groups the children, here the three consignment reports under
        // the submenu's key.
        PresentationDomain.ReportsTree.InsertAfter(debitCreditNotesReportsMenu.Name, new ReportEntryNode[]
        {
            new ReportEntryNode(StringResolver.ResolveString(-1291003253), null, new ReportEntryNode[]
            {
                new ReportEntryNode(consignmentsReportItem.Name, typeof(ReportConsignments), new ReportEntryNode[0]),
                new ReportEntryNode(consignmentsFlowReportItem.Name, typeof(ReportConsignmentsFlow), new ReportEntryNode[0]),
                new ReportEntryNode(consigneesDebtReportItem.Name, typeof(ReportConsigneesDebt), new ReportEntryNode[0])
            })
        });
        MenuItemBase proformaInvoicesReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003156), DelegateCache.Instance.GetText119).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase offersReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003149), DelegateCache.Instance.GetText120).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase salesOrdersReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003184), () => Translator.GetString(StringResolver.ResolveString(-1291006422))).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase purchaseOrdersReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003339), DelegateCache.Instance.GetText121).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase warrantyCardsReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003365), () => Translator.GetString(StringResolver.ResolveString(-1291006439))).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase promotionsReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003276), () => Translator.GetString(StringResolver.ResolveString(-1291006367))).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase priceChangesReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003307), DelegateCache.Instance.GetText122).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase documentReportsMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291002960), DelegateCache.Instance.GetText123);
        // Continues the report chain after consignmentReportsMenu.
        this.mainForm.MainMenu.InsertAfter(consignmentReportsMenu.Name, documentReportsMenu, true);
        documentReportsMenu.SubItems.Add(proformaInvoicesReportItem, true);
        documentReportsMenu.SubItems.Add(offersReportItem, true);
        documentReportsMenu.SubItems.Add(salesOrdersReportItem, true);
        documentReportsMenu.SubItems.Add(purchaseOrdersReportItem, true);
        documentReportsMenu.SubItems.Add(warrantyCardsReportItem, true);
        documentReportsMenu.SubItems.Add(promotionsReportItem, true);
        documentReportsMenu.SubItems.Add(priceChangesReportItem, true);
        // The group node here is keyed by documentReportsMenu.Name, with the seven document
        // reports as children in the same order as the submenu.
        PresentationDomain.ReportsTree.InsertAfter(consignmentReportsMenu.Name, new ReportEntryNode[]
        {
            new ReportEntryNode(documentReportsMenu.Name, null, new ReportEntryNode[]
            {
                new ReportEntryNode(proformaInvoicesReportItem.Name, typeof(ReportProformaInvoices), new ReportEntryNode[0]),
                new ReportEntryNode(offersReportItem.Name, typeof(ReportOffers), new ReportEntryNode[0]),
                new ReportEntryNode(salesOrdersReportItem.Name, typeof(ReportSalesOrders), new ReportEntryNode[0]),
                new ReportEntryNode(purchaseOrdersReportItem.Name, typeof(ReportPurchaseOrders), new ReportEntryNode[0]),
                new ReportEntryNode(warrantyCardsReportItem.Name, typeof(ReportWarrantyCards), new ReportEntryNode[0]),
                new ReportEntryNode(promotionsReportItem.Name, typeof(ReportPromotions), new ReportEntryNode[0]),
                new ReportEntryNode(priceChangesReportItem.Name, typeof(ReportPriceChanges), new ReportEntryNode[0])
            })
        });
        MenuItemBase crmActivitiesReportItem = null;
        // The CRM flag is read a fourth time, for the report group.
        if (CrmActivityTypeManager.EnableCrmActivities)
        {
            crmActivitiesReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002977), () => Translator.GetString(StringResolver.ResolveString(-1291009272))).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
            this.mainForm.MainMenu.InsertAfter(documentReportsMenu.Name, crmActivitiesReportItem, true);
            PresentationDomain.ReportsTree.InsertAfter(documentReportsMenu.Name, new ReportEntryNode[]
            {
                new ReportEntryNode(crmActivitiesReportItem.Name, typeof(ReportCrmActivities), new ReportEntryNode[0])
            });
            // ReportProvider gets a lookup for activity type pairs only when CRM activities are
            // enabled. Otherwise this method does not assign it.
            ReportProvider.CrmActivityTypeLookupProvider = new Func<IEnumerable<KeyValuePair<string, string>>>(DelegateCache.Instance.ActivityTypePairs);
        }
        MenuItemBase bookingsReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002911), () => Translator.GetString(StringResolver.ResolveString(-1291006380))).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase bookingDueAmountsReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291002940), () => Translator.GetString(StringResolver.ResolveString(-1291006042))).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase bookableLocationsReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003103), DelegateCache.Instance.LocationPluralCaption).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase bookedGuestsSummaryReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003105), () => Translator.GetString(StringResolver.ResolveString(-1291005959))).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase bookedGuestsDetailsReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003018), DelegateCache.Instance.HintCaption).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase housekeepingReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003731), DelegateCache.Instance.TitleCaption).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase bookingOccupancyReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003722), DelegateCache.Instance.SubtitleCaption).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase bookingOccupancyPerMonthReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003749), DelegateCache.Instance.ConfirmCaption).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase bookingMealsByDateReportItem = instance.CreateMenuItem(StringResolver.ResolveString(-1291003664), () => Translator.GetString(StringResolver.ResolveString(-1291006139))).SetToolbarImage(StringResolver.ResolveString(-1290954357)).OnActivated(new EventHandler(this.OpenReport));
        MenuItemBase bookingReportsMenu = instance.CreateMenuItem(StringResolver.ResolveString(-1291003689), DelegateCache.Instance.CancelCaption);
        // The menu and the reports tree use the same conditional anchor, so the booking reports
        // follow the CRM report when it exists and the document reports otherwise.
        this.mainForm.MainMenu.InsertAfter((crmActivitiesReportItem != null) ? crmActivitiesReportItem.Name : documentReportsMenu.Name, bookingReportsMenu, true);
        bookingReportsMenu.SubItems.Add(bookingsReportItem, true);
        bookingReportsMenu.SubItems.Add(bookingDueAmountsReportItem, true);
        bookingReportsMenu.SubItems.Add(bookableLocationsReportItem, true);
        bookingReportsMenu.SubItems.Add(bookedGuestsSummaryReportItem, true);
        bookingReportsMenu.SubItems.Add(bookedGuestsDetailsReportItem, true);
        bookingReportsMenu.SubItems.Add(housekeepingReportItem, true);
        bookingReportsMenu.SubItems.Add(bookingOccupancyReportItem, true);
        bookingReportsMenu.SubItems.Add(bookingOccupancyPerMonthReportItem, true);
        bookingReportsMenu.SubItems.Add(bookingMealsByDateReportItem, true);
        // The nine children are listed in the same order as the submenu entries added above.
        PresentationDomain.ReportsTree.InsertAfter((crmActivitiesReportItem != null) ? crmActivitiesReportItem.Name : documentReportsMenu.Name, new ReportEntryNode[]
        {
            new ReportEntryNode(bookingReportsMenu.Name, null, new ReportEntryNode[]
            {
                new ReportEntryNode(bookingsReportItem.Name, typeof(ReportBookings), new ReportEntryNode[0]),
                new ReportEntryNode(bookingDueAmountsReportItem.Name, typeof(ReportBookingDueAmounts), new ReportEntryNode[0]),
                new ReportEntryNode(bookableLocationsReportItem.Name, typeof(ReportBookableLocations), new ReportEntryNode[0]),
                new ReportEntryNode(bookedGuestsSummaryReportItem.Name, typeof(ReportBookedGuestsSummary), new ReportEntryNode[0]),
                new ReportEntryNode(bookedGuestsDetailsReportItem.Name, typeof(ReportBookedGuestsDetails), new ReportEntryNode[0]),
                new ReportEntryNode(housekeepingReportItem.Name, typeof(ReportHousekeeping), new ReportEntryNode[0]),
                new ReportEntryNode(bookingOccupancyReportItem.Name, typeof(ReportBookingOccupancy), new ReportEntryNode[0]),
                new ReportEntryNode(bookingOccupancyPerMonthReportItem.Name, typeof(ReportBookingOccupancyPerMonth), new ReportEntryNode[0]),
                new ReportEntryNode(bookingMealsByDateReportItem.Name, typeof(ReportBookingMealsByDate), new ReportEntryNode[0])
            })
        });
        // Ends the report group with a separator after bookingReportsMenu.
        this.mainForm.MainMenu.InsertAfter(bookingReportsMenu.Name, instance.CreateSeparator(string.Empty), false);
        // InsertBefore places this item ahead of an existing key rather than after it. Each
        // activation opens a new SingletonOperationPage.
        this.mainForm.MainMenu.InsertBefore(StringResolver.ResolveString(-1291003869), instance.CreateMenuItem(StringResolver.ResolveString(-1291003898), DelegateCache.Instance.CloseCaption).SetImage(StringResolver.ResolveString(-1291003886)).OnActivated(delegate(object sender, EventArgs args)
        {
            this.mainForm.AddNewPage(new SingletonOperationPage(), false);
        }), true);
        // One handler computes a single restriction state and applies it to the working-days item
        // and the first bookings entry, in both the menu and the toolbar.
        EventHandler eventHandler = delegate(object sender, EventArgs args)
        {
            DeviceManagerBase deviceManager = BusinessDomain.DeviceManager;
            WorkflowManagerBase workflowManager = BusinessDomain.WorkflowManager;
            UserRestrictionState restrictionForAll;
            // The state is Read when a required device is missing. That is, sales need a cash
            // receipt printer and none is connected, or sales need an external display and none is
            // connected. For example, AllowSaleWithoutCashReceiptPrinter false with no printer
            // gives Read even if the display is fine. Allowing both, or having both devices
            // connected, gives Write.
            if ((!workflowManager.AllowSaleWithoutCashReceiptPrinter && !deviceManager.CashReceiptPrinterConnected) || (!workflowManager.AllowSaleWithoutDisplay && !deviceManager.ExternalDisplayConnected))
            {
                restrictionForAll = UserRestrictionState.Read;
            }
            else
            {
                restrictionForAll = UserRestrictionState.Write;
            }
            // Looked up with the key that created openWorkingDaysItem. The toolbar lookups below
            // can return null and are checked before use.
            this.mainForm.MainMenu.FindMenuItem(StringResolver.ResolveString(-1291004130), true).SetRestrictionForAll(restrictionForAll);
            ToolItemBase openWorkingDaysToolItem = this.mainForm.MainToolbar.FindToolItem(StringResolver.ResolveString(-1291004130));
            if (openWorkingDaysToolItem != null)
            {
                openWorkingDaysToolItem.SetRestrictionForAll(restrictionForAll);
            }
            // Same key as the first entry of bookingsMenu, found anywhere in the menu because true
            // is passed.
            MenuItemBase bookingItem = this.mainForm.MainMenu.FindMenuItem(StringResolver.ResolveString(-1290944196), true);
            if (bookingItem != null)
            {
                bookingItem.SetRestrictionForAll(restrictionForAll);
            }
            ToolItemBase bookingToolItem = this.mainForm.MainToolbar.FindToolItem(StringResolver.ResolveString(-1290944196));
            if (bookingToolItem != null)
            {
                bookingToolItem.SetRestrictionForAll(restrictionForAll);
            }
        };
        // Attached to both the window's Shown event and RestrictionsReloaded, so the state is
        // recomputed when the window appears and after each reload of restrictions.
        o.Window.Shown += eventHandler;
        o.RestrictionsReloaded += eventHandler;
        // AddReportMenuEntry is called for each UI workflow manager created after this
        // subscription.
        UIWorkflowManagerBase.WorkflowManagerCreated += new EventHandler<EntityActionEventArgs<UIWorkflowManagerBase>>(this.AddReportMenuEntry);
        // sharedInstance is replaced with a new LicensedItemTypeManager at the very end, after all
        // menu, restriction and report setup.
        sharedInstance = new LicensedItemTypeManager();
    }
}
