using System;
using System.Linq;
using Gtk;
using Item = Warehouse.Business.Entities.Item;

using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Licensing;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component;
using Warehouse.Component.Printing;
using Warehouse.Data.Model;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;

/// <summary>
/// Proforma invoice editing page with price rules. Saving requires an active license and can print
/// a receipt.
/// </summary>
internal sealed class PageSix : WbpOperationWithPriceRules<Warehouse.AdvancedOperations.Business.Operations.ProformaInvoice, Warehouse.AdvancedOperations.Business.Operations.ProformaInvoiceDetail>
#region Constructors

{
	public PageSix() : this(null)
	{
		// Runs after the chained constructor has initialized the form, so the cursor starts on the
		// item column only for new pages.
		cursorAtColumn = this.colItem.Index;
	}

	public PageSix(long? operationId)
	{
		//Customize the class

		//Add page image
		Image icon = FormHelper.LoadLocalImage("icon.proforma_document.png");
		this.evbIcon.Add(icon);
		icon.Show();

		//Show the partner name
		PartnerVisible = true;

		//Show the location name
		LocationVisible = true;

		//Show the user name
		UserVisible = true;

		//Show operation date
		DateVisible = true;

		// The discount button appears when either percent or value discounts are enabled.
		if (BusinessDomain.AppConfiguration.EnablePercentDiscounts || BusinessDomain.AppConfiguration.EnableValueDiscounts)
			this.btnAddDiscount.Visible = true;

		this.btnAddRemoveVAT.Visible = true;
		// Import is offered only when at least one importer is registered.
		this.btnImport.Visible = BusinessDomain.DataImporters.Count > 0;

		//Prepare the page for display
		this.ReInitializeForm(operationId);

		// Runs last, after the form is fully initialized.
		ShowExceededLicenseConstraintsWarning();
	}

	#endregion
	public override string PageDescription
	{
		get { return "Proforma Invoice"; }
	}

	public override string HelpFile
	{
		get { return "purchase-order-manage/purchase-order-edit-manage.html"; }
	}

	public override string PageTitle
	{
		get
		{
			// Computed on first read and cached in pageTitle. The Sample state takes precedence
			// over edit mode.
			if (pageTitle == null)
			{
				if (operation != null && operation.State == Warehouse.Business.Operations.OperationState.Sample)
					pageTitle = Translator.GetString("Sample");
				else if (this.editMode && operation != null)
					pageTitle = string.Format("Modify {0} {1}", Translator.GetString("Purchase Order"), operation.FormattedOperationNumber);
				else
					pageTitle = Translator.GetString("Proforma Invoice");
			}
			return pageTitle;
		}
	}

	//Implement methods

	/// <summary>
	/// Re-initializes the page in regards to the specified operation id
	/// </summary>
	/// <param name="operationId">The operation id</param>
	/// <remarks>
	/// Passing null as an argument will configure the page for adding a new operation.
	/// </remarks>
	protected override void ReInitializeForm(long? operationId)
	{
		// The base runs first, then operation is replaced and the panels are filled from it.
		base.ReInitializeForm(operationId);

		// ------------------------------------------------------
		//Check if the page is for editing an existing operation
		// ------------------------------------------------------
		if (operationId != null)
		{
			//Retrieve the order from the database
			operation = Warehouse.AdvancedOperations.Business.Operations.ProformaInvoice.GetById(operationId.Value);

			// Callers get OperationNotFoundException instead of an empty page.
			if (operation == null)
				throw new OperationNotFoundException();

			// --------------------------------
			//Display the operation information
			// --------------------------------
			this.SetPartnerName(operation.PartnerId);
			this.SetLocationName(operation.LocationId);
			this.SetUserName(operation.UserId);
			this.SetDate(operation.Date);
			this.SetNote();

			//Diplay operation totals data
			this.SetOperationTotalAndEditMode();
		}
		// --------------------------------------
		//Otherwise, initialize the page for adding
		// --------------------------------------
		else
		{
			//Create the operation object
			operation = new Warehouse.AdvancedOperations.Business.Operations.ProformaInvoice();
			// A new invoice starts with one empty detail line.
			operation.AddNewDetail();

			operation.LoggedUserId = BusinessDomain.LoggedInUser.Id;
			operation.WorkstationId = BusinessDomain.CurrentWorkstation.Id;

			// --------------------------------
			//Display the operation information
			// --------------------------------
			this.SetPartnerName();
			this.SetLocationName();
			this.SetUser(BusinessDomain.LoggedInUser);
			this.SetDate(BusinessDomain.Today);
			this.SetNote();

			//Diplay operation totals data
			this.SetOperationTotalAndNewMode();
		}

		//Initialize datagrid
		this.InitializeGrid();
		// Binding must follow the assignment of operation, because the grid shows its details.
		this.BindGrid();

		//Re-load panels and grid state configurations
		this.LoadGridsAndPanelsState();
	}

	/// <summary>
	/// This empty override, and the others below, leave the purchase price, lot, serial number,
	/// expiration date, production date and lot location columns out of this grid.
	/// </summary>
	protected override void InitializePurchasePriceColumn(ColumnController cols)
	{
	}

	protected override void InitializeSalePriceColumn(ColumnController cols)
	{
		base.InitializeSalePriceColumn(cols);

		// The sale price column cell reads the PriceOut property.
		colSalePrice.ListCell.PropertyName = "PriceOut";
	}

	protected override void InitializeLotNameColumn(ColumnController cols)
	{
	}

	protected override void InitializeSerialNumberColumn(ColumnController cols)
	{
	}

	protected override void InitializeExpirationDateColumn(ColumnController cols)
	{
	}

	protected override void InitializeProductionDateColumn(ColumnController cols)
	{
	}

	protected override void InitializeLotLocationColumn(ColumnController cols)
	{
	}

	public override void OnPageAdding()
	{
		string error;
		// Creating requires the add privilege. The exception stops the page from opening, and
		// OnPageAddingFinish runs only when access is granted.
		if (!BusinessDomain.RestrictionTree.HasAccess("/advanced_operations/operations/proforma_invoice/access/add"))
		{
			error = Translator.GetString("You don't have enough privileges to create new proforma invoices!");
			throw new WorkPageAddException(error);
		}

		OnPageAddingFinish();
	}

	/// <summary>
	/// Feature flag 04 records that the warning was shown. It is set only after the dialog, so with
	/// an active license it stays unset and the check repeats each time.
	/// </summary>
	private static void ShowExceededLicenseConstraintsWarning()
	{
		//Check if the wanring has already been shown
		if (LicenseStatusConsumer.GetFeatureFlag04())
			return;

		LicenseStatusConsumer consumer = LicenseStatusConsumer.GetInstance();
		if (consumer != null && consumer.Status == LicenseConsumerStatus.Active)
			return;

		LicenseManager.ShowErrorDialog(Translator.GetString("The license for this version of the application was exceeded. A functionality restriction was applied!"));

		LicenseStatusConsumer.SetFeatureFlag04(true);
	}

	//Event Handlers

	#region Handles Button Save

	/// <summary>
	/// Saves the current operation
	/// </summary>
	/// <param name="askForConfirmation">if set to <c>true</c> a confirmation is requested before saving</param>
	public override void OnOperationSave(bool askForConfirmation)
	{
		//Validations
		//
		// --------------------
		//Operation Validation
		// --------------------
		if (!OperationValidate(true))
			return;

		// --------------------------
		//Operation Details Validation
		// --------------------------
		if (!OperationDetailsValidate(true))
			return;

		// Checked after validation but before BeforeOperationSaved and the confirmation. Without
		// an active license nothing is committed.
		LicenseStatusConsumer consumer = LicenseStatusConsumer.GetInstance();
		if (consumer == null || consumer.Status != LicenseConsumerStatus.Active)
		{
			LicenseManager.ShowErrorDialog(Translator.GetString("This version of the application doesn't support creation of proforma invoices!"));
			return;
		}

		if (!this.BeforeOperationSaved(null, null))
			return;

		//Ask for confirmation message
		//
		// --------------------
		//Confirmation Message
		// --------------------
		if (askForConfirmation)
		{
			// The wording depends on whether an existing invoice is being edited.
			MessageOkCancel message = editMode ?
				new MessageOkCancel(Translator.GetString("Confirm Operation.Edit"), string.Empty, Translator.GetString("Do you want to save the changes for this proforma invoice?"), "CONFIRM") :
				new MessageOkCancel(Translator.GetString("Confirm Operation.Save"), string.Empty, Translator.GetString("Do you want to save this proforma invoice?"), "CONFIRM");

			if (!TryAskForConfirmation(message))
				return;
		}

		//Commit data
		//
		// ------------
		//Commit Order
		// ------------
		try
		{
			// On failure the price rule details are cleared and saving stops. ApplyFinalPriceRules
			// runs only after a successful commit.
			this.PrepareOperationForSaving();
			CommitOperation();
		}
		catch (Exception ex)
		{
			MessageError.ShowDialog(Translator.GetString("Error.SaveOperation"), ErrorSeverity.Error, ex);
			this.ClearDetailsFromPriceRules();

			return;
		}
		// ----------------------
		//Commit Discount Manager
		// ----------------------
		this.ApplyFinalPriceRules();

		// ----------------------
		//Print the receipt
		// ----------------------
		bool printReceipt = false;
		// A remembered Yes prints and a remembered No skips. NotSaved asks, and it stores the
		// answer only when Remember is ticked.
		if (PrinterHelper.IsPrintingAvailable())
		{
			AskDialogState printState = BusinessDomain.AppConfiguration.GetPrintDocument<ProformaInvoiceReceipt>();
			if (printState == AskDialogState.NotSaved)
			{
				using (MessageYesNoRemember dialog = new MessageYesNoRemember(Translator.GetString(StringResolver.ResolveString(-1291018356)), string.Empty, Translator.GetString(StringResolver.ResolveString(-1291038258)), "CONFIRM"))
				{
					ResponseType response = dialog.Run();
					if (response == ResponseType.Yes)
						printReceipt = true;

					if (dialog.RememberChoice)
						BusinessDomain.AppConfiguration.SetPrintDocument<ProformaInvoiceReceipt>(response == ResponseType.Yes ? AskDialogState.Yes : AskDialogState.No);
				}
			}
			else if (printState == AskDialogState.Yes)
				printReceipt = true;
		}

		// Waiting is attempted only when printing was chosen. A print error is shown but does not
		// stop the post-save steps.
		if (printReceipt && this.WaitForPendingOperationCompletion())
		{
			try
			{
				ProformaInvoiceReceipt receipt = new ProformaInvoiceReceipt(operation);
				FormHelper.PrintPreviewObject(receipt);
			}
			catch (Exception ex)
			{
				MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1291000050)), ErrorSeverity.Error, ex);
			}
		}

		//Let the base class perform post-processing, if needed
		this.OnOperationSaved();

		// Edit mode closes the page. New mode resets the form for the next invoice.
		if (editMode)
			this.OnPageClose();
		else
			this.ReInitializeForm(null);
	}

	/// <summary>
	/// Commits the changes in the operation of the editor page to the database.
	/// </summary>
	/// <remarks>
	/// Overriding classes must use this method to commit changes in operations.
	/// </remarks>
	protected override void CommitOperation()
	{
		//Commit the new order
		this.operation.Commit();
	}

	/// <summary>
	/// The message to show when saving the operation
	/// </summary>
	/// <returns>The message object</returns>
	/// <remarks>
	/// This method gives the opportunity for overriding classes to provide a 
	/// different message when saving the operation.
	/// </remarks>
	protected override Message GetAskSaveEditDialog()
	{
		return new MessageOkCancel(Translator.GetString("Confirm Operation.Edit"), string.Empty, Translator.GetString("Do you want to save the changes for this purchase order?"), "CONFIRM");
	}

	/// <summary>
	/// The message to show when saving the operation
	/// </summary>
	/// <returns>The message object</returns>
	/// <remarks>
	/// This method gives the opportunity for overriding classes to provide a 
	/// different message when saving the operation.
	/// </remarks>
	protected override Message GetAskSaveNewDialog()
	{
		return new MessageOkCancel(Translator.GetString("Confirm Operation.Save"), string.Empty, Translator.GetString("Do you want to save this purchase order?"), "CONFIRM");
	}

	protected override string GetNoValidRowsWarning()
	{
		return Translator.GetString("There is no valid detail lines to save the operation");
	}

	protected override string GetInsufficientAvailabilityWarning()
	{
		return string.Empty;
	}

	protected override bool ValidatePurchasePrice(Item relatedItem, int row, bool isPriceEdit)
	{
		// Purchase prices are never rejected on this page.
		return true;
	}

	#endregion

	public override AutoSavePageState GetCurrentState()
	{
		// The snapshot holds the live operation object and the read-only flag under a fixed class
		// name.
		return new AutoSavePageState
		{
			ClassName = "ProformaInvoice.EditPage",
			Operation = operation,
			IsReadOnly = isReadOnly
		};
	}
}
