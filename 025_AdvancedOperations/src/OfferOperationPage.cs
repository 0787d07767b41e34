/*
 * Work page for creating and editing offers, built on the operation page with price rules.
 * Initialize sets up the icon, header and toolbar. ReInitializeForm then either loads an existing
 * offer by id or starts a new one with a blank detail, the current user, workstation and today's
 * date. Lot, serial, date and purchase-price columns are omitted, and sale prices bind to
 * PriceWithVAT. Saving runs validation, a license check, optional confirmation, commit, final
 * price rules and optional printing. It then closes the page in edit mode or resets it for another
 * new offer.
 */
using System;
using Gtk;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Item = Warehouse.Business.Entities.Item;

internal sealed class OfferOperationPage : WbpOperationWithPriceRules<Offer, OfferDetail>
{
	public override string PageDescription => "Create a new offer";

	public override string HelpFile => "warehouse.hlp.base:///0203_1_Operation_3..htm";

	public override string PageTitle
	{
		get
		{
			// The title is cached in pageTitle after the first read, so later state changes do not
			// recompute it here.
			if (pageTitle != null)
			{
				return pageTitle;
			}

			// An error state takes priority over edit mode, so an invalid loaded offer is titled
			// "Invalid Offer".
			if (operation?.State == OperationState.Error)
			{
				pageTitle = Translator.GetString("Invalid Offer");
			}
			else if (editMode && operation != null)
			{
				pageTitle = string.Format(
					"{0} {1}", 
					Translator.GetString("Offer"), 
					operation.FormattedOperationNumber);
			}
			else
			{
				pageTitle = Translator.GetString("Create a new offer");
			}

			return pageTitle;
		}
	}

	public OfferOperationPage()
		: this(null)
	{
		// The parameterless constructor runs full initialization first, then puts the cursor in
		// the item column.
		cursorAtColumn = colItem.Index;
	}

	public OfferOperationPage(long? operationId)
	{
		Initialize(operationId);
	}

	private void Initialize(long? operationId)
	{
		//// - Page icon
		Image iconImage = FormHelper.LoadLocalImage("Operations/Booking/images-svg-Offer_32x32.svg");
		evbIcon.Add(iconImage);
		iconImage.Show();

		//// - Header configuration
		PartnerVisible = true;
		LocationVisible = true;
		UserVisible = true;
		DateVisible = true;

		//// - Toolbar configuration
		if (BusinessDomain.AppConfiguration.EnablePercentDiscounts || BusinessDomain.AppConfiguration.EnableValueDiscounts)
		{
			btnAddDiscount.Visible = true;
		}

		btnAddRemoveVAT.Visible = true;
		btnImport.Visible = BusinessDomain.DataImporters.Count > 0;

		//// - Initialize
		ReInitializeForm(operationId);

		// Runs after the form is built, so any license dialog appears over a fully initialized
		// page.
		CheckLicense();
	}

	protected override void ReInitializeForm(long? o)
	{
		base.ReInitializeForm(o);

		if (o.HasValue)
		{
			// An unknown id throws OperationNotFoundException, which aborts page construction.
			operation = Offer.GetById(o.Value);
			if (operation == null)
			{
				throw new OperationNotFoundException();
			}

			SetPartnerName(operation.PartnerId);
			SetLocationName(operation.LocationId);
			SetUserName(operation.UserId);
			SetDate(operation.Date);
			SetNote(null);
			SetOperationTotalAndEditMode();
		}
		else
		{
			operation = new Offer();
			// A new offer starts with one empty detail row so the grid has a line to type into.
			operation.AddNewDetail();

			operation.LoggedUserId = BusinessDomain.LoggedInUser.Id;
			operation.WorkstationId = BusinessDomain.CurrentWorkstation.Id;

			SetPartnerName();
			SetLocationName();
			SetUser(BusinessDomain.LoggedInUser);
			SetDate(BusinessDomain.Today);
			SetNote(null);
			SetOperationTotalAndNewMode();
		}

		// The grid is initialized and bound only after operation is assigned, so it shows the
		// loaded or new offer.
		InitializeGrid();
		BindGrid();

		LoadGridsAndPanelsState();
	}

	protected override void InitializePurchasePriceColumn(ColumnController o)
	{
	}

	protected override void InitializeSalePriceColumn(ColumnController o)
	{
		base.InitializeSalePriceColumn(o);

		// Redirects the sale price cell to PriceWithVAT instead of the property the base column
		// uses.
		colSalePrice.ListCell.PropertyName = "PriceWithVAT";
	}

	protected override void InitializeLotNameColumn(ColumnController o)
	{
	}

	protected override void InitializeSerialNumberColumn(ColumnController o)
	{
	}

	protected override void InitializeExpirationDateColumn(ColumnController o)
	{
	}

	protected override void InitializeProductionDateColumn(ColumnController o)
	{
	}

	protected override void InitializeLotLocationColumn(ColumnController o)
	{
	}

	public override void OnPageAdding()
	{
		if (!BusinessDomain.RestrictionTree.HasAccess("ADD_OFFER"))
		{
			throw new WorkPageAddException(Translator.GetString("Unable to add a new offer"));
		}

		OnPageAddingFinish();
	}

