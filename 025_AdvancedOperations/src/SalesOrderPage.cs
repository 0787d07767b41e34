/*
 * Implements the work page for creating and editing sales orders on top of the price-rule
 * operation page. The constructor sets up toolbar buttons and loads an existing order by id, or a
 * fresh one, through ReInitializeForm, then checks the license. Saving runs validation, a license
 * check, an optional confirmation, the commit and final price rules, then may show a receipt
 * preview depending on the stored print preference. Afterwards an edited order closes the page,
 * while a new one resets the form.
 */
using System;

using Gdk;
using Gtk;

using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Component.Printing;

using E = Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Licensing;

sealed class SalesOrderPage : WbpOperationWithPriceRules<E.SalesOrder, E.SalesOrderDetail>
{
	/// <summary>
	/// A new order is opened through the other constructor, and the cursor is placed on the item
	/// column only after that setup finishes.
	/// </summary>
	public SalesOrderPage() : this(null)
	{
		cursorAtColumn = colItem.Index;
	}

	public SalesOrderPage(long? o)
	{
		var i = FormHelper.LoadLocalImage("AdvancedOperations.Resources.Images.Icons.new_sales_order.png");
		evbIcon.Add(i);
		i.Show();

		base.PartnerVisible = true;
		base.LocationVisible = true;
		base.UserVisible = true;
		base.DateVisible = true;

		// The discount button appears if either percent or value discounts are enabled.
		if ((BusinessDomain.AppConfiguration.EnablePercentDiscounts || BusinessDomain.AppConfiguration.EnableValueDiscounts))
		{
			btnAddDiscount.Visible = true;
		}
		btnAddRemoveVAT.Visible = true;

		// Import
		btnImport.Visible = BusinessDomain.DataImporters.Count > 0;

		// The form is loaded before the license check; that check only shows an error and does not
		// stop the page from being built.
		ReInitializeForm(o);

		ValidateLicense();
	}

	public override string PageDescription
	{
		get
		{
			return StringResolver.ResolveString(-1291008231);
		}
	}

	public override string HelpFile
	{
		get
		{
			return StringResolver.ResolveString(-1291029375);
		}
	}

	public override string PageTitle
	{
		get
		{
			// The title is computed once and cached. Drafts get one title, an edited saved order
			// includes its formatted number, and anything else gets the new-order title.
			if (pageTitle == null)
			{
				if (operation != null && operation.State == OperationState.Draft)
				{
					pageTitle = Translator.GetString(StringResolver.ResolveString(-1291029265));
				}
				else if (editMode && operation != null)
				{
					pageTitle = string.Format(StringResolver.ResolveString(-1291023339), Translator.GetString(StringResolver.ResolveString(-1291029300)), operation.FormattedOperationNumber);
				}
				else
				{
					pageTitle = Translator.GetString(StringResolver.ResolveString(-1291008231));
				}
			}

			return pageTitle;
		}
	}

	/// <summary>
	/// An id loads that order and throws OperationNotFoundException if it doesn't exist. No id
	/// creates a new order with one empty detail row, stamped with the logged-in user and current
	/// workstation. In both cases the header fields are filled before the grid is built and bound.
	/// </summary>
	protected override void ReInitializeForm(long? o)
	{
		base.ReInitializeForm(o);

		if (o != null)
		{
			operation = Warehouse.AdvancedOperations.Business.Operations.SalesOrder.GetById((long)o);
			if (operation == null)
			{
				throw new OperationNotFoundException();
			}

			base.SetPartnerName(operation.PartnerId);
			base.SetLocationName(operation.LocationId);
			base.SetUserName(operation.UserId);
			SetDate(operation.Date);
			base.SetNote(operation.Note);
			SetOperationTotalAndEditMode();
		}
		else
		{
			operation = new Warehouse.AdvancedOperations.Business.Operations.SalesOrder();
			operation.AddNewDetail();
			operation.LoggedUserId = BusinessDomain.LoggedInUser.Id;
			operation.WorkstationId = BusinessDomain.CurrentWorkstation.Id;

			base.SetPartnerName();
			base.SetLocationName();
			SetUser(BusinessDomain.LoggedInUser);
			SetDate(BusinessDomain.Today);
			base.SetNote(null);
			SetOperationTotalAndNewMode();
		}

		InitializeGrid();
		BindGrid();

		base.LoadGridsAndPanelsState();
	}

	/// <summary>
	/// These column overrides have empty bodies and don't call the base, so the base setup for
	/// purchase price, lot, serial number and date columns doesn't run on this page.
	/// </summary>
	protected override void InitializePurchasePriceColumn(ColumnController o)
	{
	}

