/*
 * Handles the grid buttons of the touch-screen order page: picking a button's icon or color while
 * editing, switching the page between edit modes, and acting on a button press according to its
 * type string. HandleButtonClick is the central dispatcher. It first drops any edit mode through
 * ChangeMode, then opens pages in itemsBook, adds items to currentOrder2, feeds keypad input, runs
 * reports, switches users or starts a return. ChangeMode pushes the chosen mode onto the current
 * grid and every visible frozen page through ApplyModeToGrid, which calls ApplyButtonImage for
 * each button. ReturnSale and CreateOrderFromSale load a chosen past sale into a new order,
 * resetting location, customer and operation fields the rest of the page reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.TouchScreen.Dialogs;
using Warehouse.Widgets;
using Warehouse.Widgets.CustomDraw;
using ColorSelection = Gtk.ColorSelection;
using Entity = Warehouse.TouchScreen.Entity;
using FileChooserAction = Gtk.FileChooserAction;
using FileChooserDialog = Gtk.FileChooserDialog;
using FileFilter = Gtk.FileFilter;
using ResponseType = Gtk.ResponseType;

internal sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
	/// <summary>
	/// Lets the user pick the image shown on a button. One button type gets an image from the cash
	/// account image table first, and every other case goes through a file chooser. Reject clears
	/// the icon, Accept sets it, and any other response leaves it unchanged.
	/// </summary>
	private static void SelectButtonIcon(TouchScreenEntityButton button)
	{
		if (button == null)
		{
			return;
		}
		// If the image table lookup throws InvalidEnumArgumentException, the exception is
		// swallowed and the code falls through to the file chooser below.
		if (button.Type == StringDecoder.Decode(-56720107))
		{
			try
			{
				button.Icon =
					FormHelper.SelectImage(DbTable.CashAccountImages, button.ButtonSettings.EntityId, button.Icon);
				return;
			}
			catch (InvalidEnumArgumentException)
			{
			}
		}
		using (FileChooserDialog fileChooserDialog = new FileChooserDialog(
			Translator.GetString(StringDecoder.Decode(-56747871), (string)null),
			null,
			FileChooserAction.Open,
			new object[6]
			{
				Translator.GetString(StringDecoder.Decode(-56747850), (string)null), ResponseType.Reject,
				Translator.GetString(StringDecoder.Decode(-56747897), (string)null), ResponseType.Accept,
				Translator.GetString(StringDecoder.Decode(-56712948), (string)null), ResponseType.Cancel
			}))
		{
			fileChooserDialog.Filter = new FileFilter();
			fileChooserDialog.Filter.AddPixbufFormats();
			string lastFolder = TouchScreenConfig.Addin.LastFileChooserFolder;
			// The chooser opens on the current icon's file when that file still exists; otherwise
			// it opens on the folder remembered from the last accepted choice.
			if (!string.IsNullOrEmpty(button.Icon) && File.Exists(button.Icon))
			{
				fileChooserDialog.SetCurrentFolder(System.IO.Path.GetDirectoryName(button.Icon));
				fileChooserDialog.UnselectAll();
				fileChooserDialog.SelectFilename(System.IO.Path.GetFileName(button.Icon));
			}
			else if (!string.IsNullOrEmpty(lastFolder) && Directory.Exists(lastFolder))
			{
				fileChooserDialog.SetCurrentFolder(lastFolder);
			}
			// The modal push before Run is paired with the PopModalDialog after Destroy, using the
			// same key string.
			DialogBase.PushModalDialog(fileChooserDialog, StringDecoder.Decode(-56747892));
			DialogBase.OnShown(fileChooserDialog);
			switch ((ResponseType)fileChooserDialog.Run())
			{
			case ResponseType.Accept:
				button.Icon = fileChooserDialog.Filename;
				// The folder is remembered only on Accept, so cancelling or clearing keeps the
				// previous LastFileChooserFolder.
				TouchScreenConfig.Addin.LastFileChooserFolder = fileChooserDialog.CurrentFolder;
				// For this type the picked file is copied into an attachment keyed by the button
				// settings Id, and the icon becomes the attachment key instead of the path. If
				// loading or saving fails, the error is only logged and the icon keeps the file
				// path set above.
				if (button.Type == StringDecoder.Decode(-56720030))
				{
					try
					{
						Gtk.Image image = CairoExtensions.LoadGtkImage(fileChooserDialog.Filename);
						ItemImage itemImage = new ItemImage();
						CairoExtensions.LoadFromImage(itemImage, image, true, fileChooserDialog.Filename);
						CustomConfig attachment =
							Entity.GetOrNewAttachment(button.ButtonSettings.Id);
						attachment.Data = itemImage.Data;
						attachment.Format = itemImage.Format;
						Entity.SaveAttachment(attachment);
						button.Icon = attachment.Key;
					}
					catch (Exception exception)
					{
						ErrorHandling.LogException(exception);
					}
				}
				break;
			case ResponseType.Reject:
				// Clearing the icon also deletes the button's attachment, so no stale stored image
				// stays behind.
				button.Icon = string.Empty;
				Entity.DeleteAttachment(button.ButtonSettings.Id);
				break;
			}
			fileChooserDialog.Destroy();
			DialogBase.PopModalDialog(fileChooserDialog, StringDecoder.Decode(-56747892), true);
		}
	}

	/// <summary>
	/// A null button does nothing. Ok stores the chosen color, Reject clears it to null, and any
	/// other response leaves the button's color unchanged.
	/// </summary>
	private static void SelectButtonColor(TouchScreenEntityButton button)
	{
		if (button != null)
		{
			using (ChooseColor chooseColor = new ChooseColor())
			{
				// The dialog is preloaded with the current color only when the button has one;
				// otherwise the dialog keeps its own default.
				Gdk.Color? color = button.Color;
				if (color.HasValue)
				{
					ColorSelection selection = chooseColor.Selection;
					color = button.Color;
					selection.CurrentColor = color.Value;
				}
				switch (chooseColor.Run())
				{
				case ResponseType.Ok:
					button.Color = new Gdk.Color?(chooseColor.Color);
					break;
				case ResponseType.Reject:
					button.Color = null;
					break;
				}
			}
		}
	}

	private void OnPageClosed(object sender, EventArgs e)
	{
		// The sender is the page being closed, and it is removed from the notebook.
		itemsBook.RemovePage(sender);
	}

	/// <summary>
	/// The sender must be a grid layout, or the cast throws. Settings are written only when the
	/// layout reports changes.
	/// </summary>
	private void SaveGridSettings(object sender, EventArgs e)
	{
		CustomDrawGridLayout<TouchScreenEntityButton, Entity> customDrawGridLayout =
			(CustomDrawGridLayout<TouchScreenEntityButton, Entity>)sender;
		if (customDrawGridLayout.IsDirty)
		{
			customDrawGridLayout.SaveSettings();
		}
	}

	private void ChangeMode(EditMode mode)
	{
		// Resetting the toggles below can raise their toggled events, so this flag stops those
		// nested calls while a switch is already running.
		if (isSwitchingMode)
		{
			return;
		}
		// While the current page is locked, every mode except the default is refused.
		if (mode != EditMode.DefaultAction && (itemsBook.CurrentPage?.IsLocked() ?? false))
		{
			return;
		}
		try
		{
			isSwitchingMode = true;
			// Each toggle is turned off unless it belongs to the new mode, so at most the matching
			// toggle stays active. DefaultAction turns all six off.
			if (mode != EditMode.AddItemPartAction)
			{
				frameToggle.Active = false;
			}
			if (mode != EditMode.DelItemPartAction)
			{
				modeToggle2.Active = false;
			}
			if (mode != EditMode.ModifyPartAction)
			{
				columnToggle.Active = false;
			}
			if (mode != EditMode.ChangeQuantityAction)
			{
				cellToggle.Active = false;
			}
			if (mode != EditMode.ChangeAlternativeUnitAction)
			{
				modeToggle5.Active = false;
			}
			if (mode != EditMode.ModifyPayAction)
			{
				fillToggle.Active = false;
			}
			// The mode goes to the current grid and to every visible frozen page, so both panes
			// show the same action images.
			ApplyModeToGrid(CurrentGridLayout(), mode);
			foreach (CustomDrawFrozenPageDescription<OrderItemsPage> visibleFrozenPage in itemsBook.VisibleFrozenPages)
			{
				ApplyModeToGrid(visibleFrozenPage.Page.GetItemGrid(), mode);
			}
			switch (mode)
			{
			case EditMode.AddItemPartAction:
				hintMessage.Text = Translator.GetString(StringDecoder.Decode(-56732351), (string)null);
				break;
			case EditMode.DelItemPartAction:
				hintMessage.Text = Translator.GetString(StringDecoder.Decode(-56732247), (string)null);
				break;
			case EditMode.ModifyPartAction:
				hintMessage.Text = Translator.GetString(StringDecoder.Decode(-56732275), (string)null);
				break;
			case EditMode.ChangeQuantityAction:
				hintMessage.Text = Translator.GetString(StringDecoder.Decode(-56732168), (string)null);
				break;
			case EditMode.ChangeAlternativeUnitAction:
				hintMessage.Text = Translator.GetString(StringDecoder.Decode(-56732194), (string)null);
				break;
			case EditMode.ModifyPayAction:
				hintMessage.Text =
					Translator.GetString(StringDecoder.Decode(-56731132), (string)null);
				break;
			case EditMode.DefaultAction:
				hintMessage.Text =
					Translator.GetString(StringDecoder.Decode(-56743629), (string)null);
				// Going back to the default mode pushes the order onto the pages again, with the
				// read-only state current at that moment.
				itemsBook.SetOrderOnPages(currentOrder2, IsOrderReadOnly());
				break;
			}
			// CurrentAction changes only after the grids and hint text are updated. The finally
			// block clears the flag even if any step throws.
			CurrentAction = mode;
		}
		finally
		{
			isSwitchingMode = false;
		}
	}

	/// <summary>
	/// A null grid is ignored. Every mode turns off entity dragging. The default mode clears both
	/// grid-wide images. AddItemPartAction sets images on each button instead. Every other mode
	/// shows one resource image on all buttons and none on blank cells.
	/// </summary>
	private void ApplyModeToGrid(CustomDrawGridLayout<TouchScreenEntityButton, Entity> grid, EditMode mode)
	{
		if (grid != null)
		{
			switch (mode)
			{
			case EditMode.DefaultAction:
				grid.SetEntityDragMode(DragMode.None);
				grid.SetActionImage(null, null);
				grid.SetBlankActionImage(null, null);
				break;
			case EditMode.AddItemPartAction:
				grid.SetEntityDragMode(DragMode.None);
				// Only button entities are visited. Blank cells are among them when they derive
				// from CustomDrawButtonEntity, which ApplyButtonImage checks for.
				foreach (CustomDrawButtonEntity<Entity> buttonEntity in grid.Entities.OfType<CustomDrawButtonEntity<Entity>>())
				{
					ApplyButtonImage(buttonEntity);
				}
				break;
			case EditMode.DelItemPartAction:
				grid.SetEntityDragMode(DragMode.None);
				grid.SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(StringDecoder.Decode(-56731022)));
				grid.SetBlankActionImage(null, null);
				break;
			case EditMode.ModifyPartAction:
				grid.SetEntityDragMode(DragMode.None);
				grid.SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(StringDecoder.Decode(-56732399)));
				grid.SetBlankActionImage(null, null);
				break;
			case EditMode.ChangeQuantityAction:
				grid.SetEntityDragMode(DragMode.None);
				grid.SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(StringDecoder.Decode(-56732310)));
				grid.SetBlankActionImage(null, null);
				break;
			case EditMode.ChangeAlternativeUnitAction:
				grid.SetEntityDragMode(DragMode.None);
				grid.SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(StringDecoder.Decode(-56747924)));
				grid.SetBlankActionImage(null, null);
				break;
			case EditMode.ModifyPayAction:
				grid.SetEntityDragMode(DragMode.None);
				grid.SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(StringDecoder.Decode(-56747959)));
				grid.SetBlankActionImage(null, null);
				break;
			}
		}
	}

	/// <summary>
	/// Blank cells get their own image. Buttons of the listed types get a shared image. Two further
	/// types get that image only when the current restrictions grant the matching access. Anything
	/// else, including a non-blank entity that is not a TouchScreenEntityButton, has its image
	/// cleared.
	/// </summary>
	private static void ApplyButtonImage(CustomDrawButtonEntity<Entity> buttonEntity)
	{
		TouchScreenEntityButton button = buttonEntity as TouchScreenEntityButton;
		if (button == null && buttonEntity is CustomDrawBlankEntity<Entity>)
		{
			buttonEntity.SetActionImage(FormHelper.LoadImage(StringDecoder.Decode(-56697891)));
		}
		else if (button != null &&
				 button.Type.IsIn(StringDecoder.Decode(-56720030), StringDecoder.Decode(-56703234), StringDecoder.Decode(-56703199), StringDecoder.Decode(-56703176),
					 StringDecoder.Decode(-56698115), StringDecoder.Decode(-56703012), StringDecoder.Decode(-56703951)))
		{
			buttonEntity.SetActionImage(FormHelper.LoadImage(StringDecoder.Decode(-56702773)));
		}
		else if (button != null && button.Type == StringDecoder.Decode(-56720107) &&
				 BusinessDomain.RestrictionTree.HasAccess(StringDecoder.Decode(-56698336)))
		{
			buttonEntity.SetActionImage(FormHelper.LoadImage(StringDecoder.Decode(-56702773)));
		}
		else if (button != null && button.Type == StringDecoder.Decode(-56698125) &&
				 BusinessDomain.RestrictionTree.HasAccess(StringDecoder.Decode(-56698315)))
		{
			buttonEntity.SetActionImage(FormHelper.LoadImage(StringDecoder.Decode(-56702773)));
		}
		else
		{
			buttonEntity.SetActionImage(null);
		}
	}

	private void HandleButtonClick(TouchScreenEntityButton button)
	{
		ButtonContext context = new ButtonContext();
		context.Owner = button;
		// Any edit mode is left first, so the click always acts in the default mode.
		if (CurrentAction != EditMode.DefaultAction)
		{
			ChangeMode(EditMode.DefaultAction);
		}
		ButtonState state = new ButtonState();
		string type = context.Owner.Type;
		// Opens a page for this entity's buttons. If some entity counts as its child under
		// state.IsChildOfEntity, a second page is built for that child and paired with the new
		// page as a frozen panel.
		if (type == StringDecoder.Decode(-56720030))
		{
			state.Entity = context.Owner.ButtonSettings;
			OrderItemsPage page = new OrderItemsPage(itemsBook, state.Entity.Name,
				state.Entity.Id, itemsBook.PagesCount == 0);
			page.SetItemGrid(CreateFrozenGrid(page, state.Entity.Id));
			CustomDrawFrozenPageDescription<OrderItemsPage> frozenPage = null;
			Entity childEntity = Entity.Get(true).FirstOrDefault(state.IsChildOfEntity);
			if (childEntity != null)
			{
				OrderItemsPage frozenItemsPage = new OrderItemsPage(itemsBook,
					state.Entity.Name, state.Entity.Id, itemsBook.PagesCount == 0);
				frozenItemsPage.SetItemGrid(BuildEntityGrid(frozenItemsPage, childEntity.Id, childEntity));
				frozenPage = new PanelFrozenPageDescription(frozenItemsPage, page);
			}
			CustomDrawGridLayout<TouchScreenEntityButton, Entity> customDrawGridLayout =
				(CustomDrawGridLayout<TouchScreenEntityButton, Entity>)context.Owner
					.ParentLayout;
			// When the clicked button sits on a grid other than the current one, the pages after
			// its parent page are removed before the new page is added.
			if (CurrentGridLayout() != customDrawGridLayout)
			{
				OrderItemsPage parentPage =
					(OrderItemsPage)customDrawGridLayout.ParentContainer;
				itemsBook.RemoveAllAfterFrozenPage(parentPage);
			}
			itemsBook.AddPage(page, true, frozenPage);
			page.PageClose += OnPageClosed;
			UpdateTabVisibility2();
		}
		else if (type == StringDecoder.Decode(-56703234))
		{
			Entity groupSettings = context.Owner.ButtonSettings;
			ItemsGroup group = ItemsGroup.GetById(groupSettings.EntityId);
			if (group == null)
			{
				return;
			}
			// Services are left out of the item list. Items and subgroups together decide the grid
			// size.
			List<Item> items = Item.GetAll(group.Id, null, false, false, true, ItemType.Service).ToList();
			List<ItemsGroup> children = group.Children;
			int count = items.Count + children.Count;
			int columns = 4;
			int rows = 3;
			// Starting at 4×3, rows and columns grow in turn until every entry fits. For example,
			// 20 entries go to 4×4 = 16, then 5×4 = 20, and stop. Growth ends at 20 columns by 19
			// rows, the first size with columns ≥ 20 and rows ≥ 15.
			while (count > columns * rows && (columns < 20 || rows < 15))
			{
				if (columns <= rows)
				{
					columns++;
				}
				else
				{
					rows++;
				}
			}
			Entity gridSettings = new Entity
			{
				Type = StringDecoder.Decode(-56720123),
				Width = columns,
				Height = rows
			};
			OrderItemsPage groupPage = new OrderItemsPage(itemsBook, groupSettings.Name, null, itemsBook.PagesCount == 0);
			// The group page is locked, so while it is current, ChangeMode accepts only the
			// default mode.
			groupPage.SetLocked(true);
			groupPage.SetItemGrid(BuildGroupGrid(groupPage, gridSettings, children, items, groupSettings.Color));
			CustomDrawGridLayout<TouchScreenEntityButton, Entity> parentLayout =
				(CustomDrawGridLayout<TouchScreenEntityButton, Entity>)context.Owner
					.ParentLayout;
			if (CurrentGridLayout() != parentLayout)
			{
				OrderItemsPage parentPage =
					(OrderItemsPage)parentLayout.ParentContainer;
				itemsBook.RemoveAllAfterFrozenPage(parentPage);
			}
			itemsBook.AddPage(groupPage, true, null);
			groupPage.PageClose += OnPageClosed;
			UpdateTabVisibility2();
		}
		else if (type == StringDecoder.Decode(-56720107))
		{
			// Adds one unit of the button's item.
			AddItemToOrder(context.Owner.Item, 1.0, true, false, null, false);
		}
		else if (type == StringDecoder.Decode(-56703278))
		{
			inputBuffer.Clear();
			RequestFilterRefresh();
		}
		else if (type == StringDecoder.Decode(-56703199) || type == StringDecoder.Decode(-56703176))
		{
			// The first argument is true only for the second of the two report types, and that is
			// the only difference between them. Reports run for the root of the current location.
			new EndOfDayReports(context.Owner.Type == StringDecoder.Decode(-56703176),
				context.Owner.ButtonSettings.Name,
				context.Owner.ButtonSettings.ReportIds).RunReport(
					Entity.GetRootLocation(currentLocation.Id));
		}
		else if (type == StringDecoder.Decode(-56703216))
		{
			state.Printer = BusinessDomain.DeviceManager.CashReceiptPrinterDriver;
			// A duplicate receipt is requested only when a receipt printer driver exists and lists
			// PrintDuplicate among its commands.
			if (state.Printer != null &&
				state.Printer.SupportedCommands.Contains(DeviceCommands.PrintDuplicate))
			{
				BusinessDomain.DeviceManager.TryReceiptPrinterCommand(state.OnPrinterError,
					false, true);
			}
		}
		else if (type == StringDecoder.Decode(-56703096))
		{
			// Each keypad button sends one character to HandleKeypadInput. One type sends '\0'
			// instead of a digit.
			HandleKeypadInput('0');
		}
		else if (type == StringDecoder.Decode(-56703125))
		{
			HandleKeypadInput('1');
		}
		else if (type == StringDecoder.Decode(-56703120))
		{
			HandleKeypadInput('2');
		}
		else if (type == StringDecoder.Decode(-56703107))
		{
			HandleKeypadInput('3');
		}
		else if (type == StringDecoder.Decode(-56703158))
		{
			HandleKeypadInput('4');
		}
		else if (type == StringDecoder.Decode(-56703145))
		{
			HandleKeypadInput('5');
		}
		else if (type == StringDecoder.Decode(-56703140))
		{
			HandleKeypadInput('6');
		}
		else if (type == StringDecoder.Decode(-56703063))
		{
			HandleKeypadInput('7');
		}
		else if (type == StringDecoder.Decode(-56703050))
		{
			HandleKeypadInput('8');
		}
		else if (type == StringDecoder.Decode(-56703101))
		{
			HandleKeypadInput('9');
		}
		else if (type == StringDecoder.Decode(-56703083))
		{
			HandleKeypadInput('.');
		}
		else if (type == StringDecoder.Decode(-56703008))
		{
			HandleKeypadInput('\0');
		}
		else if (type == StringDecoder.Decode(-56698285))
		{
			using (NoteEntryDialog noteDialog = new NoteEntryDialog(currentOrder2.Note))
			{
				if (noteDialog.Run() == ResponseType.Ok)
				{
					string text = noteDialog.Text;
					currentOrder2.Note = text;
					// The edited note is applied to the current page and, when there is one, to
					// the current frozen page.
					itemsBook.CurrentPage.ApplyNotes(currentOrder2);
					CustomDrawFrozenPageDescription<OrderItemsPage> selectedFrozenPage = itemsBook.CurrentFrozenPage;
					if (selectedFrozenPage != null)
					{
						selectedFrozenPage.Page.ApplyNotes(currentOrder2);
					}
				}
			}
		}
		else if (type == StringDecoder.Decode(-56698280))
		{
			List<LoyaltyOption> options = LoyaltyProvider.GetActive().GetLoyaltyLines(currentOrder2);
			// With no loyalty options, or when the dialog is not confirmed, the order is left
			// untouched. After a line is added, the pages are refreshed and price rules are
			// applied again.
			if (options.Count == 0)
			{
				return;
			}
			LoyaltyOption selectedOption = null;
			using (LoyaltyOptionDialog optionDialog = new LoyaltyOptionDialog(options))
			{
				if (optionDialog.Run() == ResponseType.Ok)
				{
					selectedOption = optionDialog.GetSelectedOption();
				}
			}
			if (selectedOption == null)
			{
				return;
			}
			LoyaltyProvider.GetActive().AddLoyaltyLine(currentOrder2, selectedOption);
			itemsBook.SetOrderOnPages(currentOrder2, IsOrderReadOnly());
			PriceRule.ApplyBeforeOperationSaved(currentOrder2, null, false, null);
		}
		else if (type == StringDecoder.Decode(-56698125))
		{
			SwitchUser(context.Owner.ButtonSettings.EntityId, false);
		}
		else if (type == StringDecoder.Decode(-56698115))
		{
			SwitchUser(null, true);
		}
		else if (type == StringDecoder.Decode(-56702987))
		{
			// An empty code buffer does nothing. Otherwise a focused order row whose ItemId is
			// zero or negative is removed before the lookup. The buffer is cleared whether or not
			// an item is found.
			if (codeBuffer.Length == 0)
			{
				return;
			}
			int focusedRow = orderList.FocusedRow;
			if (focusedRow >= 0 && currentOrder2.Details.Count > focusedRow &&
				currentOrder2.Details[focusedRow].ItemId <= 0)
			{
				currentOrder2.RemoveDetail(focusedRow, false);
			}
			Item item = Item.GetByCode(codeBuffer.ToString());
			codeBuffer.Clear();
			if (item != null)
			{
				AddItemToOrder(item, 1.0, true, false, null, false);
			}
		}
		else if (type == StringDecoder.Decode(-56703030))
		{
			if (codeBuffer.Length == 0)
			{
				return;
			}
			int focusedRow = orderList.FocusedRow;
			if (focusedRow >= 0 && currentOrder2.Details.Count > focusedRow &&
				currentOrder2.Details[focusedRow].ItemId <= 0)
			{
				currentOrder2.RemoveDetail(focusedRow, false);
			}
			// Same steps as the code lookup, but by barcode. The quantity comes from the item
			// unless that is zero: an item quantity of 2.5 adds 2.5, and 0 adds 1.0. The last
			// argument is true here and false for the code lookup.
			Item item = Item.GetByBarCode(codeBuffer.ToString());
			codeBuffer.Clear();
			if (item != null)
			{
				AddItemToOrder(item,
					Number.IsZero(item.Quantity) ? 1.0 : item.Quantity, true, false, null, true);
			}
		}
		else if (type == StringDecoder.Decode(-56703012))
		{
			// (This program keeps no cash shifts, so none is started before the drawer opens.)
			BusinessDomain.DeviceManager.TryReceiptPrinterCommand(context.ShowCashRegister, false,
				false);
		}
		else if (type == StringDecoder.Decode(-56703951))
		{
			using (PriceChecker priceChecker = new PriceChecker())
			{
				priceChecker.Run();
			}
		}
		else if (type == StringDecoder.Decode(-56698044))
		{
			ReturnSale();
		}
	}

	private void ReturnSale()
	{
		// When returns are not allowed, a warning is shown and another user may log in to permit
		// the return. Cancelling stops the return. A user without the needed right gets the
		// warning again and nothing happens. An accepted user is recorded as impersonatedUserId
		// and written to the application log.
		if (!TouchScreenConfiguration.AllowReturns)
		{
			MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56747324), (string)null), ErrorSeverity.Warning);
			User selectedUser;
			using (UserLoginBase userLoginBase =
				UserLoginBase.Create(UserLoginBase.LoginAction.PermitOperation))
			{
				if (userLoginBase.Run() != ResponseType.Ok)
				{
					return;
				}
				selectedUser = userLoginBase.SelectedUser;
			}
			if (!selectedUser.HasAccess(StringDecoder.Decode(-56747205)))
			{
				MessageError.ShowDialog(
					Translator.GetString(StringDecoder.Decode(-56747324), (string)null),
					ErrorSeverity.Warning);
				return;
			}
			impersonatedUserId = selectedUser.Id;
			ApplicationLogEntry.AddNew(Translator.GetString(
				StringDecoder.Decode(-56747244), (string)null), selectedUser.Id);

		}
		// Pending changes must be confirmed before a sale is chosen. Otherwise the current order
		// is left as it is.
		if (!ConfirmPendingChanges(false))
		{
			return;
		}
		Sale sale;
		using (ChooseSale chooseSale = new ChooseSale(DocumentChoiceType.Returns, OperationType.Any))
		{
			if (chooseSale.Run() != ResponseType.Ok)
			{
				return;
			}
			sale = chooseSale.SelectedItem;
		}
		// Details are loaded before CreateOrderFromSale clones the sale, so the new order carries
		// its lines. The invoice issued for the sale, if any, is looked up to pick the operation
		// type.
		sale.LoadDetails();
		Invoice saleInvoice = Invoice.GetIssuedForOperation(sale.Id, sale.OperationType);
		CreateOrderFromSale(sale, saleInvoice);
	}

	private void CreateOrderFromSale(Sale sale, Invoice saleInvoice)
	{
		// A sale whose location cannot be found is ignored, and no page state changes.
		Location location = EntityLookup.FindLocation(sale.LocationId);
		if (location == null)
		{
			return;
		}
		// Location, operation type, source sale and invoice are set before the customer is chosen.
		// If TrySelectCustomer fails they stay set, but no new order is shown.
		currentLocation = location;
		selectedCustomer = null;
		Partner partner = EntityLookup.FindPartner(sale.PartnerId);
		hasInvoice = saleInvoice != null;
		// A sale with an issued invoice becomes a SupplierInvoice return; one without becomes
		// ServiceProvider.
		operationType = (hasInvoice ? OperationType.SupplierInvoice : OperationType.ServiceProvider);
		sourceSale = sale;
		invoice = saleInvoice;
		if (!TrySelectCustomer(new OrderRow(partner), true, false, false))
		{
			return;
		}
		RestaurantOrder restaurantOrder = sale.Clone<RestaurantOrder, RestaurantOrderDetail>();
		// The clone's Id and every DetailId are reset to -1, so the new order does not carry the
		// sale's ids. Payments are cleared so it starts with none.
		restaurantOrder.Id = -1L;
		foreach (RestaurantOrderDetail item in restaurantOrder.Details)
		{
			item.DetailId = -1L;
		}
		restaurantOrder.Payments.Clear();
		restaurantOrder.Note = sale.Note;
		// The order is shown first, then attached to the chosen customer. After that the action
		// button is refreshed and the view moves to the document draft stage.
		ShowOrder(restaurantOrder);
		selectedCustomer.SetOrder(restaurantOrder);
		RefreshActionButton();
		SwitchView(OrderStage.DocumentDraft);
	}
}
