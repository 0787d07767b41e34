/*
 * Adds barcode printer menu entries to the main window and keeps them in step with the active work
 * page. Initialize must run first. It stores the main form, inserts the launcher item with its
 * permission subnodes, builds the label menu, the Sheets and Label toggles and the print button,
 * and subscribes to window, work book and item-edit events. Once the window has shown, the label
 * menu and print button are visible and allowed only while a BarcodeSheetPreview is the current
 * page. Before an operation is saved, and when an item edit starts, it keeps clones of the
 * affected items, but only if the print-on-price-change prompt is enabled and the user has access.
 */
using System;
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Printing;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;

[Extension("/Warehouse/Presentation/Menu")]
sealed partial class PrintingMenuLauncher : IMenuLauncher
{
	#region Members
	private FrmMain mainForm;
	private MenuItemBase miBarcodePrinter;
	private MenuItemBase miBarcodeSheets;
	private MenuItemBase miBarcodeLabels;
	private MenuItemBase miBarcodePrintSettings;
	/// <summary>
	/// Clones of the items in the operation being saved. The list is refilled on each save and left
	/// empty when the prompt is off or access is denied.
	/// </summary>
	private readonly List<Item> lastSavedItems = new List<Item>();
	/// <summary>
	/// Clone of the item as it was when editing started. It is null when the feature is off, access
	/// is denied, the edit was cancelled, or the edit had no item.
	/// </summary>
	private Item originalEditedItem;
	#endregion

	#region Constructors
	public PrintingMenuLauncher()
	{
	}
	#endregion

	#region Methods

	public void Initialize(FrmMain window)
	{
		this.mainForm = window;

		var miP = PresentationDomain.OSIntegration.CreateMenuItem("Label/_Barcode Printer", () => Translator.GetString("Opens the Barcode Printer"))
			.SetImage("Warehouse.Action.Printer.gif");
		miP.Sensitive = PrinterHelper.IsPrintingAvailable();
		miP.Activated += delegate
		{
			// Each activation opens a new SalePage, which reports its dock window visibility
			// changes back so the Sheets and Label check items follow them.
			this.mainForm.AddNewPage(new SalePage(new EventHandler<BarcodeSheetPreview.WindowVisibilityEventArgs>(SalePage_DockableWindowVisibleChanged)), false);
		};
		// Inserts after the Tools menu when it exists, otherwise after Options.
		var parentForNewOne = this.mainForm.MainMenu.FindMenuItem("mnuTools", true) == null ? "Options" : "mnuTools";

		this.mainForm.MainMenu.InsertAfter(parentForNewOne, miP, true);
		// The four child nodes let each print source be allowed or restricted on its own under the
		// launcher's permission node.
		var itemRestriction = BusinessDomain.RestrictionTree.FindNode(miP.Name);
		itemRestriction.Children.Add(new RestrictionNode("NewSales", () => Translator.GetString("Print from sales")));
		itemRestriction.Children.Add(new RestrictionNode("NewReceptions", () => Translator.GetString("Print from receptions")));
		itemRestriction.Children.Add(new RestrictionNode("NewProductReceptions", () => Translator.GetString("Print from product receptions")));
		itemRestriction.Children.Add(new RestrictionNode("NewCommandsFromKitchen", () => Translator.GetString("Print from kitchen commands")));

		InsertMenuSubItems();
		InsertMenuButton();
		// Hiding is deferred until the window is first shown; the handler unsubscribes itself, so
		// it runs only once.
		this.mainForm.Window.Shown += Window_Shown;
		// Every page added later is checked so that operation pages get save hooks.
		this.mainForm.WorkBook.PageAdded += WorkBook_PageAdded;

		// Subscribe Event
		EditNewGoods.EditItemStarted += EditNewItem_EditItemStarted;
		EditNewGoods.EditItemCompleted += EditNewItem_EditItemCompleted;
		EditNewGoods.EditItemCancelled += EditNewItem_EditItemCancelled;
	}

	private void Window_Shown(object sender, EventArgs e)
	{
		this.mainForm.Window.Shown -= Window_Shown;
		this.miBarcodeLabels.Visible = false;
		this.miBarcodePrinter.Visible = false;
	}

	private void InsertMenuSubItems()
	{
		var os = PresentationDomain.OSIntegration;
		miBarcodeLabels = os.CreateMenuItem("Label/_Barcode Printer",
			() => Translator.GetString("Opens the Barcode Printer")).DisableForToolbar();
		this.mainForm.MainMenu.InsertBefore("mnuFile", miBarcodeLabels, true);

		var op = miBarcodeLabels.SubItems;
		miBarcodeSheets = os.CreateCheckMenuItem("Label/_Sheets",
			() => Translator.GetString("Operation History"));
		op.Add(miBarcodeSheets, true).Activated += new EventHandler(SheetsMenuItem_Activated);

		miBarcodePrintSettings = os.CreateCheckMenuItem("Label/_Label",
			() => Translator.GetString("Barcode Print Settings"));
		op.Add(miBarcodePrintSettings, true).Activated += new EventHandler(LabelsMenuItem_Activated);

		// Page switches and restriction reloads both recompute whether the barcode menu items are
		// shown.
		this.mainForm.WorkBook.CurrentPageChanged += WorkBook_CurrentPageChanged;
		this.mainForm.RestrictionsReloaded += MainForm_RestrictionsReloaded;
	}

	private void InsertMenuButton()
	{
		var os = PresentationDomain.OSIntegration;
		miBarcodePrinter = os.CreateMenuItem("Label/_Print", () => Translator.GetString("Print"))
			.DisableForToolbar();
		this.mainForm.MainMenu.InsertAfter("Edit/_Manage/Action/Wedge2", miBarcodePrinter, true);

		// Prints the current page as a BarcodeSheetPreview; this button is made visible only while
		// such a page is current.
		miBarcodePrinter.Activated += delegate
		{
			((BarcodeSheetPreview)this.mainForm.WorkBook.CurrentPage).Print();
		};
	}

