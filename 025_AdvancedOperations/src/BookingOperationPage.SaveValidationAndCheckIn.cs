/*
 * Saves a booking after validating its header and rows, and also clears or voids a booking and
 * checks in its pending locations. OnOperationSave runs the validators, a license check and
 * BeforeOperationSaved. It then commits inside a loop that runs again with out-of-service blocks
 * overridden when the user accepts an availability override. After a successful commit it applies
 * final price rules, may print a confirmation, calls OnOperationSaved, and then closes the page in
 * edit mode or resets the form for a new booking. CheckInDetail is static, so it works on any
 * booking passed to it.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Data;
using Gdk;
using Gtk;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using System;
using WarehouseBusiness = Warehouse.Business.BusinessDomain;
using System.Linq;
using Warehouse.Component.Printing;
using Warehouse.AdvancedOperations.Business.Documents;

internal sealed partial class BookingOperationPage : WbpOperationWithPriceRules<Booking, BookingSaleDetail, BookingDetail>
{
    public override void OnOperationSave (bool continueEditing)
	{
		// Header validation runs first, then row validation with dialogs shown, so the first
		// problem found stops the save before anything is committed.
		if (!OperationValidate()) return;
		if (!OperationDetailsValidate(true)) return;

		// A missing monitor is treated the same as an unverified one, and either case blocks the
		// save.
		LicenseStatusConsumer licenseMonitor = LicenseStatusConsumer.GetInstance();
		if (licenseMonitor == null || licenseMonitor.GetSecondaryStatus() != LicenseConsumerStatus.ConsumerVerified)
		{
			LicenseManager.ShowErrorDialog(Translator.GetString("Cannot make sale when blocked!"));
			return;
		}

		if (!BeforeOperationSaved()) return;

        // The confirmation is asked only when editing continues, and its wording depends on
        // editMode; cancelling aborts before any commit.
        if (continueEditing)
        {
            var message = editMode
                ? new MessageOkCancel(Translator.GetString("Save and stay in edit mode?"),
                    "", Translator.GetString("Confirm SAVE and Edit"), GlobalCons.File_BookingPage_png)
                : new MessageOkCancel(Translator.GetString("Complete operation and continue with new?"),
                    "", Translator.GetString("Confirm SAVE and New"), GlobalCons.File_BookingPage_png);

			if (!TryAskForConfirmation(message)) return;
        }

		bool repeatOperation = false;
		do
		{
			if (repeatOperation)
			{
				operation.OverrideOutOfServiceBlocks = true;
			}
			repeatOperation = false;
			try
			{
				// Reads AdditionalDetails[0]. This relies on OperationDetailsValidate having
				// already returned false for an empty booking list.
				this.PrepareOperationForSaving(null, operation.AdditionalDetails[0].LocationId);
				CommitOperation();
			}
			catch (InsufficientItemAvailabilityException ex)
			{
				// When the exception carries a LocationId, that is handled and the LocationTypeId
				// is not looked at; a location type is used only when no LocationId is given.
				if (ex.LocationId != null)
				{
					Location l = Location.Cache.GetById(ex.LocationId.Value);
					if (l != null)
					{
						if (ex.CanOverride)
						{
							ResponseType result = Message.ShowQuestionDialog(
                                string.Format(Translator.GetString("The {0} is unavailable for the requested time!"), bookingProfile.LocationSingleName.ToFirstUpper()),
								string.Format(Translator.GetString("The {0} \"{1}\" is unavailable for the requested time. Would you like to override the availability check?"), bookingProfile.LocationSingleName.ToFirstUpper(), l.Name),
								string.Empty, GlobalCons.File_BookingPage_png, MessageButtons.YesNo, null);
							if (result == ResponseType.Yes)
							{
								repeatOperation = true;
								continue;
							}
						}
						else
						{
							MessageError.ShowDialog(string.Format(Translator.GetString("The {0} \"{1}\" is unavailable for the requested time."), bookingProfile.LocationSingleName, l.Name),
								ErrorSeverity.NotificationWarning, ex);
						}
						// After a refusal or a non-overridable failure, focus moves to the first
						// row using that location, and the save is abandoned without printing or
						// closing the page.
						int idx = operation.AdditionalDetails.IndexOf(d => d.LocationId == l.Id);
						if (idx >= 0)
                            EditGridField(idx, LocationColumn2.Index);
						return;
					}
				}
				else if (ex.LocationTypeId != null)
				{
					LocationsTag l = LocationsTag.Cache.GetById(ex.LocationTypeId.Value);
					if (l != null)
					{
						if (ex.CanOverride)
						{
							ResponseType result = Message.ShowQuestionDialog(
								string.Format(Translator.GetString("The {0} is unavailable for the requested time!"), bookingProfile.LocationTypeSingleName.ToFirstUpper()),
								string.Format(Translator.GetString("The {0} \"{1}\" is unavailable for the requested time. Would you like to override the availability check?"), bookingProfile.LocationTypeSingleName.ToFirstUpper(), l.Name),
								string.Empty, GlobalCons.File_BookingPage_png, MessageButtons.YesNo, null);
							if (result == ResponseType.Yes)
							{
								repeatOperation = true;
								continue;
							}
						}
						else
						{
							MessageError.ShowDialog(string.Format(Translator.GetString("The {0} \"{1}\" is unavailable for the requested time."), bookingProfile.LocationTypeSingleName, l.Name),
								ErrorSeverity.NotificationWarning, ex);
						}
						int idx = operation.AdditionalDetails.IndexOf(d => d.LocationTypeId == l.Id);
						if (idx >= 0)
							EditGridField(idx, LocationColumn.Index);
						return;
					}
				}

				// This is reached when neither id is present or its cache lookup returns null.
				MessageError.ShowDialog(Translator.GetString("The item is unavailable for the requested time!"), ErrorSeverity.ImportantWarning, ex);
				return;
			}
			catch (Exception exception)
			{
               // Any other commit failure is shown with the same availability message and ends the
               // save.
               MessageError.ShowDialog(Translator.GetString("The item is unavailable for the requested time!"), ErrorSeverity.ImportantWarning, exception);
			   return;
            }
		} while (repeatOperation);

		ApplyFinalPriceRules();

		// Printing depends on the stored setting: Ask shows a dialog, whose remembered answer is
		// saved as Always or Never; Always prints without asking; any other value skips printing.
		bool doPrint = false;
        if (PrinterHelper.IsPrintingAvailable())
        {
            AskDialogState printConfirmations =
                WarehouseBusiness.AppConfiguration.GetPrintDocument<BookingConfirmation>();

            if (printConfirmations == AskDialogState.Ask)
            {
                using (Message askPrint = new MessageYesNoRemember(
                    Translator.GetString("Print confirmation document for booking?"), string.Empty,
                    Translator.GetString("Print Confirmation"),
                    GlobalCons.File_BookingPage_png))
                {
                    ResponseType res = askPrint.Run();
                    if (res == ResponseType.Yes)
                        doPrint = true;
                    if (askPrint.RememberChoice)
                        WarehouseBusiness.AppConfiguration.SetPrintDocument<BookingConfirmation>(res == ResponseType.Yes
                            ? AskDialogState.Always
                            : AskDialogState.Never);
                }
            }
            else if (printConfirmations == AskDialogState.Always)
            {
                doPrint = true;
            }
        }

        // Printing waits for WaitForPendingOperationCompletion to return true. A print failure is
        // only reported, because the booking is already committed.
        if (doPrint && WaitForPendingOperationCompletion())
		{
			try
			{
				FormHelper.PrintPreviewObject(new BookingConfirmation(
					BookingConfiguration.Addin.CombineDetailsWhenPrintingConfirmation, operation, bookingProfile.LocationSingleName));
			}
			catch (Exception ex)
			{
                MessageError.ShowDialog(Translator.GetString("Cannot print booking confirmation"), ErrorSeverity.ImportantWarning, ex);
			}
		}

        OnOperationSaved();


        if (editMode)
		{
			OnPageClose();
		}
		else
		{
            ReInitializeForm(null);
		}
	}

	protected override void CommitOperation()
	{
		// The cash receipt notification is raised only when the commit produced a receipt.
		operation.Commit();

		if (operation.Receipt != null)
			ECRReceipt.OnCashReceiptCreated(operation, operation.Receipt, operation.Receipt.ReceiptType, null, null);
	}

	protected override Message GetAskSaveEditDialog()
	{
		return new MessageOkCancel(Translator.GetString("Save and stay in edit mode?"), string.Empty,
			Translator.GetString("Confirm Save And Edit"), GlobalCons.File_BookingPage_png);
	}

	protected override Message GetAskSaveNewDialog()
	{
		return new MessageOkCancel(Translator.GetString("Complete operation and continue with new?"),
			string.Empty, Translator.GetString("Confirm Save And New"), GlobalCons.File_BookingPage_png);
	}

	protected override bool OperationDetailsValidate(bool showMessageDialog, bool justChecking = false, bool skipPriceChecking = false)
	{
		// An empty booking list is invalid before any cell or row is examined.
		if (operation.AdditionalDetails.Count == 0)
			return false;

		CurrentColumnEvaluate();

		bool isValid = true;
		// Rows are scanned from last to first, so with dialogs on, the failure reported is the
		// last invalid row. Row numbers shown are 1-based: index 1 is reported as "row 2".
		for (int i = operation.AdditionalDetails.Count - 1; i >= 0; i--)
		{
			isValid = true;
			BookingDetail detail = operation.AdditionalDetails[i];
			try
			{
				string resName = detail.LocationName;
				Location loc = Location.Cache.GetById(detail.LocationId);
				// A row's location is accepted when the cached location's name equals the row's
				// LocationName. Otherwise it falls back to a cached location type whose name
				// matches LocationTypeName, and the row fails only when both checks fail.
				if (isValid && (loc == null || string.IsNullOrWhiteSpace(resName) || loc.Name != resName))
				{
					string tagName = detail.LocationTypeName;
					LocationsTag tag = detail.LocationTypeId == null
						? null : LocationsTag.Cache.GetById(detail.LocationTypeId.Value);
					if (tag == null || string.IsNullOrWhiteSpace(tagName) || tag.Name != tagName)
					{
						OperationDetailValidationWarning(
							string.Format(Translator.GetString("No valid {0} selected in row {1}!"), bookingProfile.LocationSingleName, i + 1),
							showMessageDialog);
						EditGridField(i, LocationColumn2.Index);
						if (showMessageDialog)
							return false;
						isValid = false;
					}
				}

				Warehouse.Business.Entities.Item item = Warehouse.Business.Entities.Item.Cache.GetById(detail.ItemId);
				// With skipPriceChecking set, a missing rate still raises the warning and moves
				// focus, but the row keeps counting as valid.
				if (isValid && (item == null || string.IsNullOrWhiteSpace(detail.RateTypeName)))
				{
					OperationDetailValidationWarning(
						string.Format(Translator.GetString("No valid rate selected in row {0}!"), i + 1), showMessageDialog);
					EditGridField(i, RateTypeColumn.Index);
					if (showMessageDialog)
						return false;
					if(!skipPriceChecking)
                        isValid = false;
                }
			}
			catch
			{
				OperationDetailValidationWarning(
					string.Format(Translator.GetString("An incomplete row detected ({0})"), i + 1), showMessageDialog);
				EditGridField(i, LocationColumn2.Index);
				if (showMessageDialog)
					return false;
				isValid = false;
			}
			// In checking mode the loop stops at the first valid row from the end. Falling through
			// leaves the result of row 0, so the check passes when at least one row is valid.
			// Example: with rows [good, bad], index 1 fails, index 0 passes, and the loop breaks.
			if (justChecking && isValid)
				break;
		}
		if (justChecking && !isValid) return false;

		// Sale rows use the same scan. isValid is reset for each row, so an empty sale list leaves
		// the booking-row result unchanged.
		for (int i = operation.Details.Count - 1; i >= 0; i--)
		{
			isValid = true;
			BookingSaleDetail detail = operation.Details[i];
			try
			{
				string itemName = detail.ItemName;
				Warehouse.Business.Entities.Item item = Warehouse.Business.Entities.Item.Cache.GetById(detail.ItemId);
				if (isValid && (item == null || item.Name != itemName))
				{
					OperationDetailValidationWarning(
						string.Format(Translator.GetString("No valid bill item selected in row {0}!"), i + 1),
						showMessageDialog);
					if (showMessageDialog)
						return false;
					isValid = false;
				}

				if (isValid && !detail.ValidateQuantity())
				{
					// item is non-null here, because a null item already set isValid to false and
					// skipped this check.
					OperationDetailValidationWarning(
						string.Format(Translator.GetString("At least 0.1 items must be entered for '{0}'"), item.Name),
						showMessageDialog);
					if (showMessageDialog)
						return false;
					isValid = false;
				}
			}
			catch
			{
				OperationDetailValidationWarning(
					string.Format(Translator.GetString("An incomplete row detected ({0})"), i + 1), showMessageDialog);
				if (showMessageDialog)
					return false;
				isValid = false;
			}
			if (justChecking && isValid)
				break;
		}
		if (justChecking && !isValid) return false;

		// Pending edits are cancelled only after every row has passed.
		CancelEditing();
		return true;
	}

	protected override string GetNoValidRowsWarning()
	{
		return Translator.GetString("Operation has no valid bookings!");
	}

	protected override string GetInsufficientAvailabilityWarning()
	{
		return string.Empty;
	}

	protected override bool ValidatePurchasePrice(Warehouse.Business.Entities.Item item, int row, bool showMessageDialog)
	{
		// Purchase prices are not checked for bookings; this override returns true for every item.
		return true;
	}

	protected override void btnClear_Clicked(object sender, EventArgs e)
	{
		// Clearing requires both the pre-save hook and the clear confirmation to pass.
		if (!BeforeOperationSaved()) return;

		if (!AskForOperationClear())
			return;

		// In edit mode, the existing booking is voided inside ForEachSaleDetail's transaction step
		// and the page closes. An exception during annulment is only logged, and the page stays
		// open.
		if (editMode)
		{
			if (grid.EditedCell.IsValid)
			    grid.CancelCellEdit();
			if (!RunInTransaction(ForEachSaleDetail)) return;

			try
			{
				operation.Annul();
				this.OnOperationSaved();
				OnPageClose();
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex);
            }
            return;
		}

        EditFirstGridField();
    
        bool changed = false;
		// In new mode, both entries are reset to no_value. AdjustBookingDetails is called
		// directly, with nulls and counts of 1, only when neither entry text was changed.
		if (cbeStay.Entry.Text != GlobalCons.no_value)
		{
			cbeStay.Entry.Text = GlobalCons.no_value;
			changed = true;
		}
		if (cbeLocations.Entry.Text != GlobalCons.no_value)
		{
            cbeLocations.Entry.Text = GlobalCons.no_value;
            changed = true;
		}
		if (!changed)
            operation.AdjustBookingDetails(bookingProfile, null, null, null, null, 1, 1, false);
    }

	protected override bool ShowQuestionForOperationClear()
	{
		// In edit mode, a "Yes" here means the booking will be made void rather than only cleared.
		if (editMode)
		{
			return Message.ShowDialog(Translator.GetString("No actual annulation!"), string.Empty,
					Translator.GetString("Clear edit and make booking void"), GlobalCons.File_BookingPage_png, MessageButtons.YesNo) == ResponseType.Yes;
		}
		return base.ShowQuestionForOperationClear();
	}


	protected override void CancelEditing()
	{
		base.CancelEditing();
		// listView may be null, so its cell edit is cancelled only when it exists.
		listView?.CancelCellEdit();
	}

	private void CheckInPendingDetails(object sender, EventArgs e)
	{
		// Only details still in the Created status are offered; an empty choice returns without
		// refreshing the grid.
		BookingDetail[] arr = BookingLocationChooser.ChooseBookingDetails(operation, (d)=> d.BookingStatus == BookingStatus.Created, bookingProfile, true, false);
		if (arr.Length == 0)
			return;

		foreach (BookingDetail detail in arr)
		{
            // Each detail asks its own check-in question. The result is ignored, and the grid
            // refreshes once after all are processed.
            CheckInDetail(operation, detail, bookingProfile);
        }
        UpdateGridView();
    }

    public static bool CheckInDetail(Booking o, BookingDetail detail, BookingProfile profile)
	{
		// Returns false without changes when the location is not cached or the user declines;
		// otherwise it checks the detail in and prints its registration cards.
		Location loc = Location.Cache.GetById(detail.LocationId);
		if (loc == null)
			return false;

		if (Message.ShowQuestionDialog(Translator.GetString("CheckIn"), string.Format(Translator.GetString("Would you like to process check-in for {0} {1}?"),
			profile.LocationSingleName, loc.Name),
			string.Empty, GlobalCons.File_BookingPage_png, MessageButtons.YesNo, null)
			!= ResponseType.Yes)
		{
			return false;
		}

		detail.CheckIn();
		PrintRegistrationCards(o, detail, profile);
		return true;
	}

}
