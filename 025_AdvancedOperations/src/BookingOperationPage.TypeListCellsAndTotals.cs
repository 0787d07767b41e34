/*
 * Handles edits to the booking grid's per-type rows (departure time, location, quantity and rate
 * type cells), along with row styling and the totals labels. Click handlers commit the current
 * column, then move editing to the clicked cell. Key-press handlers pass the typed text to the
 * grid navigator with an evaluate callback, plus a chooser callback for location and rate type.
 * Location and quantity changes run through RunInTransaction, which shows a message and returns
 * false on a ReadOnlyOperationException. SetOperationTotal shows the amount, paid and remaining
 * labels only when the total is nonzero.
 */
using System;
using System.Linq;
using Gdk;
using Gtk;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets;
using Action = System.Action;
using Number = Warehouse.Data.Number;
using Operation = Warehouse.AdvancedOperations.Business.Operations.Booking;
using String = Warehouse.Data.Str;

internal sealed partial class BookingOperationPage : WbpOperationWithPriceRules<Operation, BookingSaleDetail, BookingDetail>
{
	/// <summary>
	/// Parses the typed text as a time of day and adds it to today's date, so the stored date part
	/// is always today. Booking fields are refreshed afterwards and the method always reports
	/// success.
	/// </summary>
	private bool ApplyDepartureTime(CellPosition o, string key)
	{
		var time = BusinessDomain.GetTimeValue(key);
		this.operation.DetailsByType[o.Row].DepartureTime = DateTime.Today.Add(time);
		this.RefreshBookingFields(null, this.ReapplyBookingProperties);
		return true;
	}

	private void OnDepartureTimeCellClicked(object o, CellButtonEventArgs a)
	{
		// Commits whatever column is being edited before editing moves to the clicked cell.
		this.CurrentColumnEvaluate();
		this.ValidateAndEditCell(a.Cell.Row, a.Cell.Column);
	}

	private void OnDepartureTimeCellKeyPress(object o, CellKeyPressEventArgs a)
	{
		this.GetGridNavigator().ColumnKeyPress(a, this.ApplyDepartureTime, null);
	}

	private bool EvaluateLocationName(CellPosition o, string key)
	{
		this.barcodeUsed = false;
		this.qttyHandled = false;
		var detailByType = this.operation.DetailsByType[o.Row];
		// The row already has a location type (id not negative) with this exact name, so nothing
		// changes and no transaction is started.
		if (detailByType.LocationTypeId >= 0L && detailByType.LocationTypeName == key) return true;
		var locationTag = LocationsTag.Cache.GetByName(key);
		return this.EvaluateLocation(o, locationTag);
	}

	private bool EvaluateLocation(CellPosition o, LocationsTag value)
	{
		// The context carries the page, row and tag into AdjustLocationType, which runs inside the
		// transaction.
		var context = new LocationSetContext { owner = this, rowPosition = o, locationTag = value };
		return this.RunInTransaction(context.AdjustLocationType);
	}