	private static void CheckLicense()
	{
		// Once the flag is set after the dialog below, later calls return here without showing the
		// dialog again.
		if (LicenseStatusConsumer.GetFeatureFlag12())
		{
			return;
		}

		var edition = LicenseStatusConsumer.GetInstance();
		// A Limited status returns silently; a null instance or any other status falls through to
		// the error dialog.
		if (edition?.Status == LicenseConsumerStatus.Limited)
		{
			return;
		}

		LicenseManager.ShowErrorDialog(
			Translator.GetString("Limited edition warehouse license found. Offers are not available in this edition. Register the full version to enable this functionality."));
		LicenseStatusConsumer.SetFeatureFlag12(true);
	}

	public override void OnOperationSave(bool askConfirmation)
	{
		if (!OperationValidate(true))
		{
			return;
		}

		if (!OperationDetailsValidate(true, false, false))
		{
			return;
		}

		var edition = LicenseStatusConsumer.GetInstance();
		// Saving continues only with a non-null Limited status. Otherwise a message is shown and
		// nothing is committed.
		if (edition == null || edition.Status != LicenseConsumerStatus.Limited)
		{
			LicenseManager.ShowErrorDialog(
				Translator.GetString("Full license found. As the offers functionality is only available in the limited edition this operation will not be saved."));
			return;
		}

		if (!BeforeOperationSaved())
		{
			return;
		}

		// The dialog chosen here carries the same texts as GetAskSaveEditDialog and
		// GetAskSaveNewDialog.
		if (askConfirmation)
		{
			Message askDialog;
			if (editMode)
			{
				askDialog = new MessageOkCancel(
					Translator.GetString("Save offer?"),
					string.Empty,
					Translator.GetString("The values of this offer will be updated with the ones shown"),
					"CONFIRM");
			}
			else
			{
				askDialog = new MessageOkCancel(
					Translator.GetString("Create offer?"),
					string.Empty,
					Translator.GetString("A new offer will be created with the values shown"),
					"CONFIRM");
			}

			if (!TryAskForConfirmation(askDialog))
			{
				return;
			}
		}

		// If preparing or committing fails, the error is shown and the price-rule details are
		// cleared. The method then returns before final price rules, printing or the saved
		// notification.
		try
		{
			PrepareOperationForSaving();
			CommitOperation();
		}
		catch (Exception ex)
		{
			MessageError.ShowDialog(
				Translator.GetString("Failed to save offer"),
				ErrorSeverity.Normal,
				ex,
				MessageButtons.Ok);
			ClearDetailsFromPriceRules();
			return;
		}

		// Final price rules run only after a successful commit.
		ApplyFinalPriceRules();

		bool printOperation = false;
		// With the Ask setting the user is prompted, but only if printing is available, and a
		// remembered answer is stored as Yes or No. With Yes, the offer prints whenever printing
		// is available, and any other setting skips printing.
		if (BusinessDomain.AppConfiguration.GetPrintDocument<OfferReceipt>() == AskDialogState.Ask)
		{
			if (PrinterHelper.IsPrintingAvailable())
			{
				using (var askDialog = new MessageYesNoRemember(
					Translator.GetString("Do you want to print the operation?"),
					string.Empty,
					Translator.GetString("Only valid if there is a protein bar already assigned to the printer"),
					"CONFIRM"))
				{
					ResponseType response = askDialog.Run();
					if (response == ResponseType.Yes)
					{
						printOperation = true;
					}

					if (askDialog.RememberChoice)
					{
						BusinessDomain.AppConfiguration.SetPrintDocument<OfferReceipt>(
							response == ResponseType.Yes ? AskDialogState.Yes : AskDialogState.No);
					}
				}
			}
		}
		else if (BusinessDomain.AppConfiguration.GetPrintDocument<OfferReceipt>() == AskDialogState.Yes)
		{
			if (PrinterHelper.IsPrintingAvailable())
			{
				printOperation = true;
			}
		}

		// Short-circuiting means WaitForPendingOperationCompletion is called only when printing
		// was chosen.
		if (printOperation &&
			WaitForPendingOperationCompletion())
		{
			try
			{
				var document = new OfferReceipt(operation);
				FormHelper.PrintPreviewObject(document);
			}
			catch (Exception ex)
			{
				MessageError.ShowDialog(
					Translator.GetString("Failed to print the operation"),
					ErrorSeverity.Normal,
					ex,
					MessageButtons.Ok);
			}
		}

		OnOperationSaved();

		// Edit mode closes the page, and new mode reinitializes it with a fresh offer for the next
		// entry.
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
		operation.Commit();
	}

	protected override Message GetAskSaveEditDialog()
	{
		return new MessageOkCancel(
			Translator.GetString("Save offer?"),
			string.Empty,
			Translator.GetString("The values of this offer will be updated with the ones shown"),
			"CONFIRM");
	}

	protected override Message GetAskSaveNewDialog()
	{
		return new MessageOkCancel(
			Translator.GetString("Create offer?"),
			string.Empty,
			Translator.GetString("A new offer will be created with the values shown"),
			"CONFIRM");
	}

	protected override string GetNoValidRowsWarning()
	{
		return Translator.GetString("No information to save. Minimum quantity or product required");
	}

	protected override string GetInsufficientAvailabilityWarning()
	{
		// Offers report no availability warning text.
		return string.Empty;
	}

	protected override bool ValidatePurchasePrice(Item o, int position, bool showMessage)
	{
		//// No price validation for offers
		return true;
	}

	/// <summary>
	/// The auto-save state is tagged with the class name string "OfferWorkPage" and carries the
	/// current operation and read-only flag.
	/// </summary>
	public override AutoSavePageState GetCurrentState()
	{
		return new AutoSavePageState
		{
			ClassName = "OfferWorkPage",
			Operation = operation,
			IsReadOnly = isReadOnly
		};
	}
}