	/// <summary>
	/// Visibility and restriction change together for all four items; for example, switching to
	/// another page hides them and marks them Restricted.
	/// </summary>
	private void OnEnableDisableMenuButton(bool enable)
	{
		miBarcodeLabels.Visible = enable;
		miBarcodeSheets.Visible = enable;
		miBarcodePrintSettings.Visible = enable;
		miBarcodePrinter.Visible = enable;
		UserRestrictionState state = enable ? UserRestrictionState.Allowed : UserRestrictionState.Restricted;
		miBarcodeLabels.SetRestrictionForAll(state);
		miBarcodeSheets.SetRestrictionForAll(state);
		miBarcodePrintSettings.SetRestrictionForAll(state);
		miBarcodePrinter.SetRestrictionForAll(state);
	}

	/// <summary>
	/// Applies the clicked check item's new Active state to the matching dock window of the current
	/// preview page.
	/// </summary>
	private void SetDockableWindowVisible(object sender, BarcodeSheetPreview.DockableWindow dockableWindow)
	{
		var currentPage = (BarcodeSheetPreview)this.mainForm.WorkBook.CurrentPage;
		var mi = (MenuItemBase)sender;
		currentPage.SetWindowVisible(dockableWindow, mi.Active);
	}

	/// <summary>
	/// Hides and restricts the items on non-preview pages. On a preview page, it sets the check
	/// items to that page's dock window state.
	/// </summary>
	private void WorkBook_CurrentPageChanged(object sender, Warehouse.Component.WorkBook.CurrentPageChangedArgs e)
	{
		var pg = this.mainForm.WorkBook.CurrentPage as BarcodeSheetPreview;
		OnEnableDisableMenuButton(pg != null);
		if (pg == null)
			return;
		miBarcodeSheets.Active = pg.IsWindowVisible(BarcodeSheetPreview.DockableWindow.Sheets);
		miBarcodePrintSettings.Active = pg.IsWindowVisible(BarcodeSheetPreview.DockableWindow.Labels);
	}

	/// <summary>
	/// Covers the reverse direction: when a page shows or hides a dock window itself, the matching
	/// check item follows.
	/// </summary>
	private void SalePage_DockableWindowVisibleChanged(object sender, BarcodeSheetPreview.WindowVisibilityEventArgs e)
	{
		if (e.Window() == BarcodeSheetPreview.DockableWindow.Sheets)
			miBarcodeSheets.Active = e.Visible();
		else if (e.Window() == BarcodeSheetPreview.DockableWindow.Labels)
			miBarcodePrintSettings.Active = e.Visible();
	}

	/// <summary>
	/// Only operation pages get before-save and saved hooks; other pages are ignored.
	/// </summary>
	private void WorkBook_PageAdded(object sender, Warehouse.Component.WorkBook.PageAddedArgs e)
	{
		if (e.Page is WbpOperationBase op)
		{
			op.BeforeOperationSave += Operation_BeforeOperationSave;
			op.OperationSaved += Operation_OperationSaved;
		}
	}

	/// <summary>
	/// The list is cleared first so that a skipped save never leaves the previous operation's items
	/// behind.
	/// </summary>
	private void Operation_BeforeOperationSave(object sender, OperationSavedEventArgs e)
	{
		// Clear previous operation's items
		lastSavedItems.Clear();

		// Check if we should skip this feature
		if (BarcodePrinterConfig.Addin.AskToPrintOnItemSalePriceChange == AskDialogState.No)
			return;
		if (!BusinessDomain.RestrictionTree.HasAccess("Label/_Barcode Printer"))
			return;

		// Save all items to list first
		foreach (var detail in e.Operation.DetailsBase)
		{
			// Details whose item is not in the cache are skipped; each clone keeps the item's
			// state from before the save.
			var item = Item.Cache.GetById(detail.ItemId);
			if (item != null)
				lastSavedItems.Add((Item)item.Clone());
		}
	}

	private void EditNewItem_EditItemStarted(object sender, EditItemArgs e)
	{
		// First reset all
		originalEditedItem = null;
		// If config disabled don't continue.
		if (BarcodePrinterConfig.Addin.AskToPrintOnItemSalePriceChange == AskDialogState.No)
			return;
		// If user don't have right to print don't continue.
		if (!BusinessDomain.RestrictionTree.HasAccess("Label/_Barcode Printer"))
			return;
		// if not save our item
		originalEditedItem = e.Item == null ? null : (Item)e.Item.Clone();
	}

	/// <summary>
	/// Dropping the snapshot means a cancelled edit leaves no original item behind for later
	/// comparison.
	/// </summary>
	private void EditNewItem_EditItemCancelled(object sender, EditItemArgs e)
	{
		// Clean our item
		originalEditedItem = null;
	}

	private void SheetsMenuItem_Activated(object sender, EventArgs e)
	{
		SetDockableWindowVisible(sender, BarcodeSheetPreview.DockableWindow.Sheets);
	}

	private void LabelsMenuItem_Activated(object sender, EventArgs e)
	{
		SetDockableWindowVisible(sender, BarcodeSheetPreview.DockableWindow.Labels);
	}

	/// <summary>
	/// Reapplies visibility and restriction for the current page after restrictions are reloaded.
	/// </summary>
	private void MainForm_RestrictionsReloaded(object sender, EventArgs e)
	{
		OnEnableDisableMenuButton(this.mainForm.WorkBook.CurrentPage is BarcodeSheetPreview);
	}
	#endregion
}
