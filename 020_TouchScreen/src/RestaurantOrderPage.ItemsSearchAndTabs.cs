/*
 * Places menu items on the touch-screen item grid and drives the page's item search, location view
 * and operation tabs. FilterAndPlaceItems filters items against what is already on the grid, asks
 * FindFreeGridCells for free cells and hands each item to PlaceItemOnGrid. Typed keys,
 * input-method commits and keypad changes all append to inputBuffer and go through
 * RequestFilterRefresh to ApplyFilter, which fills or filters customerList. TryActivateFocusedItem
 * turns the current search into an order line. The toggle handlers share isSwitchingMode2 so that
 * a SwitchView triggered by one toggle does not re-enter the others.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Gtk;
using Gdk;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Widgets;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;

using TItem = Warehouse.Business.Entities.Item;
using TEntity = Warehouse.TouchScreen.Entity;

internal sealed partial class RestaurantOrderPage : WbpBase,
	IAutoSaveablePage, IOperationSingletonPage
{
	/// <summary>
	/// Returns the items that were left off because they already have a grid entity and duplicates
	/// are off. It returns null when nothing was excluded and FindFreeGridCells could not find a
	/// cell for every remaining item.
	/// </summary>
	List<TItem> FilterAndPlaceItems(
		List<TItem> items, long? parentId, CustomDrawGridLayout<TouchScreenEntityButton, TEntity> layout,
		int col, int row, EntityBase<TEntity> visual)
	{
		// Ids of every item entity that already exists, so the same item is not placed twice;
		// PlaceItemOnGrid adds to this set as it places.
		var idToDisallow = new HashSet<long>(TEntity.Get(true).Where(x => x.Type == "item").Select(x => x.EntityId));

		var others = new List<long>();
		var available = new List<TItem>();
		var dups = TouchScreenConfig.Addin.AllowDuplicateItems;
		// Sorting by name makes the placement order alphabetical, so the first free cell gets the
		// first name.
		foreach (var item in items.OrderBy(k => k.Name))
			if (!dups && idToDisallow.Contains(item.Id))
				others.Add(item.Id);
			else
				available.Add(item);

		// Placement runs only if at least one item is still available.
		if (others.Count < items.Count)
		{
			int ii = 0;

			bool emptySlotsLeft = FindFreeGridCells(available.Count, col, row, visual,
				out Point[] positions, parentId);
			// positions may hold fewer points than available when the grid is full, so only that
			// many items are placed.
			foreach (Point act in positions)
			{
				PlaceItemOnGrid(available[ii], parentId, layout, act.X, act.Y, idToDisallow, visual);
				ii++;
			}

			// FindFreeGridCells returns true only when every requested cell was found.
			if (others.Count == 0 && !emptySlotsLeft) return null;
		}

		return others.Select(id => items.Find(item => item.Id == id)).ToList();
	}

	void PlaceItemOnGrid(TItem item, long? parentId, CustomDrawGridLayout<TouchScreenEntityButton, TEntity> layout,
		int col, int row, HashSet<long> idToDisallow, EntityBase<TEntity> visual)
	{
		if (item == null)
			throw new ArgumentNullException(StringDecoder.Decode(-56730976));
		// Repeats the duplicate rule, because this method can be reached with ids added earlier in
		// the same batch.
		if (!TouchScreenConfig.Addin.AllowDuplicateItems && idToDisallow.Contains(item.Id)) return;

		// Clamps the target cell into the grid before it is stored on the entity.
		col = Math.Max(col, 0);
		col = Math.Min(col, visual.Width ?? -1);
		row = Math.Max(row, 0);
		row = Math.Min(row, visual.Height ?? -1);

		var priceGroup = currentOrder2.GetPriceGroup();

		// -1 stands for no current location when building the button.
		var locationPath = currentLocation != null ? TEntity.GetRootLocation(currentLocation.Id) : -1L;

		var button = layout != null
			? new TouchScreenEntityButton(layout, buttonTheme, item, priceGroup, currentOrder2, locationPath)
			: null;

		// Without a layout, no button is drawn; a bare item entity is created so the position can
		// still be saved.
		var settings = button?.ButtonSettings ?? new TEntity
		{
			Type = "item",
			EntityId = item.Id
		};

		settings.ParentEntityId = parentId;

		// Items with a cached image get the image icon, on the button if there is one, otherwise
		// on the stored entity.
		if (ItemImage.Cache.Get(item.Id) != null)
		{
			if (button != null)
				button.Icon = "image.png";
			else
				settings.Icon = "image.png";
		}

		// A drawn button takes its position from the layout; a bare entity gets X and Y written
		// directly.
		if (layout != null)
		{
			layout.AddEntity(button, col, row);
			ApplyButtonImage(button);
		}
		else
		{
			settings.X = col;
			settings.Y = row;
		}

		// Recording the id here keeps later calls in the same batch from placing the item again.
		idToDisallow.Add(item.Id);
		// Saves the entity after the parent, icon and position are set.
		settings.CommitChanges();
	}

	/// <summary>
	/// Searches forward from (col,row) to the end of the grid, then backward from the cell before
	/// the start to (0,0), skipping cells taken by existing entities under parentId. Example: width
	/// 4, height 3, start (2,1), amount 3, empty grid gives (2,1), (3,1), (0,2) and true.
	/// </summary>
	bool FindFreeGridCells(int amount, int col, int row, EntityBase<TEntity> visual,
		out Point[] positions, long? parentId)
	{
		// Nothing to place: an empty array and false.
		if (amount == 0)
		{
			positions = new Point[0];
			return false;
		}

		var entities = TEntity.GetAllItemGridEntities(parentId, false);

		var points = new List<Point>();
		var firstCol = col;

		// With a null Width or Height the lifted comparisons are false, so no cell is found.
		for (var y = row; y < visual.Height && amount > 0; ++y)
		{
			for (var x = col; x < visual.Width && amount > 0; ++x)
				if (!entities.Any(z => z.X == x && z.Y == y))
				{
					points.Add(new Point(x, y));
					amount--;
				}
			// Rows after the first are scanned from column 0.
			col = 0;
		}

		// The backward pass starts just left of the start cell on the start row, then takes whole
		// rows from the right edge.
		col = firstCol - 1;
		for (var y = row; y >= 0 && amount > 0; --y)
		{
			for (var x = col; x >= 0 && amount > 0; --x)
				if (!entities.Any(z => z.X == x && z.Y == y))
				{
					points.Add(new Point(x, y));
					amount--;
				}
			col = (visual.Width ?? 0) - 1;
		}

		positions = points.ToArray();
		// True only if a cell was found for every requested item.
		return amount == 0;
	}

	void SetFilterButtonImages()
	{
		btnItemsFilterKeypad.SetChildImage(FormHelper.LoadImage("numeric_keboard"));
		btnItemsFilterClear.SetChildImage(FormHelper.LoadImage("clear2"));
	}

	void SetSearchLabelText()
	{
		lblItemsSearch.SetText(Translator.GetString("searching"));
	}

	void SetupItemsSearch()
	{
		// The filter entry uses the documents font at 20 points, scaled into Pango units.
		var font = txtItemsFilter.PangoContext.FontDescription.Copy();
		font.Family = DataHelper.DefaultDocumentsFont;
		font.Size = (int)(20 * Pango.Scale.PangoScale);
		txtItemsFilter.ModifyFont(font);

		txtItemsFilter.KeyPressEvent += OnKeyPress;

		btnItemsFilterKeypad.Active = TouchScreenConfig.Addin.ShowKeypadInItemsSearch;
		btnItemsFilterKeypad.Toggled += OnKeypadToggled2;
		btnItemsFilterClear.Clicked += OnClearSearchBuffer;

		// The number keypad edits txtItemsFilter; each change replaces inputBuffer with the keypad
		// text and refreshes the filter.
		numKeypad = new ChooseNumberPanel(null, txtItemsFilter, true, true,
			false, true);

		numKeypad.ValueChanged += (_, __) =>
		{
			inputBuffer.Clear();
			inputBuffer.Append(numKeypad.GetString());
			RequestFilterRefresh();
		};
		numKeypad.EnterClicked += OnSubmitSearch;
		numKeypad.Show();

		vboItemsSearchKeypad.PackStart(numKeypad, false, true, 0);

		// Applies the saved keypad visibility once at startup.
		OnKeypadToggled2(null, null);

		// Non-search typing is debounced through this helper before ApplyFilter runs.
		gtkDebounce = new GtkDebounceHelper(ApplyFilter, 500d);

		// An input method context lets composed characters reach OnIMCommit.
		inputContext = new IMMulticontext();
		inputContext.Commit += OnIMCommit;

		orderList.Realized += OnDetailsRealized;

		// Without access to this restriction the search list is never built; customerList stays
		// null and later code checks for that.
		if (!BusinessDomain.RestrictionTree.HasAccess("TS/Item/availableItemsHolder"))
			return;

		customerList = new ListView
		{
			Name = StringDecoder.Decode(-56730963)
		};

		customerList.OnThemeCreated = theme =>
		{
		};

		availableItemsHolder = new ScrolledWindow
		{
			HscrollbarPolicy = PolicyType.Automatic,
			VscrollbarPolicy = PolicyType.Automatic
		};
		availableItemsHolder.Add(customerList);
		customerList.Show();
		algItemsSearchGrid.Add(availableItemsHolder);
		availableItemsHolder.Show();

		var columns = new ColumnController();
		Column column;

		// Item name column takes the main width share; the second column, though titled quantity,
		// shows the price through SetItemPriceText.
		column = new Column(Translator.GetString("item"), string.Empty, 1)
		{
			MinWidth = 120
		};
		((CellText) column.ListCell).ObjectToStringRequest += SetItemNameText;
		columns.Add(column);

		amountColumn = new Column(Translator.GetString("quantity"),
			new CellText(string.Empty)
			{
				Alignment = Pango.Alignment.Right
			}, 0.2)
		{
			MinWidth = 40
		};
		((CellText) amountColumn.ListCell).ObjectToStringRequest += SetItemPriceText;
		columns.Add(amountColumn);

		customerList.ColumnController = columns;
		customerList.AllowSelect = true;
		customerList.AllowMultipleSelect = false;
		customerList.CellsFucusable = false;
		customerList.RulesHint = true;
		customerList.SortColumnsHint = true;
		customerList.RowHeightProvider = GetRowHeight;
		customerList.HeaderHeightProvider = GetRowHeight;
		customerList.CellStyleProvider = OnCellStyleQuery2;
		customerList.HeaderStyleProvider = OnCellStyleQuery2;

		// Activating a row adds the item and clears the search only when TryActivateFocusedItem
		// reports it was handled.
		customerList.RowActivated += (_, __) =>
		{
			if (TryActivateFocusedItem())
			{
				ClearFilter();
			}
		};

		possibleItemQuantityStyle = new PangoStyle
		{
			Size = PangoStyle.TextSize.Medium,
			Bold = true
		};
	}

	/// <summary>
	/// Persists the keypad setting and shows or hides the keypad area.
	/// </summary>
	void OnKeypadToggled2(object sender, EventArgs e)
	{
		TouchScreenConfig.Addin.ShowKeypadInItemsSearch = btnItemsFilterKeypad.Active;
		algItemsSearchKeypad.Visible = btnItemsFilterKeypad.Active;
		numKeypad.VisibilityChanged(btnItemsFilterKeypad.Active);

		// On screens below the square resolution the second column is hidden while the keypad is
		// shown, to leave room.
		if (amountColumn != null &&
			PresentationDomain.ScreenResolution < ScreenResolution.SquareScreenResolution)
			amountColumn.Visible = !btnItemsFilterKeypad.Active;
	}

	static void SetItemNameText(object sender, TextRequestEventArgs e)
		=> e.Text = e.Obj is TItem item ? item.Name : string.Empty;

	void SetItemPriceText(object sender, TextRequestEventArgs e)
	{
		// With no current order, retail prices are shown and partner and location ids default to
		// 0.
		var priceGroup = currentOrder2?.GetPriceGroup() ?? PriceGroup.RetailPrice;
		e.Text = e.Obj is TItem item
			? Currency.ToString(item.GetPriceGroupPrice(
				priceGroup, true,
				currentOrder2?.PartnerId ?? 0L,
				currentOrder2?.LocationId ?? 0L))
			: string.Empty;
	}

	/// <summary>
	/// Rows and the header share a fixed height of 45.
	/// </summary>
	static int GetRowHeight(Widget _) => 45;

	void OnCellStyleQuery2(object _,
		CellStyleQueryEventArgs args) => args.Style = possibleItemQuantityStyle;

	/// <summary>
	/// Returns true when the key was taken into the search; keys are only handled in the item list,
	/// library and search stages.
	/// </summary>
	bool HandleKeyPress(EventKey args)
	{
		var character = (char) Keyval.ToUnicode((uint) args.Key);

		if (editMode != OrderStage.ItemList && editMode != OrderStage.Library && editMode != OrderStage.Search)
			return false;

		// F8 becomes the 0x1D character, but only while there is text to act on; it is kept only
		// if NEW_ITEM_KEY_CODE contains it.
		if (args.KeyValue == (uint) Gdk.Key.F8)
		{
			if (inputBuffer.Length == 0) return false;
			character = (char) 0x1D;
		}

		// Keys consumed by the input method arrive later through OnIMCommit.
		if (inputContext.FilterKeypress(args))
			return true;

		if (!char.IsLetterOrDigit(character) && !NEW_ITEM_KEY_CODE.Contains(character))
			return false;

		inputBuffer.Append(character);
		RequestFilterRefresh();
		return true;
	}

	/// <summary>
	/// In the search stage the filter is applied at once; elsewhere the request is debounced.
	/// </summary>
	void RequestFilterRefresh()
	{
		if (editMode == OrderStage.Search)
		{
			ApplyFilter();
			return;
		}

		gtkDebounce.Signal();
	}

	void ApplyFilter()
	{
		orderList.Selection.QuietClear();
		var search = inputBuffer.ToString();
		// The entry mirrors inputBuffer; focus and caret are moved in a zero timeout so they run
		// after the current event handling.
		txtItemsFilter.Text = search;

		GLib.Timeout.Add(0, () =>
		{
			txtItemsFilter.GrabFocus();
			var position = txtItemsFilter.Text.Length;
			txtItemsFilter.SelectRegion(position, position);
			return false;
		});

		// Rows are auto-selected only when the page was already in the search stage before this
		// call.
		var shouldSelect = editMode == OrderStage.Search;
		SwitchView(OrderStage.Search);

		// GetSearchQuantity may strip a quantity from search; a zero quantity means one unit.
		multipliedQuantity = TItem.GetSearchQuantity(ref search);

		if (Number.IsZero(multipliedQuantity))
			multipliedQuantity = 1;

		numKeypad.SetValueWidget(txtItemsFilter);

		if (customerList == null) return;

		// The first call builds the item model; auto filter is enabled only while the filter text
		// is applied, then turned off again.
		if (customerList.Model == null)
		{
			var filterByTagId = TouchScreenConfig.Addin.LimitSearchItemsByTagId > 0L
				? new[] { TouchScreenConfig.Addin.LimitSearchItemsByTagId }
				: null;

			var availableItems = new Warehouse.Data.Model.BindingListModel<TItem>(
				TItem.GetAll(
					null,
					filterByTagId,
					false,
					false,
					true));

			availableItems.FilterProperties.Add(new[]
			{
				StringDecoder.Decode(-56730946),
				StringDecoder.Decode(-56721145),
				StringDecoder.Decode(-56730997),
				StringDecoder.Decode(-56730987),
				StringDecoder.Decode(-56730906)
			});

			availableItems.ListChanged += OnModelListChanged;

			customerList.EnableAutoFilter = true;

			customerList.SetAutoFilter(search, false);

			customerList.Model = availableItems;

			customerList.EnableAutoFilter = false;
			return;
		}

		customerList.EnableAutoFilter = true;

		customerList.SetAutoFilter(search, shouldSelect);

		customerList.EnableAutoFilter = false;
	}

	void OnModelListChanged(object _, ListChangedEventArgs args)
	{
		// Only a reset of a non-empty list scrolls the results back to the top, on the next main
		// loop pass.
		if (args.ListChangedType != ListChangedType.Reset)
			return;

		if (customerList?.Model == null || customerList.Model.Count == 0)
			return;

		GLib.Timeout.Add(0, ScrollItemsToTop);
	}

	/// <summary>
	/// Returns false only when nothing matches and the text is not an applicable loyalty code;
	/// callers clear the filter on true.
	/// </summary>
	bool TryActivateFocusedItem()
	{
		// The focused row is used only if the entry still matches the buffer and the list is not
		// still filtering, so a stale row is not added.
		if (editMode == OrderStage.Search
			&& customerList != null
			&& txtItemsFilter.Text == inputBuffer.ToString()
			&& customerList.FocusedRow >= 0
			&& customerList.Model.Count > customerList.FocusedRow
			&& !customerList.AutoFilterDebouncing)
		{
			var itemTo = (TItem) customerList.Model[customerList.FocusedRow];
			AddItemToOrder(itemTo, multipliedQuantity, true, false, null, false);
			return true;
		}

		// An empty buffer counts as handled, so the caller just clears the filter.
		if (inputBuffer.Length == 0)
			return true;

		// Manufacturing orders look items up as production.
		var operationType = currentOrder2.OperationType == OperationType.Manufacturing
			? OperationType.Production
			: currentOrder2.OperationType;

		bool valueFoundByBarcode = false;
		double quantity = 0;
		Lot lotByBarcode = null;
		// Looks the text up by any key; the out values tell whether a barcode matched and what
		// quantity it carried.
		var found = TItem.GetByAny(
			inputBuffer.ToString(), out valueFoundByBarcode,
			out quantity, out _, out _, operationType);

		if (found != null && found.HasAddonUnitItems)
			found = found.GetForOperationType(operationType);

		if (found == null)
		{
			// Text that is not an item may be a loyalty code; if it applies, price rules are rerun
			// on the order.
			if (!LoyaltyProvider.GetActive().CanApplyCode(currentOrder2, inputBuffer.ToString()))
				return false;

			PriceRule.ApplyBeforeOperationSaved(currentOrder2, null, false, null);
			return true;
		}

		// A zero quantity from the lookup means one unit.
		var detail = AddItemToOrder(found, Number.IsZero(quantity) ? 1 : quantity,
			true, false, lotByBarcode, valueFoundByBarcode);

		if (detail != null && lotByBarcode != null)
			detail.LotEvaluate(lotByBarcode);

		return true;
	}

	/// <summary>
	/// Stops pending debounced filtering first so it cannot refill the cleared search.
	/// </summary>
	void ClearFilter()
	{
		gtkDebounce.Stop();

		inputBuffer.Clear();
		txtItemsFilter.Text = string.Empty;
		numKeypad.SetValue(null);

		SwitchView(OrderStage.Categories);

		// If SwitchView left the page in search, the list is refiltered with the empty text;
		// otherwise focus returns to the order list.
		if (editMode == OrderStage.Search)
		{
			RequestFilterRefresh();
			return;
		}

		orderList.GrabFocus();
	}

	void OnIMCommit(object sender, CommitArgs args)
	{
		if (string.IsNullOrEmpty(args.Str))
			return;

		var character = args.Str[0];

		// Only the first committed character is checked, but the whole commit string is appended.
		if (!char.IsLetterOrDigit(character) && !NEW_ITEM_KEY_CODE.Contains(character))
			return;

		inputBuffer.Append(args.Str);
		RequestFilterRefresh();
	}

	/// <summary>
	/// Unhooks and disposes the input context before the base class closes the page.
	/// </summary>
	protected override void OnPageClose()
	{
		if (inputContext != null)
		{
			inputContext.Commit -= OnIMCommit;
			inputContext.ClientWindow = null;

			inputContext.Dispose();
			inputContext = null;
		}

		base.OnPageClose();
	}

	CustomDrawFlowLayout<LocationButton, TEntity> GetCurrentLocationLayout()
		=> locationsBook.CurrentPage?.GetFlowLayout();

	/// <summary>
	/// In reservation mode the operation time is the date chosen in the editor instead of now.
	/// </summary>
	DateTime GetOperationTime()
		=> currentMode == FilterMode.Reservations
			? reservationNotice.GetSelectedDate()
			: BusinessDomain.Now;

	void InitializeLocationsView()
	{
		chooseLocationCheck.Toggled += OnOptionsToggled;

		emptyLayout2 =
			new EmptyLayout(LayoutLocationsArea, false)
			{
				Name = StringDecoder.Decode(-56730889)
			};

		emptyLayout2.Show();
		algLocationsView.Add(emptyLayout2);

		locationsBook = new CustomDrawBook<LocationBookPage>(
			emptyLayout2, false
			)
		{
			AutoRemovePages = true,
			ShowTabs = false
		};

		// Scope refresh after a page change is queued to idle rather than run inside the change
		// event.
		locationsBook.CurrentPageChanged += (_, __) =>
		{
			GLib.Idle.Add(ScheduleScopeRefresh);
		};

		backButton =
			new CustomDrawButton(emptyLayout2)
			{
				Theme = buttonTheme2,
				Visible = false,
				TextFitType = PangoTextSizeMeasurementCache.TextFitType.Exact
			}.OnPressed(OnBackButtonPressed);
	}

	/// <summary>
	/// The back button, when visible, takes a 60-high strip at the bottom, plus a gap of
	/// Height*8/768 (8 at height 768); the rest goes to locationsBook.
	/// </summary>
	void LayoutLocationsArea
		(RectangleD allocation, EmptyLayout layout, CustomDrawContext ctx)
	{
		if (backButton.Visible)
		{
			backButton.Allocation = allocation
				.CutFromBottom(60);

			allocation.CutFromBottom(
				(allocation.Height * 8) / 768.0);
		}

		locationsBook.Allocation = allocation;
	}

	/// <summary>
	/// Builds two tab pages: mode toggles with notices, and editing toggles with a status message.
	/// </summary>
	void InitializeOperationTabs()
	{
		filterDebouncer = new GtkDebounceHelper(RefreshLocationFilter, 500d);

		CustomDrawBookPage restaurantMenuOptionsPage =
			pageBook.AddPage(
				new CustomDrawBookPage(pageBook,
					Translator.GetString("TouchScreen_MenuOptions"))
				{
					Options =
					{
						IsHorizontal = true,
						Spacing = 15
					}
				});

		itemsFilterToggle =
			new MarkupToggleButton(restaurantMenuOptionsPage,
				Translator.GetString("TouchScreen_MenuChanges"), "changes")
			{
				Theme = toggleTheme,
				Visible = TouchScreenConfiguration.AllowOrders || TouchScreenConfig.AllowFinishSale
			}.OnToggled(OnOrderToggled);

		reservationModeToggle =
			new MarkupToggleButton(restaurantMenuOptionsPage,
				Translator.GetString("requests"),
				FormHelper.LoadLocalImage("requests.png").Pixbuf)
			{
				Theme = toggleTheme,
				Visible = TouchScreenConfiguration.AllowReservations
			}.OnToggled(OnReservationToggled);

		requestModeToggle =
			new MarkupToggleButton(restaurantMenuOptionsPage,
				Translator.GetString("TouchScreen_LocationRequests"),
				FormHelper.LoadLocalImage("locationRequests.png").Pixbuf)
			{
				Theme = toggleTheme,
				Visible = TouchScreenConfiguration.AllowRequests
			}.OnToggled(OnRequestToggled);

		primaryNotice =
			new RoundedMessage(restaurantMenuOptionsPage)
			{
				Type = RoundedMessage.MessageType.WhiteOrange,
				Theme = messageTheme,
				Packing = {ExpandWidth = true}
			};

		reservationNotice = new TouchScreenDateTimeEditor(restaurantMenuOptionsPage);
		reservationNotice.SetTheme(toggleTheme);
		reservationNotice.Packing.ExpandWidth = true;
		reservationNotice.AddChangedHandler(OnItemsFilterChanged);

		ordersListToggle =
			new MarkupToggleButton(restaurantMenuOptionsPage,
				Translator.GetString("finish"),
				"finishBranch"
			)
			{
				Theme = toggleTheme,
				Visible = TouchScreenConfiguration.AllowOrders || TouchScreenConfig.AllowFinishSale
			}.OnToggled(OnFinishSaleToggled);

		CustomDrawBookPage restaurantMenuButtonPage =
			pageBook.AddPage(
				new CustomDrawBookPage(pageBook,
					Translator.GetString("TouchScreen_MenuActions"))
				{
					Options =
					{
						IsHorizontal = true,
						Spacing = 15
					}
				});

		editLayoutToggle =
			new MarkupToggleButton(restaurantMenuButtonPage,
				Translator.GetString("Button_DELETE"), "delete"
			)
			{
				Theme = toggleTheme
			}.OnToggled(OnFirstGroupToggled);

		deleteModeToggle =
			new MarkupToggleButton(restaurantMenuButtonPage,
				Translator.GetString("TouchScreen_MODIFY"), "modify"
			)
			{
				Theme = toggleTheme
			}.OnToggled(OnSecondGroupToggled);

		moveModeToggle =
			new MarkupToggleButton(restaurantMenuButtonPage,
				Translator.GetString("TouchScreen_Lock"), "lock"
				)
			{
				Theme = toggleTheme
			}.OnToggled(OnThirdGroupToggled);

		resizeModeToggle =
			new MarkupToggleButton(restaurantMenuButtonPage,
				Translator.GetString("TouchScreen_QUANTITY"),
				"quantity")
			{
				Theme = toggleTheme
			}.OnToggled(OnFourthGroupToggled);

		rotateModeToggle =
			new MarkupToggleButton(restaurantMenuButtonPage,
				Translator.GetString("Button_DISCOUNT"), "discount"
				)
			{
				Theme = toggleTheme
			}.OnToggled(OnRotateToggled);

		statusMessage =
			new RoundedMessage(restaurantMenuButtonPage)
			{
				Type = RoundedMessage.MessageType.WhiteOrange,
				Theme = messageTheme,
				Packing = {ExpandWidth = true}
			};
	}

	void OnOptionsToggled(object sender, EventArgs e)
	{
		if (chooseLocationCheck.Active)
			SwitchView(OrderStage.ChooseLocation);
	}

	/// <summary>
	/// isSwitchingMode2 stops the toggles fired by SwitchView from re-entering these handlers.
	/// </summary>
	void OnOrderToggled(CustomDrawToggleButton _)
	{
		if (isSwitchingMode2) return;

		if (itemsFilterToggle.Active)
		{
			try
			{
				isSwitchingMode2 = true;
				SwitchView(OrderStage.Default);
			}
			finally
			{
				isSwitchingMode2 = false;
			}

			SetMode(FilterMode.Orders);
			return;
		}

		// Unchecking the active mode's toggle checks it again, so the current mode cannot be
		// switched off by tapping it.
		if (currentMode == FilterMode.Orders
			&& editMode == OrderStage.Default)
			itemsFilterToggle.Active = true;
	}

	void OnReservationToggled(CustomDrawToggleButton _)
	{
		if (isSwitchingMode2) return;

		if (reservationModeToggle.Active)
		{
			try
			{
				isSwitchingMode2 = true;
				SwitchView(OrderStage.Default);
			}
			finally
			{
				isSwitchingMode2 = false;
			}

			SetMode(FilterMode.Reservations);
			return;
		}

		if (currentMode == FilterMode.Reservations)
			reservationModeToggle.Active = true;
	}

	void OnRequestToggled(CustomDrawButton _)
	{
		if (isSwitchingMode2) return;

		if (requestModeToggle.Active)
		{
			try
			{
				isSwitchingMode2 = true;
				SwitchView(OrderStage.Default);
			}
			finally
			{
				isSwitchingMode2 = false;
			}

			SetMode(FilterMode.Requests);
			return;
		}

		if (currentMode == FilterMode.Requests)
			requestModeToggle.Active = true;
	}

	void OnFinishSaleToggled(CustomDrawToggleButton _)
	{
		if (isSwitchingMode2) return;

		if (ordersListToggle.Active)
		{
			try
			{
				isSwitchingMode2 = true;
				SwitchView(OrderStage.Finish);
			}
			finally
			{
				isSwitchingMode2 = false;
			}

			SetMode(FilterMode.Orders);
			return;
		}

		if (currentMode == FilterMode.Orders
			&& editMode == OrderStage.Finish)
			ordersListToggle.Active = true;
	}

	/// <summary>
	/// Each edit toggle sets its own mode when checked and clears the mode to None when unchecked.
	/// </summary>
	void OnFirstGroupToggled(CustomDrawToggleButton _)
		=> SetMode(editLayoutToggle.Active
			? FilterMode.EditLayout
			: FilterMode.None);

	void OnSecondGroupToggled(CustomDrawToggleButton _)
		=> SetMode(deleteModeToggle.Active
			? FilterMode.Delete
			: FilterMode.None);

	void OnThirdGroupToggled(CustomDrawToggleButton _)
		=> SetMode(moveModeToggle.Active
			? FilterMode.Move
			: FilterMode.None);

	void OnFourthGroupToggled(CustomDrawToggleButton _)
		=> SetMode(resizeModeToggle.Active
			? FilterMode.Resize
			: FilterMode.None);
}
