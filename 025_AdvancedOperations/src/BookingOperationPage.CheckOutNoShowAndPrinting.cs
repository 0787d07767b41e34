/*
 * Runs the check-out, no-show, payment-cancellation and printing actions of a booking operation
 * page. Each button handler lets the user pick booking details through BookingLocationChooser,
 * applies an action to each one behind a confirmation, then redraws the grid through
 * UpdateGridView. Registration cards follow a stored Yes, No or Ask setting before one card per
 * cached guest is previewed. Cancelling payments either deletes the payments and fiscal receipts
 * of the matching sales after an annulment print, or opens a payment editor. PrintSalesInvoice
 * repeats its selection loop until an invoice dialog has been shown or the user backs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using DateRanges = Warehouse.Business.Reporting.FilterDateRange.DateRanges;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed partial class BookingOperationPage:
    WbpOperationWithPriceRules<Booking, BookingSaleDetail, BookingDetail>
{
    #region Methods

    /// <summary>
    /// Returns early when printing is unavailable or the stored setting is No. Guest ids with no
    /// partner in Partner.Cache are skipped, so a detail with three guest ids, one of them not
    /// cached, gives two cards.
    /// </summary>
    private static void PrintRegistrationCards(
        Booking booking,
        BookingDetail bookingDetail,
        BookingProfile profile)
    {
        if (!PrinterHelper.IsPrintingAvailable())
            return;

        var clientsNotificationSettings = BusinessDomain.AppConfiguration.GetPrintDocument<BookingRegistrationCards>();

        if (clientsNotificationSettings == AskDialogState.No)
            return;

        // With Ask, a yes/no dialog decides, and its remember box can turn the answer into the
        // stored setting.
        if (clientsNotificationSettings == AskDialogState.Ask)
        {
            var printDialog = new MessageYesNoRemember(
                Translator.GetString("Registration cards printing"),
                string.Empty,
                string.Format(Translator.GetString("Do you want to print registration cards for all {{|{0}'|{0}|n|neut}} guests?", StringResolver.ResolveString(-1290941646)), profile.LocationSingleName),
                StringResolver.ResolveString(-1290936915));

            using (printDialog)
            {
                var dr = printDialog.Run();

                // Any answer other than Yes is stored as No, closing the dialog included. Later
                // calls then skip the dialog and stop at the No check above.
                if (printDialog.RememberChoice)
                    BusinessDomain.AppConfiguration.SetPrintDocument<BookingRegistrationCards>(
                        dr == ResponseType.Yes ? AskDialogState.Yes : AskDialogState.No);

                if (dr != ResponseType.Yes)
                    return;
            }
        }

        var bookingRegistrationCards = new BookingRegistrationCards();

        bookingRegistrationCards.RegistrationCards.AddRange(
            bookingDetail.GuestsIds
                .Select(Partner.Cache.GetById)
                .Where(partner => partner != null)
                .Select(partner => new BookingRegistrationCard(booking, bookingDetail, partner)));

        // The preview opens even when no guest resolved and the card list is empty.
        FormHelper.PrintPreviewObject(bookingRegistrationCards);
    }

    private void OnCheckOutClicked(object sender, EventArgs e)
    {
        // With a null detail, validation passes if any additional detail can be checked out.
        // Otherwise an error is shown and no chooser appears.
        if (!ValidateCheckOut(operation, null, bookingProfile))
            return;

        var bd = BookingLocationChooser.ChooseBookingDetails(
            operation,
            CanCheckOutDetail,
            bookingProfile,
            true,
            false);

        // An empty choice ends the handler without redrawing the grid.
        if (bd.Length == 0)
            return;

        // Each detail gets its own confirmation. Declining one skips only that detail, and the
        // returned flag is not used.
        foreach (var bookingDetail in bd)
        {
            CheckOutDetail(bookingDetail, bookingProfile);
        }

        UpdateGridView();
    }

    /// <summary>
    /// A null detail means "any additional detail of the booking". A given detail is checked alone.
    /// On failure the error dialog is shown here, so callers only need to stop when false comes
    /// back.
    /// </summary>
    public static bool ValidateCheckOut(Booking o, BookingDetail bookingDetail, BookingProfile profile)
    {
        if (bookingDetail == null)
        {
            if (o.AdditionalDetails.Any(o.CanCheckOut))
                return true;
        }
        else if (o.CanCheckOut(bookingDetail))
        {
            return true;
        }

        MessageError.ShowDialog(
            Str.ToFirstUpper(string.Format(Translator.GetString(StringResolver.ResolveString(-1291019260), StringResolver.ResolveString(-1290941646)),
                profile.LocationSingleName)));

        return false;
    }

    /// <summary>
    /// Returns false without asking when the detail's location is not cached, and false when the
    /// user declines. Only a Yes answer calls CheckOut. Nothing is reloaded here, so callers redraw
    /// afterwards themselves.
    /// </summary>
    public static bool CheckOutDetail(BookingDetail o, BookingProfile profile)
    {
        Location location = Location.Cache.GetById(o.LocationId);

        if (location == null)
            return false;

        if (Message.ShowQuestionDialog(
                Translator.GetString(StringResolver.ResolveString(-1290941040)),
                string.Format(Translator.GetString(StringResolver.ResolveString(-1291019174), StringResolver.ResolveString(-1290941646)), profile.LocationSingleName, location.Name),
                string.Empty,
                StringResolver.ResolveString(-1290936915),
                MessageButtons.Yes | MessageButtons.No,
                null) != ResponseType.Yes)
            return false;

        o.CheckOut();

        return true;
    }

    private void OnNoShowClicked(object sender, EventArgs eventArgs)
    {
        // Only details that the IsPendingStatus filter accepts are offered for a no-show.
        var bds = BookingLocationChooser.ChooseBookingDetails(
            operation,
            DelegateCache.DefaultInstance.IsPendingStatus,
            bookingProfile,
            true,
            false);

        if (bds.Length == 0)
            return;

        foreach (var bookingDetail in bds)
        {
            MarkNoShow(operation, bookingDetail, bookingProfile);
        }

        UpdateGridView();
    }

    /// <summary>
    /// After a confirmed no-show, the booking's details are loaded again before AdjustSaleDetails
    /// runs. This way the sale adjustment works from details loaded after the status change.
    /// </summary>
    public static bool MarkNoShow(Booking o, BookingDetail bookingDetail, BookingProfile profile)
    {
        Location location = Location.Cache.GetById(bookingDetail.LocationId);

        if (location == null)
            return false;

        var result = Message.ShowQuestionDialog(
            Translator.GetString(StringResolver.ResolveString(-1290940960)),
            string.Format(Translator.GetString(StringResolver.ResolveString(-1291018876), StringResolver.ResolveString(-1290941646)), profile.LocationSingleName, location.Name),
            string.Empty,
            StringResolver.ResolveString(-1290936915),
            MessageButtons.Yes | MessageButtons.No,
            null);

        if (result != ResponseType.Yes)
            return false;

        try
        {
            bookingDetail.NoShow();
            o.LoadDetails(false);
            o.AdjustSaleDetails(profile, bookingDetail);
            return true;
        }
        catch (ReadOnlyOperationException)
        {
            MessageError.ShowDialog(
                Translator.GetString(StringResolver.ResolveString(-1291018802)),
                StringResolver.ResolveString(-1290952827),
                ErrorSeverity.Error);
            return false;
        }
    }

    private void OnCancelPaymentsClicked(object sender, EventArgs e)
    {
        var saleFilter = new ActiveSaleFilter();

        // The partner is looked up once and kept in the field. Without a partner the handler does
        // nothing.
        if (partner == null)
            partner = Partner.Cache.GetById(operation.PartnerId);

        if (partner == null)
            return;

        saleFilter.Details = BookingLocationChooser.ChooseBookingDetails(
            operation,
            null,
            bookingProfile,
            true,
            true);

        if (saleFilter.Details.Length == 0)
            return;

        // IncludeAll is true only when every additional detail was picked. Picking 3 of 3 gives
        // true, and 2 of 3 gives false.
        saleFilter.IncludeAll = saleFilter.Details.Length == operation.AdditionalDetails.Count;

        var salesToModify = operation.AllSales.Where(saleFilter.IsActiveWithDetails).ToArray();

        if (salesToModify.Length == 0)
        {
            return;
        }

        // With exactly one sale no question is asked. With several, Yes deletes everything, and
        // any other answer opens the payment editor instead.
        if (salesToModify.Length == 1
            || Message.ShowQuestionDialog(
                Translator.GetString(StringResolver.ResolveString(-1291019570)),
                Translator.GetString(StringResolver.ResolveString(-1291019557)),
                string.Empty,
                StringResolver.ResolveString(-1290936915),
                MessageButtons.Yes | MessageButtons.No,
                null) ==
            ResponseType.Yes)
        {
            // Sales with no loaded payments receive cash payments from Payment.GetForOperation.
            // Only sales whose payment quantities add up to more than zero are kept. ToList runs
            // the filter once, so the payments are added once.
            var salesList = salesToModify.Where(x =>
            {
                if (x.Payments.Count == 0)
                    x.Payments.AddRange(Payment.GetForOperation(x, PaymentMode.Cash));

                return x.Payments.Sum(y => y.Quantity) > 0;
            }).ToList();

            // If the annulment print reports failure, nothing is logged or deleted. The reload and
            // redraw at the end are skipped as well.
            if (!Sale.PrintCashReceiptAnnulment(salesList))
                return;

            // The logged amount is the rounded total of all kept payments. For example, payments
            // of 40 and 60 log 100.
            this.operation.LogPaymentsDeleted(
                Currency.Round(
                    salesList.SelectMany(x => x.Payments).Sum(y => y.Quantity),
                    PriceType.Purchase));

            foreach (var payment in salesList.SelectMany(x => x.Payments))
            {
                payment.Delete();
            }

            foreach (var ecrReceipt in salesList.SelectMany(x => x.ECRReceiptsList))
            {
                ecrReceipt.Delete();
            }
        }
        else
        {
            // The filter spans the earliest to the latest sale date as an explicit range, so the
            // editor can list every sale offered to it.
            var filter = new DataFilter
            {
                Values = new object[]
                {
                    salesToModify.Min(x => x.Date),
                    salesToModify.Max(x => x.Date),
                    DateRanges.Range
                }
            };

            var chooseDialog = new ChooseEditPayment(
                salesToModify.Select(x => new KeyValuePair<OperationType, long>(x.OperationType, x.Id)),
                filter,
                PaymentBalanceState.NotPaid,
                PartnerType.Client,
                false);

            using (chooseDialog)
                chooseDialog.Run();
        }

        // Both branches end here. Payments are reloaded so the grid and totals reflect deletions
        // or edits. The debouncer may be null.
        operation.ReloadPayments();

        UpdateGridView();

        totalsUpdateDebouncer?.Signal();
    }

    /// <summary>
    /// Invoice printing runs first. The child-document caches of every detail are then cleared, so
    /// the redraw of the second grid picks up newly created documents.
    /// </summary>
    private void OnRefreshDetails(object sender, EventArgs e)
    {
        PrintSalesInvoice(CheckSalesForInvoice);

        foreach (var itemTypeDetail in operation.Details)
        {
            itemTypeDetail.InvalidateChildDocumentsCache();
        }

        secondGrid.QueueDrawIdle();
    }

    /// <summary>
    /// getOperations is called again on each pass, and a null result ends the loop. Value2 true
    /// takes all sales of the bookings without asking. False opens a sale chooser.
    /// </summary>
    public static void PrintSalesInvoice(Func<ObjectsContainer<IList<Booking>, bool>> getOperations)
    {
        while (true)
        {
            bool showAnnulMessage = false;

            var selectedOperations = getOperations();

            if (selectedOperations == null)
                break;

            IList<Booking> bookings = selectedOperations.Value1;

            var wasUnchanged = selectedOperations.Value2;

            IList<Sale> sales;

            if (wasUnchanged)
            {
                sales = bookings.SelectMany(x => x.AllSales).ToList();
            }
            else
            {
                var ids = bookings.SelectMany(x => x.AllSales.Select(y => y.Id)).ToArray();

                // The chooser lists only the ids of the bookings' sales. Cancelling it or
                // selecting nothing ends the loop.
                var sc = new ChooseSale(DocumentChoiceType.None, OperationType.Any, ids);

                using (sc)
                {
                    var selectionState = new SaleSelectionState();
                    sc.DialogControl.Title = Translator.GetString("Select payments");

                    if (sc.Run() != ResponseType.Ok)
                        break;

                    selectionState.OperationIds = new HashSet<long>(sc.SelectedItems.Select(x => x.Id));

                    if (selectionState.OperationIds.Count == 0)
                        break;

                    sales = bookings.SelectMany(selectionState.FilterSalesByIds).ToList();
                }
            }

            // No sales means no invoice and no further passes.
            if (sales.Count == 0)
                break;

            // This warning appears only when some sale has fiscal receipts. Cancelling it sends
            // the loop back to selection.
            if (sales.Any(x => x.TotalECRReceiptsCount > 0))
            {
                var sd = new MessageOkCancel(
                    Translator.GetString("Payments annulment"),
                    string.Empty,
                    Translator.GetString("All payments will be annulled. Fiscal receipts will also be modified."),
                    StringResolver.ResolveString(-1290936915));

                using (sd)
                {
                    sd.DialogControl.Icon = FormHelper.LoadLocalImage("WarehouseFiscalECR.svgz").Pixbuf;

                    if (sd.Run() != ResponseType.Ok)
                        showAnnulMessage = true;
                }
            }

            // The converted totals are summed and rounded as a sale price. A result such as -5
            // triggers the negative-amount notice.
            if (Currency.Round(sales.Sum(y => y.ConvertedTotalAmount), PriceType.Sale) < 0)
            {
                var sl = new Message(
                    Translator.GetString("Payments annulment"),
                    string.Empty,
                    Translator.GetString("Payments amount is negative. New document with negative amount will be created."),
                    null);

                using (sl)
                {
                    sl.DialogControl.Icon = FormHelper.LoadLocalImage("WarehouseFiscalECR.svgz").Pixbuf;
                    sl.Buttons = MessageButtons.Ok;
                    // The flag is set only if the negative-total notice is dismissed without
                    // acknowledging it. The loop then goes back to selection rather than on to
                    // the invoice.
                    if (sl.Run() != ResponseType.Ok)
                        showAnnulMessage = true;
                }
            }

            // When a warning was not accepted, no invoice is created on this pass. The user is
            // taken back to the selection instead.
            if (showAnnulMessage)
                continue;

            // The invoice is built from the chosen sales and shown together with the bookings. The
            // loop ends whatever the dialog returns.
            InvoiceBase im = new Invoice();
            im.LoadOperations(sales, true);
            InvoiceDialog d1 = new InvoiceDialog(im, bookings);
            using (d1)
                d1.Run();
            break;
        }
    }
    #endregion
}
