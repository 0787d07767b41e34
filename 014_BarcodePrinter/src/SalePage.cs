/*
 * A work page that reuses the sale entry grid to build a list of items whose barcode labels are
 * printed; its operation type is BarcodePrintInvoiceWithoutWarehouse. A price group combo picks
 * the price each row shows. Changing the group can reprice the rows and rechecks promotions, which
 * draw as red struck-through prices. Print checks the rows, writes each row's price into its item
 * for the chosen group, and stores the group id on the operation. It then opens a
 * BarcodeSheetPreview page, generating missing barcodes first if allowed, while the Setups menu
 * prints directly through a quick print setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.BarcodePrinter.Entities;
using Warehouse.Business;
using Warehouse.Business.BarcodeGenerators;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Component.WorkBook;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Item = Warehouse.Business.Entities.Item;

internal sealed class SalePage : WbpSale<Sale, SaleDetail>
{
	/// <summary>
	/// The current group sets row prices, the price column header and promotion checks, and
	/// ValidateBeforeSave stores it on the operation.
	/// </summary>
	private PriceGroup priceGroup = PriceGroup.WholesalePrice;
	/// <summary>
	/// Set only at the end of OnOperationSave, once a preview page was added or edit mode trimmed
	/// its rows. IsSaved reports it.
	/// </summary>
	private bool selectionIsHandled;
	/// <summary>
	/// Comes from the third constructor and is attached to the preview page's visibility event when
	/// Print opens it.
	/// </summary>
	private readonly EventHandler<BarcodeSheetPreview.WindowVisibilityEventArgs> operationSavedHandler;
	private PangoStyle promotionStyle;
	private bool skipPriceUpdateQuestion;
	/// <summary>
	/// Guards LoadPriceGroup against nested calls while it fills the combo.
	/// </summary>
	private bool loadingPriceGroup;
	private bool pageCloseRequested;
	/// <summary>The location of the list, whose price group the prices may come from.</summary>
	private Location location => Location.GetById(operation.LocationId);

	protected override Sale GetById(long id) => Sale.GetById(id);

	[Glade.Widget] private Gtk.Alignment algPanel = null;

	[Glade.Widget] private Gtk.Label lblPriceGroup = null;
	[Glade.Widget] private Gtk.ComboBox cboPriceGroup = null;

	#region General

	/// <summary>
	/// Hides totals, discount, VAT and import controls, swaps the icon, and relabels the save
	/// button as Print. The limitation warning then shows at most once, because its config flag is
	/// set after the first time.
	/// </summary>
	public SalePage() : base(null)
	{
		lblTotal.Visible = lblTotalValue.Visible = false;
		this.evbIcon.Remove(this.evbIcon.Child);
		this.operation.OperationType = OperationType.BarcodePrintInvoiceWithoutWarehouse;
		Gtk.Image image = FormHelper.LoadImage("Printer32.png");
		this.evbIcon.Add(image);
		image.Show();
		this.btnSave.SetChildLabelText(Translator.GetString("Print"), false);
		this.btnSave.SetChildImage(FormHelper.LoadImage("Checked16.png"), null);
		this.btnAddDiscount.Visible = this.btnAddRemoveVAT.Visible = false;
		ShowLimitationIfNeeded();

		this.btnImport.Visible = false;
	}

	/// <summary>
	/// The loaded operation is marked clean so closing an unchanged page asks nothing. editMode
	/// makes Print only drop zero quantity rows and close the page.
	/// </summary>
	public SalePage(Operation operation) : this()
	{
		this.LoadOperation(operation);
		this.operation.IsDirty = false;
		this.editMode = true;
	}

	public SalePage(EventHandler<BarcodeSheetPreview.WindowVisibilityEventArgs> onOperationSave) : this()
	{
		operationSavedHandler = onOperationSave;
	}

	#endregion
	#region Shared Members
	public override string HelpFile
	{
		get
		{
			return "BarcodePrintInvoice";
		}
	}
	protected bool ShowActionsButton
	{
		get
		{
			return false;
		}
	}
	public override string PageDescription
	{
		get { return "Barcode label printing setup"; }
	}
	public override string PageTitle
	{
		get
		{
			return pageTitle ??
			       (pageTitle = Translator.GetString("Barcode Printing"));
		}
	}

	public bool IsSaved()
	{
		return selectionIsHandled;
	}

	public Sale GetSale()
	{
		return operation;
	}
	#endregion
	#region Protected Methods

	/// <summary>
	/// Loads the glade panel that holds the price group combo, moves it into the top addon panel
	/// and adds the extra button. When quick print setups exist, the save button is rebuilt with a
	/// Setups drop-down.
	/// </summary>
	protected override void InitializeForm(long? positionX)
	{
		ComponentHelper.LoadLocalGlade(this, "Warehouse.BarcodePrinter.WbpPriceGroupBarcodePrint.glade", "mainContainer");
		ReInitializeForm(positionX);

		this.algPanel.Reparent(this.algTopAddonPanel);
		this.algTopAddonPanel.Show();
		this.lblPriceGroup.SetText(Translator.GetString("Price Group"));
		this.cboPriceGroup.Changed += cboPriceGroup_Changed;

		VBox mainContainer;
		var btnImportPriceGroupPrintSetup = new PictureButton(Translator.GetString("Load items from predefined setup"));
		btnImportPriceGroupPrintSetup.SetImage(FormHelper.LoadImage("Print23.png"));
		
		btnImportPriceGroupPrintSetup.Clicked += btnImportPriceGroupPrintSetup_Clicked;
		this.vbxAdditionalButtons.PackStart(btnImportPriceGroupPrintSetup, false, true, 0);
		this.algAdditionalButtons.ShowAll();

		List<QuickBarcodePrintSetup> setupList = QuickBarcodePrintSetup.GetAll().ToList();

		// With no setups the save button stays as it is and no menu is built.
		if (setupList.Count == 0)
			return;
		
		Menu mnuSetups = new Menu();
		foreach (QuickBarcodePrintSetup setup in setupList)
		{
			ImageMenuItem mitSetup = new ImageMenuItem(setup.Name);
			mitSetup.Image = FormHelper.LoadImage("Print23.png");
			// The foreach variable is a new variable on each pass, so each menu item prints its
			// own setup.
			mitSetup.Activated += delegate
				{
					PrintBySetup(setup);
				};
			mnuSetups.Append(mitSetup);
		}
		mnuSetups.ShowAll();
		
		PictureButton btnLoadItemsPriceGroupPrintSetup = new PictureButton(Translator.GetString("Setups"));
		btnLoadItemsPriceGroupPrintSetup.SetImage(FormHelper.LoadImage("Print23.png"));
		btnLoadItemsPriceGroupPrintSetup.DropDownMenu = mnuSetups;
		
		// The button is removed first because a GTK widget can have only one parent before it is
		// packed into the new box.
		this.algSave.Remove(this.btnSave);
		mainContainer = new VBox{Spacing = 3};
		mainContainer.PackStart(this.btnSave, false, true, 0);
		mainContainer.PackStart(btnLoadItemsPriceGroupPrintSetup, false, true, 0);
		mainContainer.ShowAll();
		this.algSave.Add(mainContainer);
	}

	/// <summary>
	/// A location whose group is not wholesale loads that group first, which sets priceGroup. The
	/// last call reloads the current value, for example RetailPrice from the location, or the
	/// wholesale default otherwise.
	/// </summary>
	protected override void ReInitializeForm(long? id)
	{
		base.ReInitializeForm(id);
		this.SetLocationName();
		if (location != null && location.PriceGroup != PriceGroup.WholesalePrice)
		{
			LoadPriceGroup(location.PriceGroup);
		}
		this.PartnerVisible = false;
		this.LocationVisible = true;
		this.UserVisible = false;
		this.DateVisible = false;
		LoadPriceGroup(priceGroup);
	}

	protected override void LoadOperationDetails(Operation value)
	{
		base.LoadOperationDetails(value);
		// Promotions are checked only after the base class has filled in the details.
		this.operation.CheckForCurrentPromotion(priceGroup);
	}

	protected override void InitializeGrid()
	{
		base.InitializeGrid();
		// The Barcode column goes just before the sale price column, with relative width 0.1 and
		// at least 70 pixels.
		this.grid.ColumnController.Insert(this.grid.ColumnController.IndexOf(this.colSalePrice), new Column(Translator.GetString("Barcode"), "Barcode", 0.1)
			{
				MinWidth = 70
			});

		this.promotionStyle = new PangoStyle();
		this.promotionStyle.Color = Colors.Red;
		this.promotionStyle.Strikethrough = true;
	}

	/// <summary>
	/// Fills the combo with every sale price group and selects the given one, then stores it and
	/// rechecks promotions. The finally block clears the guard even if loading throws.
	/// </summary>
	private void LoadPriceGroup(PriceGroup priceGroup)
	{
		if (loadingPriceGroup)
			return;

		try
		{
			loadingPriceGroup = true;
			List<KeyValuePair<int, string>> priceGroupList = Currency.GetAllSalePriceGroups();
			this.cboPriceGroup.Load(priceGroupList, "Key", "Value", (int) priceGroup);
			this.priceGroup = priceGroup;
			this.operation.CheckForCurrentPromotion(priceGroup);
		}
		finally
		{
			loadingPriceGroup = false;
		}
	}

	/// <summary>
	/// Declared with new, so it hides rather than overrides. Only calls made through a SalePage
	/// reference reach it.
	/// </summary>
	protected new bool OperationValidate(bool saving)
	{
		return true;
	}

	/// <summary>
	/// This empty override, like the other empty column overrides below, keeps the column out of
	/// the grid.
	/// </summary>
	protected override void InitializePurchasePriceColumn(ColumnController value)
	{
	}

	private void InitializeMarkupColumn(ColumnController value)
	{
	}

	protected override void InitializeSalePriceColumn(ColumnController value)
	{
		base.InitializeSalePriceColumn(value);
		// The header names the selected price group instead of a generic price.
		this.colSalePrice.HeaderText = Currency.GetPriceGroupName(priceGroup);
	}

	protected override void InitializeDiscountColumn(ColumnController value)
	{
	}

	protected override void InitializeDiscountValueColumn(ColumnController value)
	{
	}

	/// <summary>
	/// Lot data columns are made editable so lot, serial and date values can be typed per row. The
	/// other lot columns below do the same.
	/// </summary>
	protected override void InitializeLotNameColumn(ColumnController value)
	{
		base.InitializeLotNameColumn(value);
		this.colLot.ListCell.IsEditable = true;
	}

	protected override void InitializeSerialNumberColumn(ColumnController value)
	{
		base.InitializeSerialNumberColumn(value);
		this.colSerialNo.ListCell.IsEditable = true;
	}

	protected override void InitializeExpirationDateColumn(ColumnController value)
	{
		base.InitializeExpirationDateColumn(value);
		this.colExpirationDate.ListCell.IsEditable = true;
	}

	protected override void InitializeProductionDateColumn(ColumnController value)
	{
		base.InitializeProductionDateColumn(value);
		this.colProductionDate.ListCell.IsEditable = true;
	}

	protected override void InitializeLotLocationColumn(ColumnController value)
	{
		base.InitializeLotLocationColumn(value);
		this.colLotLocation.ListCell.IsEditable = true;
	}

	protected override void InitializeTotalColumn(ColumnController value)
	{
	}

	/// <summary>
	/// After the base class accepts the item, the row's Sign is set to 0 and its price comes from
	/// the current group. The location id is 0 when there is no location, and the row's promotion
	/// is then checked.
	/// </summary>
	public override bool ItemColumnEvaluate(int index, Item item, bool returnItem)
	{
		if (!base.ItemColumnEvaluate(index, item, returnItem))
			return false;

		SaleDetail detail = operation.Details[index];
		detail.Sign = 0;
		if (item != null)
			detail.PriceOut = item.GetPriceGroupPrice(GetOperationPriceGroup(), false, 0, location?.Id ?? 0);

		// When lots are not used the row is tied to lot 1 so no lot has to be chosen (no item here
		// carries its lot in its barcode).
		if (!BusinessDomain.AppConfiguration.ItemsManagementUseLots || item == null)
			detail.LotId = 1;

		detail.CheckForActivePromotion(GetOperationPriceGroup(), location?.Id ?? 0, null);
		return true;
	}

	private void OnBeforeLocationSet(Location value)
	{
	}

	/// <summary>
	/// Only the sale price cell is styled. Rows with a current promotion get the red strikethrough,
	/// and a null style leaves the others plain.
	/// </summary>
	protected override void GridCellStyleProvider(object sender, CellStyleQueryEventArgs e)
	{
		base.GridCellStyleProvider(sender, e);
		if ((e.Cell.Column != colSalePrice.Index))
			return;
		SaleDetail detail = operation.Details[e.Cell.Row];
		e.Style = detail.CurrentPromotion != null ? promotionStyle : null;
	}

	protected override Message GetAskSaveEditDialog()
	{
		return new MessageOkCancel(Translator.GetString("Barcode Printing"), string.Empty, 
			Translator.GetString("You haven't printed your items. Do you really want to leave without printing?"),
			"Question32.png");
	}
	
	protected override Message GetAskSaveNewDialog()
	{
		return new MessageOkCancel(Translator.GetString("Barcode Printing"), string.Empty, 
			Translator.GetString("Do you really want to cancel this operation?"), "Question32.png");
	}

	protected override string GetNoValidRowsWarning()
	{
		return Translator.GetString("Please enter at least one barcode to print.");
	}

	/// <summary>
	/// Returns without doing anything if validation fails. In edit mode it only removes zero
	/// quantity rows; otherwise it opens the preview page, and errors show a dialog and return
	/// before the page closes.
	/// </summary>
	public override void OnOperationSave(bool askGeneralDetails)
	{
		if (!ValidateBeforeSave())
			return;
		if (editMode)
		{
			// Walks backwards so RemoveAt never shifts rows still to be checked: with zero rows at
			// 1 and 3, it removes 3, keeps 2, then removes 1.
			for (int i = operation.Details.Count - 1; i >= 0; i--)
			{
				if (operation.Details[i].Quantity.IsZero())
					operation.Details.RemoveAt(i);
			}
		}
		else
		{
			// Marked clean before the preview opens, so closing this page afterwards does not ask
			// to save.
			this.operation.IsDirty = false;
			try
			{
				ValidateBarcodes(false);
				BarcodeSheetPreview printPage = new BarcodeSheetPreview(operation);
				if (operationSavedHandler != null)
					printPage.AddVisibilityChanged(operationSavedHandler);
				PresentationDomain.MainForm.AddNewPage(printPage, false);
			}
			catch (GLib.GException gex)
			{
				string message;
				// A send-to-device failure gets a printer permission hint, and any other GLib
				// error gets a generic message.
				if (gex.Message.IndexOf("ERROR WHILE SENDING TO DEVICE", StringComparison.OrdinalIgnoreCase) >= 0)
					message = string.Format(Translator.GetString("A printing error occurred: '{0}'{0}Please check if your printer accepts requests coming from your OS user (if works with CUPS - add him to Line Printers group)."), System.Environment.NewLine);
				else
					message = string.Format(Translator.GetString("Unable to print the barcodes. " +
				                                           "Please make sure {0} is operational"), BarcodePrinterConfig.Addin.BarcodePrinter);
				MessageError.ShowDialog(message, ErrorSeverity.Error, gex, MessageButtons.Ok);
				return;
			}
			catch(System.AccessViolationException ex)
			{
				MessageError.ShowDialog(Translator.GetString("Unable to open the page."),
					 ErrorSeverity.Error, ex, MessageButtons.Ok);
				return;
			}
		}
		selectionIsHandled = true;
		this.OnPageClose();
	}

	/// <summary>
	/// Loads any missing Item from the cache and looks for blank barcodes. Unless forceGeneration
	/// is set, it asks or follows the remembered choice (Ask, Yes or No) before generating.
	/// </summary>
	private void ValidateBarcodes(bool forceGeneration)
	{
		// If the details fail validation, it returns without generating anything.
		if (!this.OperationDetailsValidate(true, false, false))
			return;

		foreach (SaleDetail detail in operation.Details.Where(d => d.Item == null))
			detail.Item = Item.Cache.GetById(detail.ItemId);

		var itemList = operation.Details;
		bool generateItems = forceGeneration;
		if (!generateItems && itemList.Any(wk => string.IsNullOrEmpty(wk.Item.BarCode.Trim())))
		{
			if (BarcodePrinterConfig.Addin.AskBeforeBarcodeGeneration == AskDialogState.Ask)
			{
				using (MessageYesNoRemember message = new MessageYesNoRemember(Translator.GetString("Generate item barcodes?"),
				       string.Empty,
				       Translator.GetString("Some items selected for printing do not have barcode identifiers. The missing barcodes are going to be generated, identifier ranges for each item will be specified by Code. Do you want to generate them?"),
				       "Question32.png"))
				{
					ResponseType messageResult = message.Run();
					if (messageResult == ResponseType.Yes)
					{
						generateItems = true;
					}
					if (message.RememberChoice)
						BarcodePrinterConfig.Addin.AskBeforeBarcodeGeneration = (messageResult == ResponseType.Yes) ? AskDialogState.Yes : AskDialogState.No;
				}
			}
			else if (BarcodePrinterConfig.Addin.AskBeforeBarcodeGeneration == AskDialogState.Yes)
			{
				generateItems = true;
			}
		}

		if (generateItems)
		{
			var barcodeType = BusinessDomain.AppConfiguration.GeneratedBarcodeType;
			// Each item id is generated only once. With rows for items 5, 5 and 7 all blank, row 0
			// generates for 5, copies it to row 1 and removes 5; row 1 is skipped and row 2
			// generates for 7.
			List<long> itemIds = itemList.Select(wl => wl.ItemId).Distinct().ToList();
			try
			{
				foreach (SaleDetail barcodeItem in itemList.Where(wl=>string.IsNullOrEmpty(wl.Item.BarCode.Trim()) && itemIds.Contains(wl.ItemId)))
				{	
					// The barcode is built from the item's Code using the configured barcode type.
					barcodeItem.Item.BarCode = BarcodeGenerator.Generate(barcodeType, barcodeItem.Item.Code);
					SaleDetail currentItem = barcodeItem;
					foreach (SaleDetail updateBarcode in operation.Details.Where(o => o.ItemId == currentItem.ItemId))
					{
						updateBarcode.Item.BarCode = barcodeItem.Item.BarCode;
					}

					barcodeItem.Item.CommitChanges();
					itemIds.Remove(barcodeItem.ItemId);
				}
			}
			catch (InvalidDataException ex)
			{
				MessageError.ShowDialog(ex.Message, ErrorSeverity.Error, ex, MessageButtons.Ok);
			}
		}
	}

	/// <summary>
	/// Throwing WorkPageAddException stops the page from opening for users without
	/// BarcodePrinterAccess.
	/// </summary>
	public override void OnPageAdding()
	{
		if (!BusinessDomain.RestrictionTree.HasAccess("BarcodePrinterAccess"))
		{
			throw new WorkPageAddException(Translator.GetString("Only administrators can use barcode printing."));
		}
		base.OnPageAddingFinish();
	}

	/// <summary>
	/// Commits the cell being edited first. A detail validation failure returns without setting
	/// Canceled; otherwise a dirty list asks, and any answer but Ok cancels the close.
	/// </summary>
	protected override void OnPageCloseRequested(object sender, WorkBookPageCloseArgs e)
	{
		try
		{
			this.CurrentColumnEvaluate();
			pageCloseRequested = true;
			
			if (!this.OperationDetailsValidate(false, true, false))
				return;

			if (operation.IsDirty)
			{
				using (Message message = editMode ? GetAskSaveEditDialog() : GetAskSaveNewDialog())
				{
					if (message.Run() != ResponseType.Ok)
					{
						e.Canceled = true;
					}
				}
			}
		}
		finally
		{
			pageCloseRequested = false;
		}
	}

	/// <summary>
	/// Returns early once the warning was shown, or when a license exists whose Status is Active.
	/// Otherwise it warns and sets the flag so the warning appears only once.
	/// </summary>
	private static void ShowLimitationIfNeeded()
	{
		if (BarcodePrinterConfig.LimitationWarningDisplayed)
			return;

		LicenseConsumer license = LicenseConsumer.Current();
		
		if(license != null && license.Status == LicenseConsumerStatus.Active)
			return;
		
		MessageError.ShowDialog(Translator.GetString("Virtual RPi is used. Max items is limited to 25."), ErrorSeverity.Warning);
		BarcodePrinterConfig.LimitationWarningDisplayed = true;
	}

	private PriceGroup GetOperationPriceGroup()
	{
		return priceGroup;
	}

	/// <summary>
	/// Saves the class name, operation and read-only flag so autosave can rebuild this page.
	/// </summary>
	public override AutoSavePageState GetCurrentState()
	{
		AutoSavePageState state = new AutoSavePageState
		{
			ClassName = typeof(SalePage).FullName,
			Operation = this.operation,
			IsReadOnly = this.isReadOnly
		};
		return state;
	}
	#endregion
	#region Event Handlers

	/// <summary>
	/// Ignores a selection equal to the current group. Otherwise it updates the header and, if any
	/// row has an item, asks whether to reprice.
	/// </summary>
	private void cboPriceGroup_Changed(object sender, EventArgs e)
	{
		PriceGroup currentPriceGroup = (PriceGroup) this.cboPriceGroup.GetSelectedValue();
		if (currentPriceGroup == priceGroup)
			return;

		this.colSalePrice.HeaderText = Currency.GetPriceGroupName(currentPriceGroup);
		if (operation.Details.Any(wh => wh.ItemId > 0))
		{
			// Only Yes rewrites OriginalPriceOut for rows that have an item. No or Cancel keep the
			// prices, but the group still switches below.
			if (skipPriceUpdateQuestion || Message.ShowQuestionDialog(Translator.GetString("You have item prices set."),
				    Translator.GetString("Do you want to update list's prices based on selected price group?"), string.Empty, "Question32.png", MessageButtons.YesNoCancel, null) == ResponseType.Yes)
			{
				foreach (SaleDetail detail in operation.Details)
				{
					Item currentItem = detail.Item;
					if(currentItem != null)
						detail.OriginalPriceOut = currentItem.GetPriceGroupPrice(currentPriceGroup, false, 0, location?.Id ?? 0);
				}
			}
		}

		priceGroup = currentPriceGroup;
		this.operation.CheckForCurrentPromotion(currentPriceGroup);
		this.grid.QueueDrawIdle();
	}

	/// <summary>
	/// Forces barcode generation for rows without barcodes, skipping the question.
	/// </summary>
	private void btnImportPriceGroupPrintSetup_Clicked(object sender, EventArgs e)
	{
		ValidateBarcodes(true);
	}

	/// <summary>
	/// Uses the same checks as Print, then prints directly through the setup. Any exception is
	/// shown, and the page stays open with selectionIsHandled unchanged.
	/// </summary>
	private void PrintBySetup(QuickBarcodePrintSetup setup)
	{
		if (!ValidateBeforeSave())
			return;

		BusinessDomain.FeedbackProvider.TrackEvent("BarcodePrinter", "QuickPrint", "Barcode Printing");
		try
		{
			setup.Print(operation);
		}
		catch (Exception ex)
		{
			MessageError.ShowDialog(Translator.GetString("Unable to open the page."), ErrorSeverity.Error, ex, MessageButtons.Ok);
		}
	}
	
	#endregion

	/// <summary>
	/// Labels need no stock, so lot quantities are never checked.
	/// </summary>
	protected override bool ValidateLotQuantity(Item item, BindList<SaleDetail> list, int itemIndex, bool checkForExisting)
	{
		return true;
	}

	/// <summary>
	/// Validates the rows, loads any missing Item, and sets each item's price for the selected
	/// group to the row's PriceOut.
	/// </summary>
	private bool ValidateBeforeSave()
	{
		if (!this.OperationDetailsValidate(true, false, false))
			return false;

		foreach (SaleDetail item in operation.Details)
		{
			if (item.Item == null)
				item.Item = Item.Cache.GetById(item.ItemId);

			// The label reads the row's lot itself (PriceListItem).
			item.Item.SetPriceGroupPrice(priceGroup, item.PriceOut);
		}

		// The group is stored as a long under the RPI_OPERATION_PRICEGROUPID property.
		operation.SetPropertyValue("RPI_OPERATION_PRICEGROUPID", (long)priceGroup);
		return true;
	}
}
