/*
 * Provides the page for creating, editing and saving purchase orders, built on the price-rule
 * operation page base. Construction sets which header fields and buttons are shown, then
 * ReInitializeForm either loads an existing PurchaseOrder by id or starts a new one, and binds the
 * grid. Saving runs validation, a license check, an optional confirmation, the commit, final price
 * rules and an optional receipt preview. It then closes the page in edit mode or resets it for a
 * new order. The inherited operation, editMode and pageTitle fields carry state between these
 * steps.
 */
using System;
using System.Linq;
using Gtk;
using Item = Warehouse.Business.Entities.Item;

using Warehouse.AdvancedOperations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Business.Resources;
using Warehouse.Component.ListView;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Data.Utils;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Documents;

internal sealed class PurchaseOrderPage : WbpOperationWithPriceRules<PurchaseOrder, PurchaseOrderDetail>
{
	/// <summary>
	/// Chains to the id overload with null, so a new order is created. After that, the cursor is
	/// placed on the item column.
	/// </summary>
	public PurchaseOrderPage() : this(null) { cursorAtColumn = colItem.Index; }

	public PurchaseOrderPage(long? id)
	{
		LoadForm(id);
	}

	public override string PageDescription
	{
		get { return "Used to create purchase order."; }
	}

	public override string HelpFile
	{
		get { return Constants.PurchaseOrder; }
	}

	public override string PageTitle
	{
		get
		{
			// The title is computed once and cached in pageTitle. The draft check comes first, so
			// an edited draft shows the draft title rather than its number.
			if (pageTitle == null)
			{
				if (operation?.OperationState == OperationState.Draft)
				{
					pageTitle = Translator.GetString("Edit Draft Purchase Order");
				}
				else if (editMode && operation != null)
				{
					pageTitle = string.Format(Translator.GetString("{0} No. {1}"), Translator.GetString("Purchase Order"),
											  operation.FormattedOperationNumber);
				}
				else
				{
					pageTitle = Translator.GetString("Purchase Order");
				}
			}

			return pageTitle;
		}
	}

	private void LoadForm(long? id)
	{
		var priceIcon = FormHelper.LoadLocalImage(Constants.IconPurchase);
		evbIcon.Add(priceIcon);
		priceIcon.Show();

		PartnerVisible = true;
		LocationVisible = true;
		UserVisible = true;
		DateVisible = true;

		// The discount button appears when either percent or value discounts are enabled.
		if (BusinessDomain.AppConfiguration.EnablePercentDiscounts
			|| BusinessDomain.AppConfiguration.EnableValueDiscounts)
		{
			btnAddDiscount.Visible = true;
		}

		btnAddRemoveVAT.Visible = true;

		// Import is offered only when at least one data importer is registered.
		btnImport.Visible = (BusinessDomain.DataImporters.Count > 0);

		ReInitializeForm(id);
		ShowLicenseAtFormLoad();
	}

