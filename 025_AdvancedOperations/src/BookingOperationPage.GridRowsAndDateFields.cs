/*
 * Wires the booking page's grids and row navigators, and adds or removes extra detail rows while
 * keeping a location counter in cbeLocations in step. It checks access before the page is added.
 * It chains keyboard focus from the arrival date field to the departure date field and then into
 * the details grid. It refreshes the arrival, departure and stay fields from the booking, taking
 * values from detail rows when the booking itself has none. The isInitialized flag is shared state
 * that keeps the refresh from re-entering while it writes widget text.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Linq;

using Gdk;

using GLib;

using Gtk;

using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

using Key = Gdk.Key;

#endregion

internal sealed partial class BookingOperationPage : WbpOperationWithPriceRules<Booking, BookingSaleDetail, BookingDetail>
{
    protected override void BindGrid()
    {
        // Each view gets its own collection: grid shows AdditionalDetails, listView shows
        // DetailsByType and secondGrid shows Details.
        BindGrid(grid, operation.AdditionalDetails);
        BindGrid(listView, operation.DetailsByType);
        BindGrid(secondGrid, operation.Details);

        GridNavigator.RowCreator = ConfirmAddLocation;
        GetGridNavigator().CanCreateNewRow += () => true;
        // The row creator allows a new row only when the user answers Yes and the location count
        // entry holds an integer, which it then raises by one, e.g. "3" becomes "4".
        GetGridNavigator().RowCreator = () =>
        {
            var answer = Message.ShowQuestionDialog(
                string.Format(Translator.GetString(StringResolver.ResolveString(-1291020471), StringResolver.ResolveString(-1290941646)), bookingProfile.LocationSingleName),
                string.Format(Translator.GetString(StringResolver.ResolveString(-1291016624), StringResolver.ResolveString(-1290941646)), bookingProfile.LocationSingleName),
                string.Empty, StringResolver.ResolveString(-1290936915), MessageButtons.YesNo, null);
            if (answer != ResponseType.Yes)
                return false;

            // Non-numeric text refuses the new row even after a Yes answer, so the count and the
            // rows never drift apart.
            if (!int.TryParse(cbeLocations.Entry.Text, out int count))
                return false;

            cbeLocations.Entry.Text = (count + 1).ToString();
            return true;
        };

        // This handler always answers false, so that navigator never creates rows by itself.
        SecondGridNavigator.CanCreateNewRow += () => false;

        // Statistics are initialized before the first update, and the first entry is focused only
        // after all bindings are in place.
        InitializeStatistics();

        UpdateStatistics();

        FocusFirstEntry();
    }

    protected override void DeleteGridRow(bool showDialogBeforeDeletion, bool asCorrection = true)
    {
        var cell = grid.EditedCell;

        // Nothing is deleted when no cell of grid is being edited.
        if (!cell.IsValid) return;

        var row = cell.Row;
        var column = cell.Column;

        var detail = operation.AdditionalDetails[row];

        if (asCorrection && !CheckCorrectionsPossible(detail))
            return;

        // The last remaining additional detail is never removed; focus moves back instead.
        if (operation.AdditionalDetails.Count <= 1)
        {
            GridNavigator.EditPrev(0, 0, Key.Left);
            return;
        }

        // Picks the row to select afterwards: with 5 rows, deleting row 4 selects row 3, while
        // deleting row 2 keeps index 2, which now holds the following row.
        var newSelectedIndex = row == operation.AdditionalDetails.Count - 1 ? row - 1 : row;

        // If the transactional removal fails, the counter and the focus stay unchanged.
        if (!RunInTransaction(() => operation.AdditionalDetails.RemoveAt(row)))
            return;

        // Mirrors the increment done when a row is created, e.g. "4" becomes "3"; non-numeric text
        // is left as it is.
        if (int.TryParse(cbeLocations.Entry.Text, out int value)) cbeLocations.Entry.Text = (value - 1).ToString();

        if (showDialogBeforeDeletion)
            EditGridField(newSelectedIndex, column);
        else GridNavigator.EditPrev(0, newSelectedIndex, Key.Left);
    }

    public override void OnPageAdding()
    {
        // Denied access throws before OnPageAddingFinish runs, so the page is not finished.
        if (!BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1290944196)))
        {
            throw new WorkPageAddException(Translator.GetString(StringResolver.ResolveString(-1291021482)));
        }

        OnPageAddingFinish();
    }

    protected override void DateFocusNext()
    {
        FocusArrival(true);
    }

    private void FocusArrival(bool forward)
    {
        // An insensitive arrival field is skipped in the direction of travel rather than given
        // focus.
        if (!txtArrivalDate.Sensitive)
        {
            if (forward)
                MoveToDeparture();
            else
                MoveToPreviousDateField();
            return;
        }
        EditFormField(FormFields.Date);
        txtArrivalDate.GrabFocus();
    }

    [ConnectBefore]
    private void OnArrivalDateFocused(object sender, FocusedArgs args)
    {
        EditFormField(FormFields.Date);
    }

    [ConnectBefore]
    private void OnArrivalDateButtonPress(object sender, ButtonPressEventArgs args)
    {
        // GDK reports double and triple clicks as separate event types, so only a plain single
        // press marks the field as edited.
        if (args.Event.Type == EventType.ButtonPress) OnArrivalDateFocused(null, null);
    }

    [ConnectBefore]
    private void OnArrivalDateKeyPress(object sender, KeyPressEventArgs args)
    {
        // ConnectBefore plus RetVal = true stop GTK's default focus handling for these keys, so
        // focus moves only along this page's own chain.
        switch (args.Event.Key)
        {
            case Key.ISO_Left_Tab:
            case Key.KP_Up:
            case Key.Up:
                args.RetVal = true;
                MoveToPreviousDateField();
                break;
            case Key.Tab:
            case Key.Return:
            case Key.KP_Enter:
                args.RetVal = true;
                // An empty date opens the picker button instead of moving on.
                if (txtArrivalDate.Text.Length > 0)
                    MoveToDeparture();
                else btnArrivalDate.Click();
                break;
        }
    }

    private void MoveToPreviousDateField()
    {
        DateFocus(false);
    }

    private void MoveToDeparture()
    {
        FocusDeparture(true);
    }

    private void FocusDeparture(bool forward)
    {
        // Going forward past an insensitive departure field enters the details grid; going back
        // returns to arrival.
        if (!txtDepartureDate.Sensitive)
        {
            if (forward)
                EditDepartureCell();
            else
                MoveToArrival();
            return;
        }
        EditFormField(FormFields.Time);
        txtDepartureDate.GrabFocus();
    }

    [ConnectBefore]
    private void OnDepartureDateFocused(object sender, FocusedArgs args)
    {
        EditFormField(FormFields.Time);
    }

    [ConnectBefore]
    private void OnDepartureDateButtonPress(object sender, ButtonPressEventArgs args)
    {
        if (args.Event.Type == EventType.ButtonPress) OnDepartureDateFocused(null, null);
    }

    [ConnectBefore]
    private void OnDepartureDateKeyPress(object sender, KeyPressEventArgs args)
    {
        switch (args.Event.Key)
        {
            case Key.ISO_Left_Tab:
            case Key.KP_Up:
            case Key.Up:
                args.RetVal = true;
                MoveToArrival();
                break;
            case Key.Tab:
            case Key.Return:
            case Key.KP_Enter:
                args.RetVal = true;
                if (txtDepartureDate.Text.Length > 0)
                    EditDepartureCell();
                else btnDepartureDate.Click();
                break;
        }
    }

    private void MoveToArrival()
    {
        FocusArrival(false);
    }

    private void EditDepartureCell()
    {
        // Row 0 is edited through EditGridField in grid mode and through TryEditCell otherwise.
        if (gridModeToggle.Active)
        {
            EditGridField(0, ArrivalColumn.Index);
        }
        else TryEditCell(0, arrivalColumn.Index);
    }

    private void RefreshBookingFields(object sender, Func<bool> isFree)
    {
        // Setting Text below can fire change handlers that call back into this method; the flag
        // stops that recursion, and finally clears it even if an exception is thrown.
        if (isInitialized)
            return;

        try
        {
            isInitialized = true;

            // free is null when no check is supplied; only an explicit false forces the field the
            // user is editing (sender) to be overwritten.
            bool? free = isFree == null ? (bool?) null : isFree();

            txtArrivalDate.Sensitive = true;
            txtArrivalTime.Sensitive = true;

            if (operation.Arrival.HasValue)
            {
                if (txtArrivalDate != sender || free == false) txtArrivalDate.Text = BusinessDomain.GetFormattedDate(operation.Arrival.Value);
                if (txtArrivalTime != sender || free == false) txtArrivalTime.Text = BusinessDomain.GetFormattedTime(operation.Arrival.Value);
            }
            else
            {
                // operation.Arrival is null in this branch, so the value always comes from the
                // earliest arrival among the detail rows, or is empty when none has one.
                if (txtArrivalDate != sender && txtArrivalTime != sender || free == false)
                {
                    var time = operation.Arrival ?? (operation.AdditionalDetails.Count(d => d.Arrival.HasValue) == 0 ? (DateTime?)null : operation.AdditionalDetails.Where(detail => detail.Arrival.HasValue).Min(l => l.Arrival.Value));
                    txtArrivalDate.Text = time.HasValue ? BusinessDomain.GetFormattedDate(time.Value) : string.Empty;
                    // A value taken from detail rows makes the field insensitive, so it shows
                    // read-only; an empty field stays editable.
                    txtArrivalDate.Sensitive = operation.Arrival.HasValue || string.IsNullOrWhiteSpace(txtArrivalDate.Text);
                    txtArrivalTime.Text = time.HasValue ? BusinessDomain.GetFormattedTime(time.Value) : string.Empty;
                    txtArrivalTime.Sensitive = operation.Arrival.HasValue || string.IsNullOrWhiteSpace(txtArrivalTime.Text);
                }
            }

            txtDepartureDate.Sensitive = true;
            txtDepartureTime.Sensitive = true;

            if (operation.Departure.HasValue)
            {
                if (txtDepartureDate != sender || free == false) txtDepartureDate.Text = BusinessDomain.GetFormattedDate(operation.Departure.Value);
                if (txtDepartureTime != sender || free == false) txtDepartureTime.Text = BusinessDomain.GetFormattedTime(operation.Departure.Value);
            }
            else
            {
                if (txtDepartureDate != sender && txtDepartureTime != sender || free == false)
                {
                    // Departure mirrors arrival but takes the latest departure among the detail
                    // rows.
                    var time = operation.Departure ?? (operation.AdditionalDetails.Count(d => d.Departure.HasValue) <= 0 ? (DateTime?)null : operation.AdditionalDetails.Where(detail => detail.Departure.HasValue).Max(l => l.Departure.Value));
                    txtDepartureDate.Text = time.HasValue ? BusinessDomain.GetFormattedDate(time.Value) : string.Empty;
                    txtDepartureDate.Sensitive = operation.Departure.HasValue || string.IsNullOrWhiteSpace(txtDepartureDate.Text);
                    txtDepartureTime.Text = time.HasValue ? BusinessDomain.GetFormattedTime(time.Value) : string.Empty;
                    txtDepartureTime.Sensitive = operation.Departure.HasValue || string.IsNullOrWhiteSpace(txtDepartureTime.Text);
                }
            }

            int interval;
            // Nights counts calendar-date changes: arriving at 22:00 on day 1 and leaving at 10:00
            // on day 3 gives 2. Hours truncates the elapsed time, so 26.5 hours gives 26. If
            // either end is missing, the stay is 1.
            if (operation.Departure.HasValue && operation.Arrival.HasValue)
            {
                switch (bookingProfile.BillingInterval)
                {
                    case BillingInterval.Nights:
                        interval = (int) (operation.Departure.Value.Date - operation.Arrival.Value.Date).TotalDays;
                        break;
                    case BillingInterval.Hours:
                        interval = (int) (operation.Departure.Value - operation.Arrival.Value).TotalHours;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(StringResolver.ResolveString(-1291023827));
                }
            }
            else
                interval = 1;

            // The stay is written with the invariant culture, and the entry the user is typing
            // into is left alone unless free is false.
            if (cbeStay.Entry != sender || free == false)
                cbeStay.Entry.Text = interval.ToString(CultureInfo.InvariantCulture);
        }
        finally
        {
            isInitialized = false;
        }
    }

    private bool SetDateFromText(CellPosition position, string dateStr)
    {
        var date = BusinessDomain.GetDateValue(dateStr);
        // DateTime.MinValue is treated as a failed parse; the method returns false without setting
        // a date.
        if (date == DateTime.MinValue) return false;

        SetArrivalDate(position, date);
        return true;
    }
}
