/*
 * Drives the booking page's menu state and the interactive splitting and merging of booking items.
 * UpdateMenus recomputes visibility and sensitivity from the operation's state and its additional
 * details. The split and merge handlers call it after they change the operation, so the menus
 * match the new item count. Splitting filters splittable items, asks for one item and then a time
 * or day, and hands them to operation.SplitDetail. Merging asks for a host item, narrows the other
 * items to those with the same sale date, product, resource and quantity, and calls
 * operation.MergeDetails. Both handlers share the operation, bookingProfile and grid fields with
 * the rest of the partial class.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gtk;
using SR = global::Warehouse.Business.StringTable.SR;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Bookings;
using DateTime = System.DateTime;

internal sealed partial class BookingOperationPage : WbpOperationWithPriceRules<Booking, BookingSaleDetail, BookingDetail>
{
    /// <summary>
    /// Recomputes every action control from the current operation; call it again after any change
    /// to the details or the state, because nothing here updates itself.
    /// </summary>
    private void UpdateMenus()
    {
        // Holds every additional detail that is not a service reservation; most rules below test
        // only this set.
        var unpaidDetails = operation.AdditionalDetails.Where(o => !o.IsServiceReservation).ToArray();
        ArrivalActionButton.Sensitive = unpaidDetails.Any(o => o.ProductTrackStockLevel);
        DepartureActionButton.Sensitive = unpaidDetails.Any(o => o.IsLocationDependent);
        ConfirmedActionButton.Sensitive = unpaidDetails.Any(o => o.BookingStatus == BookingStatus.Available);
        // Needs the InProgress or Closed state and at least one time-dependent item, counted over
        // all details including service reservations; it controls both the payment and check-out
        // items.
        var sensitive = operation.State.IsIn(OperationState.InProgress, OperationState.Closed) && operation.AdditionalDetails.Any(o => o.IsTimeDependent);
        PaymentMenuItem.Visible = sensitive;
        // A TotalDue of zero or less hides collection even when live, non-cancelled items exist.
        CollectDueMenuItem.Visible = operation.State.IsIn(OperationState.InProgress, OperationState.Closed) && unpaidDetails.Any(o => o.BookingStatus != BookingStatus.Cancelled) && operation.TotalDue > 0;
        CheckOutMenuItem.Visible = sensitive;
        DetailsMenuItem.Visible = operation.State.IsIn(OperationState.InProgress, OperationState.Closed) && unpaidDetails.Length > 0;
        // The actions menu stays usable if either the time-dependent actions or due collection
        // apply.
        ActionsMenuItem.Sensitive = sensitive || CollectDueMenuItem.Visible;
        RefundDepositMenuItem.Visible = operation.State.IsIn(OperationState.InProgress, OperationState.Closed) && operation.TotalPaid > 0;
        RefundDepositButton.Sensitive = RefundDepositMenuItem.Visible;
        // Splitting needs one item and merging needs two, and both only while InProgress, not
        // Closed; for example, one item shows Split, hides Merge and still enables the shared
        // button.
        var canSplit = operation.State == OperationState.InProgress && unpaidDetails.Length > 0;
        var canMerge = operation.State == OperationState.InProgress && unpaidDetails.Length > 1;
        SplitDetailMenuItem.Visible = canSplit;
        MergeDetailsMenuItem.Visible = canMerge;
        SplitMergeButton.Sensitive = canSplit | canMerge;
    }

    /// <summary>
    /// Returns at once when the check pass reports no location change; otherwise it lists the
    /// affected locations and asks whether to update their types.
    /// </summary>
    public static void LocationProfileWarning(BookingProfile o)
    {
        string locationNames;
        Dictionary<long, long> newLocationTypesToLocationIds;
        if (!o.CheckLocationsChangeForLocationTypes(false, out locationNames, out newLocationTypesToLocationIds))
            return;
        if (Message.ShowQuestionDialog(SR._Q.Signal, string.Concat(string.Format(SR._Q.ChangeLocationsProfileQ, o.LocationPluralName), "\r\n", locationNames, "\r\n", string.Format(SR._Q.UpdateLocationsToBookingProfileQ, o.LocationPluralName))) == ResponseType.Yes)
            Booking.UpdateLocationTypeForLocations(newLocationTypesToLocationIds);
        // The second call, with true, runs whether the answer was Yes or No.
        o.CheckLocationsChangeForLocationTypes(true, out locationNames, out newLocationTypesToLocationIds);
    }

    private void OnMenuSplitItemActivated(object o, EventArgs args)
    {
        if (operation == null)
            return;
        // Only CanBeSplitted filters this list, so service reservations can appear in it.
        var splittableDetails = operation.AdditionalDetails.Where(detail => detail.CanBeSplitted).ToList();
        if (splittableDetails.Count == 0)
        {
            MessageError.ShowDialog(SR._Q.FailedToPerformOperation, ErrorSeverity.Warning, null, MessageButtons.OK);
            return;
        }
        // Every billing interval other than Hourly is measured in days.
        var isHourlyBooking = bookingProfile.BillingInterval == BillingInterval.Hourly;
        var anyDetail = false;
        foreach (BookingDetail item in splittableDetails)
        {
            // The test is strict, so a stay of exactly one hour (hourly) or one day (daily) does
            // not count; 10:00 to 12:00 hourly is 2 hours and passes. One passing item is enough
            // to go on.
            if (item.Arrival != null && item.Departure != null && ((isHourlyBooking && ((DateTime)item.Departure - (DateTime)item.Arrival).TotalHours > 1) || (!isHourlyBooking && ((DateTime)item.Departure - (DateTime)item.Arrival).TotalDays > 1)))
            {
                anyDetail = true;
                break;
            }
        }
        if (!anyDetail)
        {
            MessageError.ShowDialog(isHourlyBooking ? SR._Q.NonSpecifiedAdjustmentHourly : SR._Q.NonSpecifiedAdjustmentDaily, ErrorSeverity.Warning, null, MessageButtons.OK);
            return;
        }
        BookingDetail result = null;
        // With several candidates the user picks one by DetailId; a single candidate is taken
        // without asking.
        if (splittableDetails.Count > 1)
        {
            var detailList = splittableDetails.Select(detail => new KeyValuePair<long, string>(detail.DetailId, string.Concat(detail.LocationTypeName, ": ", detail.LocationName))).ToList();
            using (MessageComboBox dialog = new MessageComboBox(SR._Q.ChooseLocationSplit, null, SR._Q.Options))
            {
                dialog.DialogControl.Icon = FormHelper.LoadLocalImage("IconWarehouse.png").Pixbuf;
                dialog.ComboBox.Load(detailList, "Value", "Key");
                if (dialog.Run() != ResponseType.Ok)
                    return;
                var detailId = dialog.ComboBox.GetSelectedValue();
                if (detailId == null)
                    return;
                // A selection that matches nothing leaves result null, and the next check then
                // ends the handler.
                result = splittableDetails.FirstOrDefault(detail => detail.DetailId == (long)detailId);
            }
        }
        else if (splittableDetails.Count == 1)
            result = splittableDetails[0];
        else
        {
            MessageError.ShowDialog(SR._Q.NoDetailCanBeSplit, ErrorSeverity.Warning, null, MessageButtons.OK);
            return;
        }
        if (result == null || !result.Arrival.HasValue || !result.Departure.HasValue)
            return;
        // Builds the split points strictly inside the stay. Hourly: arrival 10:00 and departure
        // 12:30 give 11:00 and 12:00. Daily: arrival on day 1 at 14:00 and departure on day 4 give
        // day 2 and day 3, using dates only.
        var dateList = new List<ObjectsContainer<DateTime, string>>();
        if (isHourlyBooking)
            for (var time = ((DateTime)result.Arrival).AddHours(1L); time < result.Departure.Value; time = time.AddHours(1L))
                dateList.Add(new ObjectsContainer<DateTime, string>(time, BusinessDomain.GetFormattedDateTime(time)));
        else
            for (var nextDay = ((DateTime)result.Arrival).AddDays(1).Date; nextDay < result.Departure.Value.Date; nextDay = nextDay.AddDays(1))
                dateList.Add(new ObjectsContainer<DateTime, string>(nextDay, BusinessDomain.GetFormattedDate(nextDay)));
        // The chosen item need not be the one that passed the duration test, and whole dates can
        // leave no day between them; for example, day 1 at 00:00 to day 2 at 01:00 is over a day
        // but yields no date.
        if (dateList.Count == 0)
        {
            MessageError.ShowDialog(Translator.GetString("The selected booking item can't be split because its duration exceeds 1 day."), ErrorSeverity.Warning, null, MessageButtons.OK);
            return;
        }
        DateTime splitPoint;
        using (MessageComboBox dialog = new MessageComboBox(isHourlyBooking ? Translator.GetString("Choose the time from which we should create the new booking item. The previous items will keep hourly adjustments.") : Translator.GetString("Choose the day from which we should create the new booking item. The previous items will keep daily adjustments."), null, Translator.GetString("Splitting per time.")))
        {
            dialog.DialogControl.Icon = FormHelper.LoadLocalImage("IconWarehouse.png").Pixbuf;
            dialog.ComboBox.Load(dateList, "Value", "Key");
            if (dialog.Run() != ResponseType.Ok)
                return;
            var selVal = dialog.ComboBox.GetSelectedValue();
            if (selVal == null)
                return;
            // The combo stores the DateTime keys loaded above, so the cast matches what was put
            // in.
            splitPoint = (DateTime)selVal;
        }
        // The split runs only after both choices are confirmed; the menus and grid refresh only if
        // it does not throw.
        try
        {
            operation.SplitDetail(result, splitPoint, bookingProfile);
            UpdateMenus();
            grid.QueueDraw();
        }
        catch (Exception ex)
        {
            // The exception goes to the dialog, so its details stay visible to the user.
            MessageError.ShowDialog(Translator.GetString("An error occurred while splitting the booking items based on time criteria."), ErrorSeverity.Warning, ex, MessageButtons.OK);
        }
    }

    private void OnMenuButtonMergeActivated(object sender, EventArgs e)
    {
        if (operation == null)
            return;
        // Service reservations cannot be merged and are left out of the host list.
        var details = (from o in operation.AdditionalDetails
            where !o.IsServiceReservation
            select o).ToList();
        if (details.Count < 2)
        {
            MessageError.ShowDialog(Translator.GetString("The operation contains less than two booking items and can't be merged."), ErrorSeverity.Warning, null, MessageButtons.OK);
            return;
        }
        BookingDetail detailHost = null;
        // The first dialog chooses the host, the item that the single merged booking item will
        // reference.
        using (var messageComboBox = new MessageComboBox(Translator.GetString("Merge details together"), null, Translator.GetString("Choose the location to be referenced by the single resulted booking item.")))
        {
            messageComboBox.DialogControl.Icon = FormHelper.LoadLocalImage("IconWarehouse.png").Pixbuf;
            var list = (from o in details
                select new KeyValuePair<long, string>(o.DetailId, o.GetIdentificationName())).ToList();
            messageComboBox.ComboBox.Load(list, "Value", "Key");
            if (messageComboBox.Run() != ResponseType.Ok) return;
            var detailHostId = messageComboBox.ComboBox.GetSelectedValue();
            if (detailHostId == null)
                return;
            detailHost = details.FirstOrDefault(o => o.DetailId == (long)detailHostId);
        }
        if (detailHost == null)
            return;
        BookingDetail detailForMerge = null;
        // Candidates must differ from the host and match its sale date, product, resource and
        // product quantity exactly; items that differ in any one of these are never offered.
        var detailsForMerge = operation.AdditionalDetails
            .Where(o => o.DetailId != detailHost.DetailId && !o.IsServiceReservation).ToList()
            .Where(o => o.SaleDate == detailHost.SaleDate && o.ProductId == detailHost.ProductId && o.ResourceId == detailHost.ResourceId && o.ProductQuantity == detailHost.ProductQuantity).ToList();
        if (detailsForMerge.Count == 0)
        {
            MessageError.ShowDialog(Translator.GetString("Unable to find any booking item <location/> to merge with."), ErrorSeverity.Warning, null, MessageButtons.OK);
            return;
        }
        // A single matching candidate is merged without a second dialog.
        if (detailsForMerge.Count == 1)
            detailForMerge = detailsForMerge[0];
        else if (detailsForMerge.Count > 1)
        {
            using (var messageComboBox = new MessageComboBox(Translator.GetString("Merge details together"), null, Translator.GetString("Choose the location to be merged with the host detail.")))
            {
                messageComboBox.DialogControl.Icon = FormHelper.LoadLocalImage("IconWarehouse.png").Pixbuf;
                var list = (from o in detailsForMerge
                    select new KeyValuePair<long, string>(o.DetailId,
                        o.GetIdentificationName())).ToList();
                messageComboBox.ComboBox.Load(list, "Value", "Key");
                if (messageComboBox.Run() != ResponseType.Ok) return;
                var detailForMergeId = messageComboBox.ComboBox.GetSelectedValue();
                if (detailForMergeId == null)
                    return;
                detailForMerge = detailsForMerge.FirstOrDefault(o => o.DetailId == (long)detailForMergeId);
            }
        }
        if (detailForMerge == null)
            return;
        try
        {
            // MergeDetails reports failure through its return value as well as by throwing; only a
            // true result refreshes the menus and grid.
            if (operation.MergeDetails(detailHost, detailForMerge, bookingProfile))
            {
                UpdateMenus();
                grid.QueueDraw();
            }
            else
            {
                MessageError.ShowDialog(Translator.GetString("Unable to merge the booking items"), ErrorSeverity.Warning, null, MessageButtons.OK);
            }
        }
        catch (Exception ex)
        {
            // Only the exception message goes into the text; the exception object itself is not
            // passed to the dialog.
            MessageError.ShowDialog(string.Format(Translator.GetString("An error occurred while trying to merge the booking items:  {0}"), ex.Message), ErrorSeverity.Warning, null, MessageButtons.OK);
        }
    }

    /// <summary>
    /// Captures the operation and read-only flag under the "BookingWindowPage" class name so the
    /// page can be auto-saved and restored.
    /// </summary>
    public override AutoSavePageState GetCurrentState() => new AutoSavePageState { ClassName = "BookingWindowPage", Operation = operation, IsReadOnly = isReadOnly };

    /// <summary>
    /// Once the repository checklist window is saved, the page moves on to the departure step.
    /// </summary>
    private void OnFillingRepositoryChecklistWindowSaved(object state, string msg) => MoveToDeparture();

    private void OnButtonAcceptDeparturesClicked(object state, EventArgs e)
    {
        // Passes ApplyArrivalDate as the callback that RefreshBookingFields uses with the given
        // state.
        RefreshBookingFields(state, ApplyArrivalDate);
    }
}