	protected override void InitializeSalePriceColumn(ColumnController o)
	{
		base.InitializeSalePriceColumn(o);

		// The property name is replaced after the base setup, so this line must stay after the
		// base call.
		colSalePrice.ListCell.PropertyName = "getSalesOrderDetailSalePrice";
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
		// Without access to this restriction entry the exception stops the page from being added.
		if (!BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291007935)))
		{
			throw new WorkPageAddException(Translator.GetString("You don't have sufficient rights to execute this operation!"));
		}

		OnPageAddingFinish();
	}

	/// <summary>
	/// Does nothing when flag 10 is already set or the license instance is active. Otherwise it
	/// shows the error and sets the flag, so later pages skip the dialog while the flag stays set.
	/// </summary>
	private static void ValidateLicense()
	{
		if (LicenseStatusConsumer.GetFeatureFlag10())
		{
			return;
		}

		var l = LicenseStatusConsumer.GetInstance();
		if (l != null && l.Status == LicenseConsumerStatus.Active)
		{
			return;
		}

		LicenseManager.ShowErrorDialog(Translator.GetString("Sales orders may only be created for users who have purchased the advanced operations license."));
		LicenseStatusConsumer.SetFeatureFlag10(true);
	}

	/// <summary>
	/// The argument decides whether a confirmation is asked before saving. Each check before the
	/// try block returns without saving when it fails: operation and detail validation, an active
	/// license, and BeforeOperationSaved.
	/// </summary>
	public override void OnOperationSave(bool o)
	{
		if (!OperationValidate(true))
		{
			return;
		}

		if (!OperationDetailsValidate(true, false, false))
		{
			return;
		}

		var x = LicenseStatusConsumer.GetInstance();
		// Unlike ValidateLicense, this check has no flag bypass, so saving always requires an
		// active license instance.
		if (x == null || x.Status != LicenseConsumerStatus.Active)
		{
			LicenseManager.ShowErrorDialog(Translator.GetString("You do not have permission to save sales orders."));
			return;
		}

		if (!BeforeOperationSaved())
		{
			return;
		}

		if (o)
		{
			Message m;
			if (editMode)
			{
				m = new MessageOkCancel(Translator.GetString("Save Changes"), string.Empty, Translator.GetString("Save the sales order with the following changes?"), "messagebox-question");
			}
			else
			{
				m = new MessageOkCancel(Translator.GetString("Save As New"), string.Empty, Translator.GetString("Save the sales order?"), "messagebox-question");
			}

			if (!TryAskForConfirmation(m))
			{
				return;
			}
		}

		try
		{
			PrepareOperationForSaving();
			CommitOperation();
		}
		catch (Exception x1)
		{
			MessageError.ShowDialog(Translator.GetString("Operation save failed!"), ErrorSeverity.High, x1);
			// After a failed commit the price-rule details are cleared and the method returns,
			// leaving the page open.
			ClearDetailsFromPriceRules(true);
			return;
		}

		// Final price rules run only after a successful commit.
		ApplyFinalPriceRules();

		var printAfterSave = false;
		if (PrinterHelper.IsPrintingAvailable())
		{
			var printPromt = BusinessDomain.AppConfiguration.GetPrintDocument<Warehouse.AdvancedOperations.Business.Documents.SalesOrderReceipt>();
			// The stored preference picks the case: Ask shows a yes/no question, Yes prints
			// without asking, and anything else skips printing. Printing is also skipped when no
			// printer support is available.
			if (printPromt == AskDialogState.Ask)
			{
				using (var printQuestion = new MessageYesNoRemember(Translator.GetString("Print the document after saving?"), string.Empty, Translator.GetString("Print the sales order?"), "messagebox-question"))
				{
					var answer = (ResponseType)printQuestion.Run();
					if (answer == ResponseType.Yes)
					{
						printAfterSave = true;
					}

					// With the remember box checked, the answer is stored as Yes or No, so the
					// question is not asked again.
					if (printQuestion.RememberChoice)
					{
						BusinessDomain.AppConfiguration.SetPrintDocument<Warehouse.AdvancedOperations.Business.Documents.SalesOrderReceipt>(answer == ResponseType.Yes ? AskDialogState.Yes : AskDialogState.No);
					}
				}
			}
			else if (printPromt == AskDialogState.Yes)
			{
				printAfterSave = true;
			}
		}

		if (printAfterSave)
		{
			// If waiting for pending work returns false, no preview is shown. A preview error is
			// reported but doesn't stop the rest of the save.
			if (WaitForPendingOperationCompletion())
			{
				try
				{
					var receipt = new Warehouse.AdvancedOperations.Business.Documents.SalesOrderReceipt(operation);
					FormHelper.PrintPreviewObject(receipt);
				}
				catch (Exception x2)
				{
					MessageError.ShowDialog(Translator.GetString("Failed to browse report"), ErrorSeverity.High, x2);
				}
			}
		}

		OnOperationSaved();

		// Edit mode closes the page, while a new order resets the form through
		// ReInitializeForm(null) so another order can be entered.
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
		return new MessageOkCancel(Translator.GetString("Save Changes"), string.Empty, Translator.GetString("Save order?"), "messagebox-question");
	}

	protected override Message GetAskSaveNewDialog()
	{
		return new MessageOkCancel(Translator.GetString("Save As New"), string.Empty, Translator.GetString("Save the new order with the following attributes?"), "messagebox-question");
	}

	protected override string GetNoValidRowsWarning()
	{
		return Translator.GetString("Cannot save a document with no valid detail rows!");
	}

	/// <summary>
	/// Sales orders give an empty availability warning and accept any purchase price.
	/// </summary>
	protected override string GetInsufficientAvailabilityWarning()
	{
		return string.Empty;
	}

	protected override bool ValidatePurchasePrice(Warehouse.Business.Entities.Item il, int q, bool rl)
	{
		return true;
	}

	/// <summary>
	/// Records the current operation object and read-only flag for auto-save under a fixed class
	/// name.
	/// </summary>
	public override AutoSavePageState GetCurrentState()
	{
		return new AutoSavePageState
		{
			ClassName = "Data.SalesOrder",
			Operation = operation,
			IsReadOnly = isReadOnly
		};
	}
}
