/*
 * Handles the booking page's grid cells: the booking status column, the sale price column,
 * removing rows, and the arrival/departure date and arrival time columns. Click and key handlers
 * first evaluate any pending column value, then open a cell editor or a chooser dialog. The chosen
 * values are written to booking details, mostly inside RunInTransaction, followed by
 * operation.AdjustSaleDetails. State shared across methods includes operation, editMode,
 * bookingProfile, the cursorAtColumn/cursorAtField pair, and a GridNavigator created on first use.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component.ListView;
using Warehouse.AdvancedOperations.Business.Operations;

internal sealed partial class BookingOperationPage : WbpOperationWithPriceRules<
	Booking, 
	BookingSaleDetail, 
	BookingDetail>
{
	// grid columns
	
	protected void OnGridCellButtonPress (object o, CellButtonEventArgs args)
	{
		// Clicking a different cell evaluates the pending value before moving the editor there;
		// clicking the cell already being edited closes editing with (-1, -1).
		if (grid.EditedCell != args.Cell) {
			
			CurrentColumnEvaluate ();
			EditGridCell (args.Cell.Row, args.Cell.Column);
			
		} else {
			
			EditGridCell (-1, -1);
		}

		// A double click, while editing is enabled, opens the rate type chooser seeded with the
		// edited value's text, or an empty string when that value is null.
		if (!grid.DisableEdit && args.EventButton.Type == Gdk.EventType.TwoButtonPress)
			base.GridNavigator.ChooseCellValue (TrySetRateTypeByName, ChooseRateType, grid.EditedCellValue?.ToString () ?? string.Empty);
	}

	void OnGridCellKeyPress (object o, CellKeyPressEventArgs args)
	{
		base.GridNavigator.ColumnKeyPress (args, TrySetRateTypeByName, ChooseRateType);
	}

	void ChooseBookingStatus (CellPosition position)
	{
		// The status grid row indexes AdditionalDetails.
		var detail = operation.AdditionalDetails [position.Row];

		BookingStatusDialog dialog = new BookingStatusDialog (detail.BookingStatus);

		// Stays null when the dialog is cancelled or returns no selection, so the detail is left
		// untouched.
		KeyValuePair<int, string>? result = null;

		try {

			if (dialog.Run () == Gtk.ResponseType.Ok && dialog.SelectedItems.Length > 0) {
				result = dialog.SelectedItem;
			}

		} finally {
			
			// Disposed in finally so the dialog is released even if Run throws.
			dialog.Dispose ();
		}

		if (!result.HasValue) return;

		// Captured before the change so that leaving NoShow/Cancelled is detected as well as
		// entering it.
		bool wasInactive = detail.BookingStatus.IsIn (BookingStatus.NoShow, BookingStatus.Cancelled);

		BookingStatus choice = (BookingStatus)result.Value.Key;

		// Only Active is assigned directly; the other statuses go through the detail's own
		// methods, and check-in also prints registration cards. Any other value changes nothing.
		switch (choice) {

			case BookingStatus.Active:

				detail.BookingStatus = BookingStatus.Active;
				break;

			case BookingStatus.CheckedIn:

				detail.CheckIn ();
				PrintRegistrationCards (operation, detail, bookingProfile);
				break;

			case BookingStatus.CheckedOut:

				detail.CheckOut ();
				break;

			case BookingStatus.NoShow:

				detail.NoShow ();
				break;

			case BookingStatus.Cancelled:

				detail.Cancelled ();
				break;
		}

		// For example, Cancelled to Active has wasInactive true, so details are reloaded and sale
		// details readjusted.
		if (wasInactive || detail.BookingStatus.IsIn (BookingStatus.NoShow, BookingStatus.Cancelled)) {
			
			operation.LoadDetails (false);
			operation.AdjustSaleDetails (bookingProfile, detail);
		}

		UpdateGridView ();
	}

	void OnStatusCellButtonPress (object o, CellButtonEventArgs args)
	{
		// The pending edit is evaluated and the cell editor cancelled, so status can only change
		// through the dialog on a double click.
		CurrentColumnEvaluate ();

		grid.CancelCellEdit ();

		base.CanEditGridCell ();

		if (!grid.DisableEdit && args.EventButton.Type == Gdk.EventType.TwoButtonPress) {

			ChooseBookingStatus (args.Cell);
		}
	}

	protected override bool SalePriceColumnEvaluate(CellPosition position, string expressionValue)
	{
		// Returns true only when RunInTransaction succeeds; otherwise the cell edit is cancelled
		// and false is returned.
		if (RunInTransaction (delegate
		{
			var parsedValue = Currency.ParseExpression(expressionValue, PriceType.None);

			var detail = operation.AdditionalDetails[position.Row];

			// Nothing changes when the parsed price equals the current original price.
			if (!detail.OriginalPriceOut.IsEqualTo(parsedValue))
			{
				// on manual price change -> change price on each installment detail
				if (parsedValue > 0.0)
				{
					// A positive price marks the detail and every installment whose SourceDetail
					// is this detail as manual. Entering 120 sets 120 on each of them.
					detail.ManualSalePrice = true;
					detail.OriginalPriceOut = parsedValue;

					foreach (var it in operation.Details.Where(it => it.SourceDetail == detail))
					{
						it.EnableAutoCheckForEditing();
						it.OriginalPriceOut = parsedValue;
						it.OriginalPriceOutBeforePackages = parsedValue;
						it.DisableAutoCheckForEditing();
						it.ManualSalePrice = true;
					}
				}
				else
				{
					// Distribute detail price between installments
					detail.ManualSalePrice = false;
					// Zero or a negative price clears the manual flag and recomputes the price
					// from the rate type and item; installments receive that price and may have
					// price rules applied when saved.
					detail.RateTypeEvaluate(detail.RateTypeName, detail.ItemId);

					foreach (var it in operation.Details.Where(it => it.SourceDetail == detail)) {
						it.EnableAutoCheckForEditing ();
						it.OriginalPriceOut = detail.OriginalPriceOut;
						it.OriginalPriceOutBeforePackages = detail.OriginalPriceOut;
						it.DisableAutoCheckForEditing ();
						it.ManualSalePrice = false;
						it.AllowPriceRuleApplyWhenSaved = true;
					}
				}

				// related sub operation details
				operation.AdjustSaleDetails (bookingProfile, detail);

				// Reset on all details after AdjustSaleDetails so the flag does not remain set
				// beyond this edit.
				foreach (var it in operation.Details) {
					it.AllowPriceRuleApplyWhenSaved = false;
				}
			}
		}
		))
		{
			return true;
		}

		// The value is not saved
		grid.CancelCellEdit();

		return false;
	}

	protected override void SalePriceColumn_ButtonPressEvent(object o, CellButtonEventArgs args)
	{
		CurrentColumnEvaluate();

		// Clicks outside the AdditionalDetails range are ignored.
		if (args.Cell.Row < 0 || args.Cell.Row > operation.AdditionalDetails.Count - 1)
		{
			return;
		}

		var detail = operation.AdditionalDetails[args.Cell.Row];

		// If sale price variability is not checked, show an error
		if (Item.Cache.GetById(detail.ItemId)?.IsVariablePrice != true)
		{
			MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1291022201)), ErrorSeverity.Error);
			return;
		}

		// if origin price change is allowed
		if (detail.UsesConstantPrice && !ConfirmRemoveConstantPrice(detail))
		{
			return;
		}

		EditGridCell(args.Cell.Row, args.Cell.Column);
	}

	bool TryEditCell (int row, int column)
	{
		// Rows are bounded by listView.Model.Count.
		if (row < 0 || row >= listView.Model.Count) return false;

		// cell editor is already opened at this point
		// do nothing
		if (grid.FocusedRow == row && cursorAtColumn == column && cursorAtField == FormFields.BookingStatus)
			return true;

		listView.DisableEdit = false;

		// If the list view refuses the edit, help strings are still refreshed but the cursor state
		// keeps its old values.
		if (! listView.BeginCellEdit (new CellEventArgs (column, row))) {

			InitializeHelpStrings ();
			return false;
		}
		
		listView.ScrollToRow (row);
		
		// Cursor state is recorded only after the editor actually opened.
		cursorAtColumn = column;
		cursorAtField = FormFields.BookingStatus;

		InitializeHelpStrings ();

		return true;
	}

	bool ValidateAndEditCell (int row, int column)
	{
		// Editing is enabled before validation and disabled again if validation fails. A negative
		// row or column means validate only, returning true.
		listView.DisableEdit = false;

		if (!OperationValidate (true)) {

			listView.DisableEdit = true;

			return false;
		}

		return row < 0 || column < 0 || TryEditCell (row, column);
	}

	void RemoveCurrentDetail (bool force, bool check)
	{
		// Acts only while a cell is being edited; that row indexes DetailsByType.
		if (!listView.EditedCell.IsValid) return;

		var rowIndex = listView.EditedCell.Row;

		var detail = operation.DetailsByType [rowIndex];
		
		// With check set, removal stops unless corrections are possible for all of the row's
		// underlying details.
		if (check && !CheckCorrectionsPossible (detail.Details.Cast<OperationDetail> ().ToArray ()))
			return;

		// In edit mode a row with no Active detail is zeroed through ApplyQuantity but kept in the
		// list.
		if (editMode && detail.Details.All (d => d.BookingStatus != BookingStatus.Active)) {

			ApplyQuantity (ref rowIndex, 0L);

			return;
		}

		// is this the last detail?
		if (operation.DetailsByType.Count <= 1) {
			
			// Removing the only row clears the details and adds an empty one, then edits cell (0,
			// 0).
			operation.ClearDetails (check);

			// add empty detail to make enter detail grid functional again
			operation.AddNewDetail ();

			TryEditCell (0, 0);

		} else {
			
			int focusedColumn = listView.EditedCell.Column;

			int nextRow;

			// ApplyQuantity takes rowIndex by ref, so RemoveAt uses the index it leaves. With
			// three rows, removing index 2 gives nextRow 1, while removing index 0 gives nextRow
			// 0.
			if (rowIndex == operation.DetailsByType.Count - 1) {

				ApplyQuantity (ref rowIndex, 0L);
				operation.DetailsByType.RemoveAt (rowIndex);

				nextRow = rowIndex - 1;

			} else {

				ApplyQuantity (ref rowIndex, 0L);
				operation.DetailsByType.RemoveAt (rowIndex);
				nextRow = rowIndex;
			}

			// force reopens the editor in the same column; otherwise the navigator steps back from
			// column 0 as if Left were pressed.
			if (force) {
				
				TryEditCell (nextRow, focusedColumn);

			} else {
				
				GetGridNavigator ().EditPrev (0, nextRow, Gdk.Key.Left);
			}
		}
	}

	GridNavigator GetGridNavigator ()
	{
		// Created on the first call and reused afterwards.
		return gridNavigator ?? (gridNavigator = new GridNavigator(
			listView, TryEditCell, null, null, RefreshBookingView, AddDetailByType));
	}

	// dates

	bool SetArrivalDate (CellPosition position, string expressionValue)
	{
		DateTime dateTime = BusinessDomain.GetDateValue (expressionValue);

		// DateTime.MinValue means the text did not parse; false is returned and nothing changes.
		if (dateTime == DateTime.MinValue) return false;

		SetArrivalDate2 (position, dateTime);

		return true;
	}

	void SetArrivalDate2 (CellPosition position, DateTime dateTime)
	{
		if (!RunInTransaction (delegate {

			var detail = operation.DetailsByType [position.Row];

			// A missing previous date counts as a change, and MinValue is then passed as the old
			// date.
			bool dateChanged = ((detail.ArrivalDate == null) || (detail.ArrivalDate != dateTime));
			var oldArrivalDate = detail.ArrivalDate ?? DateTime.MinValue;

			detail.ArrivalDate = dateTime;

			// Booking properties are adjusted through RefreshBookingFields before the sale
			// details.
			RefreshBookingFields (null, () => { operation.AdjustBookingProperties (); return true; });

			operation.AdjustSaleDetails(bookingProfile, detail);

			// after first edit not in edit mode
			if (!editMode && dateChanged) {

				// Price rules are reapplied with the previous date only outside edit mode.
				operation.ReapplyPriceRulesOnDateChanged(detail, oldArrivalDate);
			}
			
		}))
		{
			// Runs when RunInTransaction returns false, refreshing the fields without an apply
			// callback.
			RefreshBookingFields (null, null);
		}
	}

	void ChooseArrivalDate2 (string cellText, bool defaultChoice)
	{
		DateTime time = BusinessDomain.GetDateValue (cellText);
		
		// The default choice starts from the detail's stored arrival date rather than the cell
		// text.
		if (defaultChoice) {
			
			var arrivalDate = operation.DetailsByType [listView.EditedCell.Row].ArrivalDate;
			time = arrivalDate ?? DateTime.MinValue;
		}

		using (var dialog = new ChooseDate ()) {

			// MinValue leaves the dialog without a preselected date.
			if (time != DateTime.MinValue) dialog.Selection = time;
			
			// Cancelling returns the editor to the arrival cell.
			if (dialog.Run () != Gtk.ResponseType.Ok) {

				TryEditCell (listView.EditedCell.Row, arrivalColumn.Index);
				return;
			}

			SetArrivalDate2 (listView.EditedCell, dialog.Selection);
			// After the date is applied, editing moves on as if Return were pressed.
			GetGridNavigator ().EditNext (arrivalColumn.Index, listView.EditedCell.Row, Gdk.Key.Return);
		}
	}

	void OnArrivalCellButtonPress (object o, CellButtonEventArgs args)
	{
		CurrentColumnEvaluate ();

		if (!ValidateAndEditCell (args.Cell.Row, args.Cell.Column))
			return;

		// check for cell editor being displayed
		if (listView.DisableEdit || args.EventButton.Type != Gdk.EventType.TwoButtonPress)
			return;

		var arrivalDate = listView.EditedCellValue;

		GetGridNavigator ().ChooseCellValue (SetArrivalDate, ChooseArrivalDate2, arrivalDate != null ? BusinessDomain.GetFormattedDate ((DateTime)arrivalDate) : string.Empty);
	}

	void OnArrivalCellKeyPress (object o, CellKeyPressEventArgs args)
	{
		GetGridNavigator ().ColumnKeyPress (args, SetArrivalDate, ChooseArrivalDate2);
	}

	// time
	bool SetArrivalTime2 (CellPosition position, string expressionValue)
	{
		TimeSpan result = BusinessDomain.GetTimeValue (expressionValue);

		// Stored as today's date plus the parsed time, and the result is always true.
		operation.DetailsByType [position.Row].ArrivalTime = DateTime.Today.Add (result);

		RefreshBookingFields (null, new Func<bool> (ApplyBookingProperties));

		return true;
	}

	void OnArrivalTimeCellButtonPress (object o, CellButtonEventArgs args)
	{
		CurrentColumnEvaluate ();

		// Only validates and opens the editor; the time column has no chooser dialog.
		ValidateAndEditCell (args.Cell.Row, args.Cell.Column);
	}

	void OnArrivalTimeCellKeyPress (object o, CellKeyPressEventArgs args)
	{
		GetGridNavigator ().ColumnKeyPress (args, SetArrivalTime2, null);
	}

	bool SetDepartureDate (CellPosition position, string expressionValue)
	{
		DateTime dateTime = BusinessDomain.GetDateValue(expressionValue);

		if (dateTime == DateTime.MinValue) return false;

		// Mirrors SetArrivalDate, but passes only the row.
		SetDepartureDate2 (position.Row, dateTime);

		return true;
	}

	void SetDepartureDate2(int row, DateTime dateTime)
	{
		if (!RunInTransaction (delegate {

			// Same sequence as SetArrivalDate2, applied to the departure date.
			var detail = operation.DetailsByType [row];

			bool dateChanged = ((detail.DepartureDate == null) || (detail.DepartureDate != dateTime));
			var oldDepartureDate = detail.DepartureDate ?? DateTime.MinValue;

			detail.DepartureDate = dateTime;

			RefreshBookingFields (null, () => { operation.AdjustBookingProperties (); return true; });

			operation.AdjustSaleDetails(bookingProfile, detail);

			// after first edit not in edit mode
			if (!editMode && dateChanged) {

				operation.ReapplyPriceRulesOnDateChanged(detail, oldDepartureDate);
			}

		})) {
			
			RefreshBookingFields (null, null);
		}
	}

	void ChooseDepartureDate2 (string cellText, bool defaultChoice)
	{
		DateTime time = BusinessDomain.GetDateValue (cellText);

		if (defaultChoice) {
			
			var departureDate = operation.DetailsByType [listView.EditedCell.Row].DepartureDate;
			time = departureDate ?? DateTime.MinValue;
		}

		using (var dialog = new ChooseDate ()) {

			if (time != DateTime.MinValue) dialog.Selection = time;

			// Cancelling returns the editor to the departure cell.
			if (dialog.Run () != Gtk.ResponseType.Ok) {

				TryEditCell (listView.EditedCell.Row, departureColumn.Index);
				return;
			}

			SetDepartureDate2 (listView.EditedCell.Row, dialog.Selection);
			GetGridNavigator ().EditNext (departureColumn.Index, listView.EditedCell.Row, Gdk.Key.Return);
		}
	}

	void OnDepartureCellButtonPress (object o, CellButtonEventArgs args)
	{
		CurrentColumnEvaluate ();

		if (!ValidateAndEditCell (args.Cell.Row, args.Cell.Column))
			return;

		// check for cell editor being displayed
		if (listView.DisableEdit || args.EventButton.Type != Gdk.EventType.TwoButtonPress)
			return;

		var departureDate = listView.EditedCellValue;

		GetGridNavigator ().ChooseCellValue (SetDepartureDate, ChooseDepartureDate2,
			departureDate != null ? BusinessDomain.GetFormattedDate ((DateTime)departureDate) : string.Empty);
	}

	void OnDepartureCellKeyPress (object o, CellKeyPressEventArgs args)
	{
		GetGridNavigator ().ColumnKeyPress (args, SetDepartureDate, ChooseDepartureDate2);
	}
}
