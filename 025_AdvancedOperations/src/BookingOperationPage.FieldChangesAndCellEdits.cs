/*
 * Handles the booking page's GTK events: changes to the header fields (arrival and departure date
 * and time, stay count, location count) and end-of-edit and autocomplete events from the grid
 * cells. Header handlers first end any grid edit in progress. They then parse the widget text and
 * apply the value to bookingProfile through operation.AdjustBookingDetails inside
 * RunInTransaction. The date, time and stay handlers are passed to RefreshBookingFields as
 * bool-returning callbacks, and the two time handlers also evaluate the profile and show a message
 * for specific results. Cell handlers turn args.NewValue into text and store the setter's outcome
 * in args.Result.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Message = Warehouse.Presentation.Dialogs.Message;

internal sealed partial class BookingOperationPage: WbpOperationWithPriceRules<Booking, BookingSaleDetail, BookingDetail>
{
	#region General event handlers
	/// <summary>
	/// Returns false when the text cannot be parsed (GetDateValue gives DateTime.MinValue) or the
	/// user declines a past date; otherwise it returns whatever RunInTransaction reports.
	/// </summary>
	private bool ApplyArrivalDate()
	{
		// Ends any grid cell edit in progress before the profile is changed.
		CancelEditing();
		var value = BusinessDomain.GetDateValue(txtArrivalDate.Text);
		if (value == DateTime.MinValue)
			return false;
		// Only dates strictly before today trigger the question, so today passes without a dialog;
		// any answer other than Yes aborts.
		if (value < BusinessDomain.Today &&
			Message.ShowQuestionDialog(Translator.GetString(Strings.PAST_ARRIVAL_DATE, Strings.ARRIVAL_CONTEXT),
				Translator.GetString(Strings.PAST_ARRIVAL_DETAILS), string.Empty,
				Strings.CONFIRM_QUESTION, MessageButtons.YesNo) != ResponseType.Yes)
			return false;

		// The current arrival and departure times are read back from their widgets and passed with
		// the new date in one adjustment.
		return RunInTransaction(() =>
		{
			operation.AdjustBookingDetails(
				bookingProfile, arrivalDate: value, arrivalTime: GetArrivalTime(), departureTime: GetDepartureTime());
		});
	}

	private void OnArrivalDateChanged(object o, EventArgs args)
	{
		RefreshBookingFields(o, ApplyArrivalDate);
	}

	private bool ApplyArrivalTimeChange()
	{
		CancelEditing();
		var value = GetArrivalTime();
		// An empty or unusable time counts as success and changes nothing.
		if (value == null) return true;
		return RunInTransaction(() =>
		{
			operation.AdjustBookingDetails(bookingProfile, arrivalTime: value);
			// The evaluation only informs: the new arrival time stays applied whatever the result,
			// and results other than the cases listed show no dialog.
			switch (operation.ProfileEvaluate(bookingProfile))
			{
				case BookingEvaluationResult.Ok:
					break;
				case BookingEvaluationResult.ArrivalAfterStay:
					Message.ShowMessageDialog(
						Translator.GetString(Strings.ARRIVAL_AFTERSTAY_CHECK_TIME),
						Translator.GetString(Strings.PAST_ARRIVAL_DETAILS));
					break;
				case BookingEvaluationResult.ArrivalBeforeCurrentTime:
					Message.ShowMessageDialog(
						Translator.GetString(Strings.ARRIVAL_BEFORE_CURRENT_CHECK_TIME),
						Translator.GetString(Strings.PAST_ARRIVAL_DETAILS));
					break;
			}
		});
	}

	private void OnArrivalTextChanged(object o, string args)
	{
		EditDepartureCell();
	}

	private void OnDepartureDateChanged(object o, EventArgs args)
	{
		RefreshBookingFields(o, ApplyDepartureDate);
	}

	private bool ApplyDepartureDate()
	{
		CancelEditing();
		var value = BusinessDomain.GetDateValue(txtDepartureDate.Text);
		// The short-circuit returns true without touching the profile when the departure date
		// cannot be parsed, whereas ApplyArrivalDate returns false in that case.
		return value == DateTime.MinValue || RunInTransaction(() =>
		{
			operation.AdjustBookingDetails(
				bookingProfile, departureDate: value, departureTime: GetDepartureTime());
		});
	}

	private void OnDepartureTimeChanged(object o, EventArgs args)
	{
		RefreshBookingFields(o, ApplyDepartureTime);
	}

	private bool ApplyDepartureTime()
	{
		CancelEditing();
		var value = GetDepartureTime();
		if (value == null) return true;
		return RunInTransaction(() =>
		{
			operation.AdjustBookingDetails(bookingProfile, departureTime: value);
			// As with arrival time, the departure time is already applied; the switch only chooses
			// which message, if any, to show.
			switch (operation.ProfileEvaluate(bookingProfile))
			{
				case BookingEvaluationResult.Ok:
					break;
				case BookingEvaluationResult.DepartureBeforeArrival:
					Message.ShowMessageDialog(
						Translator.GetString(Strings.DEPARTURE_BEFORE_ARRIVAL_TIME),
						Translator.GetString(Strings.WRONG_DEPARTURE_CHECK_TIME));
					break;
				case BookingEvaluationResult.PeriodIsOverTheMaximum:
					Message.ShowMessageDialog(
						Translator.GetString(Strings.STAY_BEFORE_ARRIVAL_TIME),
						Translator.GetString(Strings.TOO_LITTLED_PERIOD_CHECK_TIME));
					break;
			}
		});
	}

	private void OnStayCountChanged(object o, EventArgs args)
	{
		RefreshBookingFields(o, ApplyStayCount);
	}

	private bool ApplyStayCount()
	{
		CancelEditing();
		// Non-numeric text and counts of zero or less return false, so "3" sets stay to 3 while
		// "0" or "-2" are rejected.
		if (!int.TryParse(cbeStay.Entry.Text, out var value))
			return false;
		if (value <= 0)
			return false;
		return RunInTransaction(() =>
		{
			operation.AdjustBookingDetails(bookingProfile, stay: value);
		});
	}

	/// <summary>
	/// This handler is not routed through RefreshBookingFields, and it ignores RunInTransaction's
	/// result; unparsable text silently does nothing.
	/// </summary>
	private void OnLocationCountChanged(object o, EventArgs args)
	{
		CancelEditing();
		if (!int.TryParse(cbeLocations.Entry.Text, out var value)) return;
		RunInTransaction(() =>
		{
			operation.AdjustBookingDetails(bookingProfile, locations: value);
		});
	}

	private void OnDurationCellEdited(object o, CellEditEndEventArgs args)
	{
		// Every cell-edit handler follows this shape: a null NewValue becomes an empty string, and
		// the setter's return value decides args.Result.
		args.Result = SetDateFromText(args.Cell, args.NewValue?.ToString() ?? string.Empty);
	}

	private void OnArrivalCellEdited(object o, CellEditEndEventArgs args)
	{
		// The cast expects NewValue to be a DateTime or null; a null value passes an empty string,
		// and other values are formatted with Strings.TIME_FORMAT.
		var value = (DateTime?) args.NewValue;
		args.Result = SetArrivalTime(args.Cell, value?.ToString(Strings.TIME_FORMAT) ?? string.Empty);
	}

	private void OnRateCellEdited(object o, CellEditEndEventArgs args)
	{
		args.Result = SetDepartureDateFromText(args.Cell, args.NewValue?.ToString() ?? string.Empty);
	}

	private void OnDateCellEdited(object o, CellEditEndEventArgs args)
	{
		var value = (DateTime?) args.NewValue;
		args.Result = SetDepartureTime(args.Cell, value?.ToString(Strings.TIME_FORMAT) ?? string.Empty);
	}

	private void OnQuantityCellEdited(object o, CellEditEndEventArgs args)
	{
		args.Result = SetLocationByName(args.Cell, args.NewValue?.ToString() ?? string.Empty);
	}

	private void OnItemAutoCompleteSelected(object o, EntryAutoCompleteSelectedEventArgs<BookingTypeAvailability> args)
	{
		// Autocomplete events carry no cell, so the target is the grid's currently edited cell,
		// and no result is reported.
		SetLocation(grid.EditedCell, args.SelectedEntity.Type);
	}

	private void OnNumberCellEdited(object o, CellEditEndEventArgs args)
	{
		args.Result = SetLocationByText(args.Cell, args.NewValue?.ToString() ?? string.Empty);
	}

	private void OnLocationAutoCompleteSelected(object o, EntryAutoCompleteSelectedEventArgs<BookingLocation3> args)
	{
		ApplyLocationValue(grid.EditedCell, args.SelectedEntity);
	}

	private void OnNoteCellEdited(object o, CellEditEndEventArgs args)
	{
		args.Result = TrySetAdultsCount(args.Cell, args.NewValue?.ToString() ?? string.Empty);
	}

	private void OnPriceCellEdited(object o, CellEditEndEventArgs args)
	{
		args.Result = TrySetChildrenCount(args.Cell, args.NewValue?.ToString() ?? string.Empty);
	}

	private void OnCategoryCellEdited(object o, CellEditEndEventArgs args)
	{
		args.Result = TrySetRateTypeByName(args.Cell, args.NewValue?.ToString() ?? string.Empty);
	}

	private void OnRateTypeSelected(object o, EntryAutoCompleteSelectedEventArgs<RateTypeSettings> args)
	{
		// Only after a successful set does editing move on from the rate type column in the same
		// row, as if Tab had been pressed.
		if (TrySetRateType(grid.EditedCell, args.SelectedEntity))
			GridNavigator.EditNext(RateTypeColumn.Index, grid.EditedCell.Row, Gdk.Key.Tab);
	}

	private void OnSalePriceCellEdited(object o, CellEditEndEventArgs args)
	{
		args.Result = SalePriceColumnEvaluate(args.Cell, args.NewValue?.ToString() ?? string.Empty);
	}

	private void OnCellEditBegin(object o, CellEditBeginEventArgs args)
	{
		// Rows outside AdditionalDetails are refused; with 3 additional details, rows 0 to 2 may
		// edit and row -1 or 3 is cancelled.
		if (args.Cell.Row < 0 || args.Cell.Row > operation.AdditionalDetails.Count - 1)
		{
			args.Cancel = true;
			return;
		}
		var detail = operation.AdditionalDetails[args.Cell.Row];
		// Comparing with != true also cancels when the item is missing from the cache. A detail
		// that uses a constant price is blocked as well.
		if (Warehouse.Business.Entities.Item.Cache.GetById(detail.ItemId)?.IsVariablePrice != true || detail.UsesConstantPrice)
			args.Cancel = true;
	}

	private void OnCodeCellEdited(object o, CellEditEndEventArgs args)
	{
		args.Result = SetArrivalDate(args.Cell, args.NewValue?.ToString() ?? string.Empty);
	}

	private void OnDepartureCellEdited(object o, CellEditEndEventArgs args)
	{
		var value = (DateTime?) args.NewValue;
		args.Result = SetArrivalTime2(args.Cell, value?.ToString(Strings.TIME_FORMAT) ?? string.Empty);
	}

	private void OnTaxCellEdited(object o, CellEditEndEventArgs args)
	{
		args.Result = SetDepartureDate(args.Cell, args.NewValue?.ToString() ?? string.Empty);
	}

	private void OnCheckinCellEdited(object o, CellEditEndEventArgs args)
	{
		var value = (DateTime?) args.NewValue;
		args.Result = ApplyDepartureTime(args.Cell, value?.ToString(Strings.TIME_FORMAT) ?? string.Empty);
	}

	private void OnDiscountCellEdited(object o, CellEditEndEventArgs args)
	{
		args.Result = EvaluateLocationName(args.Cell, args.NewValue?.ToString() ?? string.Empty);
	}

	private void OnTypeAutoCompleteSelected(object o, EntryAutoCompleteSelectedEventArgs<BookingTypeAvailability> args)
	{
		// Unlike the grid handlers above, these use listView's edited cell.
		EvaluateLocation(listView.EditedCell, args.SelectedEntity.Type);
	}

	private void OnUnitCellEdited(object o, CellEditEndEventArgs args)
	{
		args.Result = EvaluateQuantityExpression(args.Cell, args.NewValue?.ToString() ?? string.Empty);
	}

	private void OnTaxRateCellEdited(object o, CellEditEndEventArgs args)
	{
		args.Result = EvaluateRateTypeName(args.Cell, args.NewValue?.ToString() ?? string.Empty);
	}

	private void OnRateTypeEntrySelected(object o, EntryAutoCompleteSelectedEventArgs<RateTypeSettings> args)
	{
		EvaluateRateType(listView.EditedCell, args.SelectedEntity);
	}

	private bool ConfirmAddLocation()
	{
		if (Message.ShowQuestionDialog(
				string.Format(Translator.GetString(Strings.CONFIRM_ADD_LOCATION_TYPE_DETAIL, Strings.LOCATION_TYPE_CONTEXT),
					bookingProfile.LocationSingleName),
				string.Format(Translator.GetString(Strings.ADD_LOCATION_TYPE_DETAIL_QUESTION, Strings.LOCATION_TYPE_CONTEXT), bookingProfile.LocationSingleName), string.Empty,
				Strings.CONFIRM_QUESTION, MessageButtons.YesNo) != ResponseType.Yes)
			return false;
		// After a Yes, the location count text goes up by one, for example "2" becomes "3"; text
		// that is not an integer returns false even after a Yes and is left unchanged.
		if (!int.TryParse(cbeLocations.Entry.Text, out var valu))
			return false;
		// Setting the entry text may in turn raise the location-count change handler, which
		// applies the new count.
		cbeLocations.Entry.Text = (valu + 1).ToString();
		return true;
	}

	private bool ConfirmAddLocationFallback()
	{
		// Shows the same question and performs the same increment as ConfirmAddLocation.
		if (Message.ShowQuestionDialog(
				string.Format(Translator.GetString(Strings.CONFIRM_ADD_LOCATION_TYPE_DETAIL, Strings.LOCATION_TYPE_CONTEXT),
					bookingProfile.LocationSingleName),
				string.Format(Translator.GetString(Strings.ADD_LOCATION_TYPE_DETAIL_QUESTION, Strings.LOCATION_TYPE_CONTEXT), bookingProfile.LocationSingleName), string.Empty,
				Strings.CONFIRM_QUESTION, MessageButtons.YesNo) != ResponseType.Yes)
			return false;
		if (!int.TryParse(cbeLocations.Entry.Text, out var valu))
			return false;
		cbeLocations.Entry.Text = (valu + 1).ToString();
		return true;
	}

	private void RefreshBookingView(int ordinal)
	{
		// Removes the current detail with the flags false and true.
		RemoveCurrentDetail(false, true);
	}

	private bool AddDetailByType()
	{
		// Returns true unconditionally, as does ApplyBookingProperties below, so callers always
		// see these as successful.
		operation.AddNewDetailByType();
		return true;
	}

	private bool ApplyBookingProperties()
	{
		operation.AdjustBookingProperties();
		return true;
	}

	private bool ReapplyBookingProperties()
	{
		operation.AdjustBookingProperties();
		return true;
	}

	private void ForEachSaleDetail()
	{
		// Each detail in operation.Details is asked to check whether editing is allowed; the
		// method returns nothing.
		foreach (var o in operation.Details) o.CheckEditingAllowed();
	}

	private bool CanCheckOutDetail(BookingDetail o)
	{
		return operation.CanCheckOut(o);
	}
	#endregion General event handlers

	#region Sales

	/// <summary>
	/// Returns null when the user agrees to a new sale but an existing sale already has child
	/// documents. Otherwise it returns a container holding a list with only this operation, plus
	/// the answer (false after No).
	/// </summary>
	private ObjectsContainer<IList<Booking>, bool> CheckSalesForInvoice()
	{
		var resp = Message.ShowQuestionDialog(
			Translator.GetString(Strings.SALES_CONFIRM_ADD_NEW_SALE),
			Translator.GetString(Strings.SALES_CONFIRM_ADD_NEW_SALE_EXPLANATION),
			string.Empty, Strings.CONFIRM_QUESTION, MessageButtons.YesNo) == ResponseType.Yes;
		if (resp)
		{
			// The first sale with at least one child document is chosen; child documents are only
			// inspected after a Yes.
			var sale = operation.AllSales.FirstOrDefault(o => o.GetAllChildDocuments(true).Count > 0);
			if (sale != null)
			{
				// Index 0 exists because the filter above required at least one child document.
				var childSaleNumber = sale.GetAllChildDocuments(true)[0].Number;
				var hasInvoice = false;
				// Tells the user about the invoice; the hasInvoice flag filled by the call is not
				// consulted before returning null.
				FormHelper.ShowMessageHasInvoice(operation, childSaleNumber,
					Strings.SALES_CONFIRM_NEW_SALE_IF_HAS_INVOICE, ref hasInvoice, false);
				return null;
			}
		}
		return new ObjectsContainer<IList<Booking>, bool>(new List<Booking>{operation}, resp);

	}
	#endregion Sales
}
