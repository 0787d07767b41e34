/*
 * Turns the page's current order into a committed sale, or the current details into a return or
 * credit note, and then resets the page. FinalizeOrder first runs PrepareOrderForSave, which
 * checks and changes currentOrder2 in place. It then builds a sale, reshapes it for table service
 * and passes it to FinalizeWithRollback. ProcessReturnPayment picks a Return or a CreditNote from
 * hasInvoice, runs the payment dialog and the workflow check, then finalizes through the device
 * manager with a retry loop. The page fields sourceSale, hasInvoice, invoice, impersonatedUserId,
 * operationType and linkedOrderRequest are shared between these steps and cleared once a return
 * succeeds or the page resets.
 */
using System;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets.CustomDraw;

internal sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
    /// <summary>
    /// Every failed check returns false without throwing. currentOrder2 may already have changed by
    /// then, through PrepareOrderForSave's removals or the details appended below.
    /// PrepareOrderForSave always gets silent false here, so its conflict message shows even when
    /// the caller asked for silence.
    /// </summary>
    private bool FinalizeOrder(long? paymentTypeId, bool silent)
    {
        var context = new SaleContext();
        // Only the first detail that matches IsDetailOutOfStock is named, and finalization stops
        // on it.
        var emptyDetail = currentOrder2.Details.FirstOrDefault(DelegateCache.Instance.IsDetailOutOfStock);
        if (emptyDetail != null)
        {
            MessageError.ShowDialog(string.Format(Translator.GetString("The product {0} does not contain any information, so it cannot be made the order."), emptyDetail.ItemName), ErrorSeverity.Error);
            return false;
        }
        if (!PrepareOrderForSave(true, false))
        {
            return false;
        }
        // The kitchen copy is cloned before the sale is made, so the kitchen sale built from it
        // never carries the service charge (the price rules add it to the sale only).
        var kitchenOrder = (RestaurantOrder)currentOrder2.Clone();
        context.sale = currentOrder2.CreateSale (false);
        // An existing restaurant order passes its id to the sale, so its details are kept as they
        // are. Otherwise zero-quantity details are removed, walking backward so each removal does
        // not shift an unvisited index. With quantities [2,0,0], i=2 and i=1 are removed and index
        // 0 stays.
        if (currentOrder2.Id > 0 && operationType == OperationType.RestaurantOrder)
        {
            context.sale.Id = currentOrder2.Id;
        }
        else
        {
            for (var i = context.sale.Details.Count - 1; i >= 0; i--)
            {
                if (context.sale.Details[i].Quantity.IsZero())
                {
                    context.sale.RemoveDetail(i, true);
                }
            }
        }
        if (operationType == OperationType.Table)
        {
            // A negative root id aborts with false and no message. The table's own location goes
            // to ChildLocationId and the sale is booked on the root location.
            var rootLocationId = Warehouse.TouchScreen.Entity.GetRootLocation(context.sale.LocationId);
            if (rootLocationId < 0)
            {
                return false;
            }
            context.sale.ChildLocationId = context.sale.LocationId;
            context.sale.LocationId = rootLocationId;
            if (!TouchScreenConfig.Addin.PreserveKitchenStatusOnFinish)
            {
                foreach (var detail in context.sale.Details)
                {
                    for (var j = detail.Properties.Count - 1; j >= 0; j--)
                    {
                        var property = detail.Properties[j];
                        // A property is kept unless its key is one of the three kitchen keys, or
                        // it has the key returned by StringDecoder.Decode and a null IntValue. The
                        // loop runs backward because RemoveAt shifts later entries.
                        if (property.Key != "KitchenStatusEntries" && property.Key != "KitchenStatus" && property.Key != "KitchenCategory" &&
                            (property.Key != StringDecoder.Decode(-56702877) || property.IntValue != null))
                        {
                            continue;
                        }
                        detail.Properties.RemoveAt(j);
                    }
                }
            }
        }
        // Details are combined only for a sale that has no id yet.

        if (TouchScreenConfig.Addin.CombineDetailsOnFinish && context.sale.Id < 0L)
        {
            // The list from GetCombinedDetails replaces the sale's details. The id check means a
            // sale that reused an existing order id keeps its details uncombined.
            var combinedDetails = context.sale.GetCombinedDetails();
            context.sale.Details.Clear();
            context.sale.Details.AddRange(combinedDetails);
        }
        // Details the sale holds beyond the order's count are copied back into currentOrder2. If
        // the order has 3 details and the sale has 5, sale details 3 and 4 are appended. When the
        // sale has fewer details, nothing is copied.
        for (var i = currentOrder2.Details.Count; i < context.sale.Details.Count; i++)
        {
            currentOrder2.Details.Add(new RestaurantOrderDetail(context.sale.Details[i]));
        }
        // The sale is committed with context hooks around the commit. The kitchen sale comes from
        // the clone taken before CreateSale.
        var finalizeOptions = new FinalizeOperationOptions
        {
            Action = FinalizeAction.CommitDocument,
            Sale = context.sale,
            BeforeSaleCommitted = context.CommitTransfers,
            AfterSaleCommitted = context.ApplyPriceRules2,
            KitchenSale = kitchenOrder.CreateSale (true)
        };
        if (!FinalizeWithRollback(finalizeOptions, paymentTypeId, silent))
        {
            return false;
        }
        // Tracking and the after-save price rules run only once finalization has succeeded.
        BusinessDomain.FeedbackProvider.TrackEvent("Operation", "Sale", null);
        PriceRule.ApplyAfterOperationSaved(finalizeOptions.Sale, null);
        return true;
    }
    /// <summary>
    /// Returns false when there are no details, the dialog is cancelled, the workflow refuses, a
    /// required receipt is missing, a hardware error is not retried, or any other exception occurs.
    /// </summary>
    private bool ProcessReturnPayment(long? paymentTypeId)
    {
        var committer = new OperationCommitter();
        if (currentOrder2.Details.Count == 0)
        {
            return false;
        }
        // hasInvoice chooses a CreditNote, reported as a correction, over a plain Return. Both
        // copy partner, location and today's date, and both use the logged-in user as user and
        // logged user.
        if (hasInvoice)
        {
            var creditNote = new CreditNote
            {
                PartnerId = currentOrder2.PartnerId,
                PartnerName = currentOrder2.PartnerName,
                PartnerName2 = currentOrder2.PartnerName2,
                LocationId = currentOrder2.LocationId,
                Location = currentOrder2.Location,
                Location2 = currentOrder2.Location2,
                UserId = BusinessDomain.LoggedInUser.Id,
                UserName = BusinessDomain.LoggedInUser.Name,
                UserName2 = BusinessDomain.LoggedInUser.Name2,
                LoggedUserId = BusinessDomain.LoggedInUser.Id,
                LoggedUserName = BusinessDomain.LoggedInUser.Name,
                LoggedUserName2 = BusinessDomain.LoggedInUser.Name2,
                WorkstationId = BusinessDomain.CurrentWorkstation.Id,
                Date = BusinessDomain.Today,
                SourceSale = sourceSale
            };
            foreach (var detail in currentOrder2.Details)
            {
                // Only details with a positive ItemId and a non-zero quantity are carried into the
                // return document.
                if (detail.ItemId > 0 && !detail.Quantity.IsZero())
                {
                    creditNote.Details.Add(new CreditNoteDetail(detail, true));
                }
            }
            committer.Operation = creditNote;
        }
        else
        {
            var returnOperation = new Return
            {
                PartnerId = currentOrder2.PartnerId,
                PartnerName = currentOrder2.PartnerName,
                PartnerName2 = currentOrder2.PartnerName2,
                LocationId = currentOrder2.LocationId,
                Location = currentOrder2.Location,
                Location2 = currentOrder2.Location2,
                UserId = BusinessDomain.LoggedInUser.Id,
                UserName = BusinessDomain.LoggedInUser.Name,
                UserName2 = BusinessDomain.LoggedInUser.Name2,
                LoggedUserId = BusinessDomain.LoggedInUser.Id,
                LoggedUserName = BusinessDomain.LoggedInUser.Name,
                LoggedUserName2 = BusinessDomain.LoggedInUser.Name2,
                WorkstationId = BusinessDomain.CurrentWorkstation.Id,
                Date = BusinessDomain.Today,
                SourceSale = sourceSale
            };
            foreach (var detail in currentOrder2.Details)
            {
                if (detail.ItemId > 0 && !detail.Quantity.IsZero())
                {
                    returnOperation.Details.Add(new ReturnDetail(detail, true));
                }
            }
            committer.Operation = returnOperation;
        }
        // An impersonation recorded earlier on the page is stamped onto the operation being
        // returned.
        if (impersonatedUserId != null)
        {
            committer.Operation.ImpersonatedUserId = impersonatedUserId;
        }
        bool printCashReceipt;
        BindList<Payment> finalPayments;
        long primaryPaymentTypeId;
        // The dialog is set so that change is always returned, and the user cannot switch that
        // off.
        using (var paymentDialog = new EditNewPayment(committer.Operation, paymentTypeId)
        {
            ChangeIsReturned = true,
            ChangeIsReturnedSensitive = false
        })
        {
            if (paymentDialog.Run() != ResponseType.Ok)
            {
                return false;
            }
            printCashReceipt = paymentDialog.PrintCashReceipt;
            // Only payments with a positive quantity and a negative Id are passed on to
            // finalization.
            finalPayments = new BindList<Payment>(from payment in paymentDialog.OriginalPayments
                                                  where payment.Quantity > 0 && payment.Id < 0
                                                  select payment);
            primaryPaymentTypeId = paymentDialog.PrimaryPaymentTypeId;
        }
        // The cast relies on both Return and CreditNote being receipt operations.
        var receiptOperation = (IReceiptOperation)committer.Operation;
        if (!PresentationDomain.WorkflowManager.BeforeReturnSave(receiptOperation, sourceSale, printCashReceipt))
        {
            return false;
        }
        // If a cash receipt was asked for but the workflow step left no Receipt, the return stops.
        if (printCashReceipt && receiptOperation.Receipt == null)
        {
            return false;
        }
        var options = new FinalizeOperationOptions
        {
            Operation = committer.Operation,
            FinalPayments = finalPayments,
            PrimaryPaymentTypeId = primaryPaymentTypeId
        };
        InvoiceBase document = null;
        // A credit note is saved as an invoice document. When a source invoice is known, the note
        // records that invoice's number and date. A plain return is committed through the
        // committer instead.
        if (hasInvoice)
        {
            var creditNote = (CreditNote)committer.Operation;
            if (invoice != null)
            {
                creditNote.SetPropertyValue("NoteInvoiceNumber", (long?)invoice.Number);
                creditNote.SetPropertyValue("NoteInvoiceDate", (DateTime?)invoice.Date);
            }
            var creditNoteDocument = new CreditNoteDocument(creditNote)
            {
                PaymentMethod = primaryPaymentTypeId,
                PrintOriginal = true
            };
            document = creditNoteDocument;
            options.Action = FinalizeAction.SaveInvoice;
            options.Document = document;
        }
        else
        {
            options.Action = FinalizeAction.CommitDocument;
            options.CommitOperation = committer.CommitOperation;
        }
        if (printCashReceipt)
        {
            // Only Regular-mode payments whose type is based on Cash are summed. Cash 20 plus card
            // 15 gives a cash expense of 20.
            var cashAmount = finalPayments.Where(payment => payment.Mode == PaymentMode.Regular && payment.Type.BaseType == BasePaymentType.Cash).Sum(DelegateCache.Instance.GetPaymentQuantity);
            options.CashExpenseAmount = cashAmount;
            options.CashReceiptSale = sourceSale;
            if (hasInvoice)
            {
                options.Action |= FinalizeAction.CashExpenseWithReceiptForCreditNote;
                options.CashReceiptCreditNote = document;
            }
            else
            {
                // The session-checked variant that has a receipt is chosen when a source sale or a
                // receipt exists. Otherwise the variant without a receipt is used.
                options.Action |= (sourceSale != null || receiptOperation.Receipt != null) ? FinalizeAction.CashExpenseWithReceiptWithSessionCheck : FinalizeAction.CashExpenseWithoutReceiptWithSessionCheck;
            }
            options.CashExpenseNote = hasInvoice ? Translator.GetString("Correction") : Translator.GetString("Return");
        }
        // Jumping back to this label repeats the whole device finalization after a hardware error.
        finalizeAttempt:
        try
        {
            BusinessDomain.DeviceManager.FinalizeOperation(options);
        }
        catch (HardwareErrorException hardwareError)
        {
            // When the user chooses retry, the operation is run again. Otherwise the return is
            // abandoned.
            if (!BusinessDomain.DeviceManager.HandleHardwareError(hardwareError).Retry)
            {
                return false;
            }
            goto finalizeAttempt;
        }
        catch (Exception exception)
        {
            MessageError.ShowDialog(Translator.GetString("An error has occurred during the procedure. This operation has not been completed."), ErrorSeverity.Critical, exception);
            return false;
        }
        // The return-related fields are cleared only after success, so the next operation does not
        // inherit the source sale, invoice or impersonation.
        BusinessDomain.FeedbackProvider.TrackEvent("Operation", hasInvoice ? "Correction" : "Return", null);
        sourceSale = null;
        hasInvoice = false;
        invoice = null;
        impersonatedUserId = null;
        return true;
    }
    /// <summary>
    /// The checks run in order, and the order is changed in place even when a later check fails.
    /// Price rules are applied before details with negative item ids are removed. Customizers are
    /// consulted only when isFinal is true.
    /// </summary>
    private bool PrepareOrderForSave(bool isFinal, bool silent)
    {
        // Save is refused when inactive tags exist and any detail passes IsDetailVisible.
        if (HasInactiveTags() && currentOrder2.Details.Any(IsDetailVisible))
        {
            return false;
        }
        if (HasActiveTags() && currentOrder2.Details.Any(detail => !CheckModifierClasses(detail, false)))
        {
            return false;
        }
        PriceRule.ApplyBeforeOperationSaved(currentOrder2, null, false, null);
        for (var i = currentOrder2.Details.Count - 1; i >= 0; i--)
        {
            if (currentOrder2.Details[i].ItemId < 0)
            {
                currentOrder2.RemoveDetail(i, true);
            }
        }
        // A modification saved elsewhere, to either the order or its linked request, blocks the
        // save. A null linked request counts as unmodified.
        if (currentOrder2.CheckForSavedModification(false, true) || (linkedOrderRequest?.CheckForSavedModification(false, true) ?? false))
        {
            if (!silent)
            {
                MessageError.ShowDialog(Translator.GetString("The new operation cannot be completed because another actor modified selected operation."), ErrorSeverity.Error);
            }
            return false;
        }
        if (TouchScreenConfig.Addin.SplitQuantityIncrementsOnOrder)
        {
            currentOrder2.SplitQuantityIncrements();
        }
        BusinessDomain.WorkflowManager.OnPrepareOrderForSave(currentOrder2);
        // All stops at the first customizer that fails validation.
        return !isFinal || screenCustomizers.All(ValidateWithCustomizer);
    }
    private void OnHelpClicked(object sender, EventArgs e)
    {
        // A pending keypad entry consumes the click, and no help is shown.
        if (TryCommitKeypadInput())
        {
            return;
        }
        FormHelper.ShowWindowHelp(GetHelpFile());
    }
    private void OnFinishClicked(CustomDrawButton button)
    {
        // The page resets only when pending changes are confirmed. Passing false skips the
        // linked-request annul and the auto logout.
        if (ConfirmPendingChanges(true))
        {
            ResetOperation(false);
        }
    }
    private bool CheckCorrectionAccess()
    {
        // This is also true for an order with no details, because All is true on an empty list.
        var onlyNewDetails = currentOrder2.Details.All(DelegateCache.Instance.IsDetailIdNegative);
        // Corrections are blocked unless AllowCorrections is on, or AllowNewOrderCorrections is on
        // and every detail is new. With only the new-order flag on and one saved detail, the login
        // path is taken.
        if (!TouchScreenConfiguration.AllowCorrections && (!TouchScreenConfiguration.AllowNewOrderCorrections || !onlyNewDetails))
        {
            MessageError.ShowDialog(Translator.GetString("Unfortunately, corrections of the selected operation have not been allowed."), ErrorSeverity.Error);
            User user;
            using (var login = UserLoginBase.Create(UserLoginBase.LoginAction.AccessItem))
            {
                if (login.Run() != ResponseType.Ok)
                {
                    return false;
                }
                user = login.SelectedUser;
            }
            // The login grants access for full corrections, or for new-order corrections when only
            // new details exist. A grant stamps that user on the order and writes a log entry.
            if (user.HasAccess(nameof(EAccessItem.OperationSalesAllowCorrections)) || onlyNewDetails && user.HasAccess(nameof(EAccessItem.OperationSalesAllowNewOrderCorrections)))
            {
                currentOrder2.ImpersonatedUserId = user.Id;
                ApplicationLogEntry.AddNew(Translator.GetString("Checking the selected operation"), user.Id);
                return true;
            }
            MessageError.ShowDialog(Translator.GetString("Unfortunately, corrections of the selected operation have not been allowed."), ErrorSeverity.Error);
            return false;
        }
        string message;
        switch (operationType)
        {
            case OperationType.Order:
                message = Translator.GetString("You cannot cancel an order after the order is made.");
                break;
            case OperationType.RestaurantOrder:
                message = Translator.GetString("You cannot cancel an order after the receipt is printed.");
                break;
            case OperationType.RestaurantReturn:
                message = Translator.GetString("You cannot cancel a return after the receipt is printed.");
                break;
            case OperationType.Storno:
                message = Translator.GetString("You cannot cancel a receipt.");
                break;
            case OperationType.Return:
                message = Translator.GetString("You cannot cancel a tab.");
                break;
            default:
                message = Translator.GetString("You cannot cancel the operation.");
                break;
        }
        // When corrections are allowed, the user still confirms through an operation-specific
        // message. Only Yes returns true.
        return Message.ShowDialog(message, string.Empty, Translator.GetString("Are you sure you want to log out?"), "GtkMessageDialog-no", MessageButtons.YesNo) == ResponseType.Yes;
    }
    private void ResetOperation(bool saved)
    {
        // After a save, the linked order request is annulled and the request list is refreshed.
        if (saved && linkedOrderRequest != null)
        {
            linkedOrderRequest.Annul();
            linkedOrderRequest = null;
            RefreshOrderRequests(false, false);
        }
        if (saved && TouchScreenConfig.Addin.AutoLogoutOnOperationSave)
        {
            ReturnToLogin();
            return;
        }
        if (itemsBook.PagesCount > 0)
        {
            itemsBook.CurrentPageIndex = 0;
        }
        finalizeButton.Sensitive = false;
        // Storno and Return modes fall back to Table mode and drop their return state.
        if (operationType.IsIn(new[] { OperationType.Storno, OperationType.Return }))
        {
            operationType = OperationType.Table;
            sourceSale = null;
            hasInvoice = false;
            impersonatedUserId = null;
        }
        currentLocation = null;
        SetMode(FilterMode.Clear);
        forceRefresh = true;
        selectedCustomer = null;
        customerTabs = null;
        SetCurrentOrder(null);
        RefreshView();
        ApplyPageView();
    }
    private static void ReturnToLogin()
    {
        // A zero timeout defers the work until the current handler returns. The user changes only
        // if every page agreed to close.
        ComponentHelper.SafeTimeout(() =>
        {
            if (PresentationDomain.MainForm.CloseAllPages(false))
            {
                PresentationDomain.ChangeUser();
            }
        }, 0);
    }
    private bool FinalizeWithRollback(FinalizeOperationOptions options, long? paymentTypeId, bool silent)
    {
        // The result comes from the FinalizeOrder overload that takes finalize options.
        if (FinalizeOrder(options, paymentTypeId, silent))
        {
            return true;
        }
        return false;
    }
}