	protected override void ReInitializeForm(long? id)
	{
		base.ReInitializeForm(id);

		if (id.HasValue)
		{
			operation = PurchaseOrder.GetById(id.Value);

			// A null result means no order has this id; throwing stops the page from being built
			// around a missing operation.
			if (operation == null)
			{
				throw new OperationNotFoundException();
			}

			SetPartnerName(operation.PartnerId);
			SetLocationName(operation.LocationId);
			SetUserName(operation.UserId);
			SetDate(operation.Date);
			SetNote(operation.Note);

			SetOperationTotalAndEditMode();
		}
		else
		{
			operation = new PurchaseOrder();
			// A new order starts with one empty detail row, giving the grid a first line to edit.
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

		// Runs in both branches, so the grid is rebuilt for whichever operation was just set.
		InitializeGrid();
		BindGrid();

		LoadGridsAndPanelsState();
	}

	protected override void InitializePurchasePriceColumn(ColumnController column)
	{
		base.InitializePurchasePriceColumn(column);

		// Purchase price becomes editable and bound to the VAT-exclusive property, so typed values
		// are stored without VAT.
		colPurchasePrice.ListCell.IsEditable = true;
		colPurchasePrice.ListCell.PropertyName = "PurchasePriceWithoutVAT";
	}

	/// <summary>
	/// These empty overrides replace the base set-up of the lot, serial, date and lot-location
	/// columns, so that set-up does not run for purchase orders.
	/// </summary>
	protected override void InitializeLotNameColumn(ColumnController column) { }

	protected override void InitializeSerialNumberColumn(ColumnController column) { }

	protected override void InitializeExpirationDateColumn(ColumnController column) { }

	protected override void InitializeProductionDateColumn(ColumnController column) { }

	protected override void InitializeLotLocationColumn(ColumnController column) { }

	public override void OnPageAdding()
	{
		// Throwing here prevents the page from being added; OnPageAddingFinish runs only when
		// access is granted.
		if (!BusinessDomain.RestrictionTree.HasAccess(AccessCode.PurchaseOrders))
			throw new WorkPageAddException(Translator.GetString("You do not have permission to create a new purchase order."));

		OnPageAddingFinish();
	}

	protected override bool PurchasePriceColumnEvaluate(CellPosition position, string value)
	{
		// The && short-circuits, so the base evaluation runs only if CheckPurchasePrice accepts
		// the value.
		return CheckPurchasePrice(position.Row, value) && base.PurchasePriceColumnEvaluate(position, value);
	}

	protected override bool SalePriceColumnEvaluate(CellPosition position, string value)
	{
		return CheckSalePrice(position.Row, value) && base.SalePriceColumnEvaluate(position, value);
	}

	private static void ShowLicenseAtFormLoad()
	{
		// Once the flag is set the notice is skipped. Setting it after the dialog means the notice
		// appears at most once while the flag stays true.
		if (LicenseStatusConsumer.GetFeatureFlag11())
		{
			return;
		}

		var license = LicenseStatusConsumer.GetInstance();

		// An active license needs no notice; a null instance falls through to the dialog.
		if (license != null && license.Status == LicenseConsumerStatus.Active)
		{
			return;
		}

		LicenseManager.ShowErrorDialog(Translator.GetString("You cannot save this operation, your license has expired.For more information contact Warehouse Support team."));

		LicenseStatusConsumer.SetFeatureFlag11(true);
	}

	public override void OnOperationSave(bool silentReset)
	{
		// Checks run in order: header, details, license, then BeforeOperationSaved. Any failure
		// returns before prompting or saving.
		if (!OperationValidate(true))
		{
			return;
		}

		if (!OperationDetailsValidate(true))
		{
			return;
		}

		var license = LicenseStatusConsumer.GetInstance();
		// A missing license instance is treated the same as an inactive one.
		if (license == null || license.Status != LicenseConsumerStatus.Active)
		{
			LicenseManager.ShowErrorDialog(Translator.GetString("You cannot save this operation, your license has expired. For more information contact Warehouse Support team."));
			return;
		}

		if (!BeforeOperationSaved())
		{
			return;
		}

		// Confirmation is asked only when silentReset is true. In edit mode the text warns that
		// the original operation is deactivated and replaced by a new one.
		if (silentReset)
		{
			Message confirmDialog = editMode
				? (Message)new MessageOkCancel(
					Translator.GetString("This action will deactivate the original operation and create a new operation based on changes."),
					string.Empty, Translator.GetString("Do you want to proceed?"), Constants.ApplicationNameShort)
				: new MessageOkCancel(string.Concat(Translator.GetString("Click Ok to proceed with this action."), Environment.NewLine, Environment.NewLine,
											   Translator.GetString("Note: Cancelling the action may result in losing currently unsaved data.")),
									  string.Empty, Translator.GetString("Are you sure you want to save this operation?"),
									  Constants.ApplicationNameShort);

			if (!TryAskForConfirmation(confirmDialog))
			{
				return;
			}
		}

		try
		{
			// If preparation or commit throws, the error is shown and ClearDetailsFromPriceRules
			// runs before returning. Price rules, printing and the page reset are then skipped.
			PrepareOperationForSaving();

				CommitOperation();
		}
		catch (Exception ex)
		{
			MessageError.ShowDialog(Translator.GetString("Failed to save current operation."), ErrorSeverity.None, ex);

			ClearDetailsFromPriceRules();

			return;
		}

		// Reached only after a successful commit.
		ApplyFinalPriceRules();

		bool showPreview = false;

		if (PrinterHelper.IsPrintingAvailable())
		{
			// The stored preference decides what happens: Ask prompts, Yes previews directly, and
			// any other value skips printing.
			AskDialogState response = BusinessDomain.AppConfiguration.GetPrintDocument<PurchaseOrderReceipt>();

			if (response == AskDialogState.Ask)
			{
				using (var dialog = new MessageYesNoRemember(Translator.GetString("Do you want to print purchase order receipt?"),
															 string.Empty, Translator.GetString("The Purchase Order has been successfully saved."),
															 Constants.ApplicationNameShort))
				{
					ResponseType res = dialog.Run();

					if (res == ResponseType.Yes)
					{
						showPreview = true;
					}

					// A remembered answer is stored as Yes or No, so later saves skip the prompt.
					if (dialog.RememberChoice)
					{
						BusinessDomain.AppConfiguration.SetPrintDocument<PurchaseOrderReceipt>
							(res == ResponseType.Yes ? AskDialogState.Yes : AskDialogState.No);
					}
				}
			}
			else if (response == AskDialogState.Yes)
			{
				showPreview = true;
			}
		}

		// Because of short-circuiting, WaitForPendingOperationCompletion is called only when a
		// preview is wanted, and the preview is built only if it returns true.
		if (showPreview && WaitForPendingOperationCompletion())
		{
			try
			{
				var doc = new PurchaseOrderReceipt(operation);
				FormHelper.PrintPreviewObject(doc);
			}
			catch (Exception ex)
			{
				MessageError.ShowDialog(Translator.GetString("Failed to generate document: '{0}'."), ErrorSeverity.None, ex, MessageButtons.Ok);
			}
		}

		OnOperationSaved();

		// An edited order closes its page; a new order resets the form via ReInitializeForm(null)
		// for the next entry.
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
		// Committing delegates entirely to PurchaseOrder.Commit.
		operation.Commit();
	}

	protected override Message GetAskSaveEditDialog()
	{
		return new MessageOkCancel(
			Translator.GetString("This action will deactivate the original operation and create a new operation based on changes."),
			string.Empty, Translator.GetString("Are you sure you want to save the changes to this operation?"), Constants.ApplicationNameShort);
	}

	protected override Message GetAskSaveNewDialog()
	{
		return new MessageOkCancel(
			string.Concat(Translator.GetString("Click Ok to proceed with this action."), Environment.NewLine, Environment.NewLine,
						  Translator.GetString("Note: Cancelling the action may result in losing currently unsaved data.")),
			string.Empty, Translator.GetString("Are you sure you want to save this operation?"), Constants.ApplicationNameShort);
	}

	protected override string GetNoValidRowsWarning()
	{
		return Translator.GetString("Purchase order must consist of at least one item.");
	}

	protected override string GetInsufficientAvailabilityWarning()
	{
		// An empty warning, so no availability message is produced for purchase orders.
		return string.Empty;
	}

	protected override bool ValidatePurchasePrice(Item item, int currentPrice, bool isNull)
	{
		// Every purchase price passes, whatever the item or value.
		return true;
	}

	public override AutoSavePageState GetCurrentState()
	{
		// The autosave snapshot records the page class name, the current operation and the
		// read-only flag.
		return new AutoSavePageState { ClassName = "WpUcPurchaseOrder", Operation = operation, IsReadOnly = isReadOnly };
	}
}