	private void ChooseLocation3(string term, bool choose)
	{
		LocationsTag t = null;
		// Without access the error dialog names the profile's location term and the searched text,
		// and t stays null, so editing returns to the location cell.
		if (BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291023813)))
		{
			using var dialog = new BookingTypeChooseDialog(this.BuildAvailabilityModel(), this.bookingProfile);
			if (dialog.Run() == ResponseType.Ok) t = dialog.SelectedItem.Type;
		}
		else
		{
			MessageError.ShowDialog(String.ToFirstUpper(
				string.Format(Translator.GetString(StringResolver.ResolveString(-1291023872), StringResolver.ResolveString(-1290941646)),
					this.bookingProfile.LocationSingleName, term)
				));
		}

		// On success editing advances as if Return were pressed; on a cancelled dialog or a failed
		// evaluation the location cell is reopened for editing.
		if (t != null && this.EvaluateLocation(this.listView.EditedCell, t))
			this.GetGridNavigator().EditNext(this.locationColumn.Index, this.listView.EditedCell.Row, Gdk.Key.Return);
		else
			this.TryEditCell(this.listView.EditedCell.Row, this.locationColumn.Index);
	}

	protected void OnLocationCellClicked(object o, CellButtonEventArgs a)
	{
		// A click on a cell other than the one being edited commits the current edit and opens the
		// new cell.
		if (this.listView.EditedCell != a.Cell)
		{
			this.CurrentColumnEvaluate();
			this.ValidateAndEditCell(a.Cell.Row, a.Cell.Column);
		}
		else
		{
			this.ValidateAndEditCell(-1, -1);
		}
		// A double click opens the chooser, seeded with the cell's current text or an empty string
		// when there is none.
		if (!this.listView.DisableEdit &&
		    a.EventButton.Type == EventType.TwoButtonPress)
		{
			this.GetGridNavigator().ChooseCellValue(this.EvaluateLocationName, this.ChooseLocation3,
				this.listView.EditedCellValue?.ToString() ?? string.Empty);
		}
	}

	private void OnLocationCellKeyPress(object o, CellKeyPressEventArgs a)
	{
		this.GetGridNavigator().ColumnKeyPress(a, this.EvaluateLocationName,
			this.ChooseLocation3);
	}

	private bool EvaluateQuantityExpression(CellPosition o, string key)
	{
		var rowIndex = o.Row;
		// The expression result is floored to a whole count, so "2.7" becomes 2 and "-0.5" becomes
		// -1.
		var cellValue = (long) Math.Floor(Number.ParseExpression(key));
		return this.ApplyQuantity(ref rowIndex, cellValue);
	}

	private bool ApplyQuantity(ref int rowIndex, long cellValue)
	{
		var context = new QuantityContext { Quantity = cellValue, Owner = this, Detail = this.operation.DetailsByType[rowIndex] };

		// When the transaction fails, the pending cell edit is cancelled so the grid shows the old
		// value.
		if (this.RunInTransaction(context.ApplyQuantity)) return true;
		this.listView.CancelCellEdit();
		return false;
	}

	private void OnQuantityCellClicked(object o, CellButtonEventArgs a)
	{
		this.CurrentColumnEvaluate();
		this.ValidateAndEditCell(a.Cell.Row, a.Cell.Column);
	}

	private void OnQuantityCellKeyPress(object o, CellKeyPressEventArgs a)
	{
		this.GetGridNavigator().ColumnKeyPress(a, this.EvaluateQuantityExpression, null);
	}

	private bool EvaluateRateTypeName(CellPosition o, string key)
	{
		var context = new RateTypeNameContext { rateTypeName = key };
		this.barcodeUsed = false;
		this.qttyHandled = false;
		var detailByType = this.operation.DetailsByType[o.Row];
		// The rate type name is unchanged, so there is nothing to apply.
		if (detailByType.RateTypeName == context.rateTypeName) return true;
		// Takes the first profile rate type whose name matches, or null when none does, which
		// makes EvaluateRateType return false.
		var value = this.bookingProfile.RateTypesSettings.FirstOrDefault(context.MatchesRateTypeName);
		return this.EvaluateRateType(o, value);
	}

	private bool EvaluateRateType(CellPosition o, RateTypeSettings value)
	{
		if (value == null) return false;
		// The workflow manager can veto the change before any detail is touched.
		if (!BusinessDomain.WorkflowManager.OnSaleItemEvaluating(this.operation)) return false;
		// The flag stays set only while this row's details are updated and is cleared in finally,
		// even on an early return or exception.
		this.operation.EditingFromDetailByType = true;
		try
		{
			var detailByType = this.operation.DetailsByType[o.Row];
			detailByType.RateTypeEvaluate(value.Name, value.ItemId);

			// Applies the rate type to each detail in turn and stops at the first one that fails,
			// cancelling the cell edit.
			foreach (var detail in detailByType.Details)
				if (!this.ApplyRateType(detail, value))
				{
					this.listView.CancelCellEdit();
					return false;
				}
		}
		finally
		{
			this.operation.EditingFromDetailByType = false;
		}

		return true;
	}

	private void ChooseRateType2(string term, bool choose)
	{
		// The applier is given the row's location type id, and each profile rate type is passed
		// through ApplyBaseRate before being listed in the chooser.
		var applier = new RateTypeBaseRateApplier { page = this };
		applier.rateTypeId = this.operation.DetailsByType[this.listView.EditedCell.Row].LocationTypeId;
		RateTypeSettings chosenRateType = null;
		var rateTypesModel = new BindingListModel<RateTypeSettings>(this.bookingProfile.RateTypesSettings
			.Select(applier.ApplyBaseRate)
			.ToArray(), true);
		rateTypesModel.FilterProperties.Add(new[] { StringResolver.ResolveString(-1290938453) });
		using (var dialog = new RateTypeChooser(rateTypesModel))
		{
			if (dialog.Run() == ResponseType.Ok) chosenRateType = dialog.SelectedItem;
		}
		if (chosenRateType != null && this.EvaluateRateType(this.listView.EditedCell, chosenRateType))
			this.GetGridNavigator().EditNext(this.rateTypeColumn2.Index, this.listView.EditedCell.Row, Gdk.Key.Return);
		else
			this.TryEditCell(this.listView.EditedCell.Row, this.rateTypeColumn2.Index);
	}

	protected void OnRateTypeCellClicked(object o, CellButtonEventArgs a)
	{
		if (this.listView.EditedCell != a.Cell)
		{
			this.CurrentColumnEvaluate();
			this.ValidateAndEditCell(a.Cell.Row, a.Cell.Column);
		}
		else
		{
			this.ValidateAndEditCell(-1, -1);
		}

		if (!this.listView.DisableEdit &&
		    a.EventButton.Type == EventType.TwoButtonPress)
		{
			this.GetGridNavigator().ChooseCellValue(this.EvaluateRateTypeName, this.ChooseRateType2,
				this.listView.EditedCellValue?.ToString() ?? string.Empty);
		}
	}

	private void OnRateTypeCellKeyPress(object o, Warehouse.Component.ListView.CellKeyPressEventArgs args)
	{
		this.GetGridNavigator().ColumnKeyPress(
			args,
			this.EvaluateRateTypeName,
			this.ChooseRateType2);
	}


	protected override void GridCellStyleProvider(object o, CellStyleQueryEventArgs a)
	{
		// Rows in the first grid whose additional detail has zero quantity get the deleted-row
		// highlight.
		if (Number.IsZero(this.operation.AdditionalDetails[a.Cell.Row].Quantity))
			a.Style = this.deletedRowHighlight;
	}

	protected override void SecondGridCellStyleProvider(object o, CellStyleQueryEventArgs a)
	{
		PangoStyle final = null;
		var row = this.operation.Details[a.Cell.Row];
		if (Number.IsZero(row.Quantity)) final = this.deletedRowHighlight;

		// Rows tied to a saved sale (SaleId above zero) that have child documents get red text.
		// The color is set on the style chosen so far, or on a new style when the row is not
		// highlighted.
		if (row.SaleId > 0 && row.GetAllChildDocuments(true).Count > 0)
		{
			if (final == null) final = new PangoStyle();
			final.Color = Colors.Red;
		}

		if (final != null) a.Style = final;
	}


	/// <summary>
	/// Snapshots the operation, runs the action and completes the transaction only if the action
	/// does not throw. Only ReadOnlyOperationException is caught and turned into false; any other
	/// exception propagates to the caller.
	/// </summary>
	private bool RunInTransaction(System.Action a)
	{
		try
		{
			using var transaction = new DbTransaction(BusinessDomain.DataAccessProvider, System.Data.IsolationLevel.ReadCommitted);
			transaction.SnapshotObject(this.operation, false);
			a();
			transaction.Complete();
			return true;
		}
		catch (ReadOnlyOperationException exc)
		{
			ShowReadOnlyError(exc);
			return false;
		}
	}

	private static void ShowReadOnlyError(ReadOnlyOperationException o)
	{
		var choice = false;
		// HasInvoice shows the invoice message for the sale, and InWork shows a warning. Any other
		// reason returns without showing anything.
		switch (o.Reason)
		{
			case ReadOnlyOperationException.ErrorReason.HasInvoice:
				FormHelper.ShowMessageHasInvoice(OperationType.Sale, o.SaleId,
					o.InvoiceNumber, Translation.Save, ref choice, false, DocumentChoiceType.None, null);
				break;
			case ReadOnlyOperationException.ErrorReason.InWork:
				MessageError.ShowDialog(
					Translator.GetString(Translation.GeRArticleDisableChanges), ErrorSeverity.Warning);
				break;
			default:
				return;
		}
	}

	private static void CheckLicense()
	{
		// Once feature flag 19 is set, later calls return at once, so the error dialog appears at
		// most once while the flag stays set.
		if (LicenseStatusConsumer.GetFeatureFlag19())
			return;
		var consumer = LicenseStatusConsumer.GetInstance();
		// An active secondary license status also skips the dialog, and the flag is left
		// unchanged.
		if (consumer != null && consumer.GetSecondaryStatus() == LicenseConsumerStatus.Active)
			return;
		LicenseManager.ShowErrorDialog(
			Translator.GetString(StringResolver.ResolveString(-1291022304)));
		LicenseStatusConsumer.SetFeatureFlag19(true);
	}

	protected override void OperationTotalHide()
	{
		this.lblAmountValue.Hide();
		this.lblAmount.Hide();
		this.lblPaidValue.Hide();
		this.lblPaid.Hide();
		this.lblTotalValue.Hide();
		this.lblTotal.Hide();
	}

	protected override void SetOperationTotal()
	{
		var totalPlusVAT = this.operation.TotalPlusVAT;
		// All six labels are shown only when the total including VAT is nonzero. When it is zero
		// they are hidden and their old texts are left as they were.
		var visible = !Number.IsZero(totalPlusVAT);
		if (visible)
		{
			var amountPaid = this.operation.TotalPaid;
			this.lblAmountValue.SetText(
				Currency.ToString(totalPlusVAT,
					this.operation.TotalsPriceType));

			this.lblPaidValue.SetText(
				Currency.ToString(amountPaid,
					this.operation.TotalsPriceType));

			// Remaining is the total minus the amount paid, for example 120 total and 50 paid
			// gives 70, formatted with the operation's totals price type.
			this.lblTotalValue.SetText(Currency.ToString(totalPlusVAT - amountPaid,
				this.operation.TotalsPriceType));
		}

		this.lblAmountValue.Visible = visible;
		this.lblAmount.Visible = visible;
		this.lblPaidValue.Visible = visible;
		this.lblPaid.Visible = visible;
		this.lblTotalValue.Visible = visible;
		this.lblTotal.Visible = visible;
	}
}
