/*
 * Lets the touch-screen order page resize its layouts and frozen side grid and set up the
 * configuration controls. In the Operate stage the size buttons change the current location layout
 * in pixels, in steps of snapStep, kept within 100..2000. In the Configure stage they change the
 * current item grid in cells, 1..15 rows and 1..20 columns. RewireSizeButtons must run whenever
 * the page or stage changes, because it attaches the prompt handlers that match editMode and
 * recomputes snapStep. Grid resizes go through ResizeWithFrozen or ResizeFrozenPage, which copy
 * the new dimension into the frozen page's weight and re-apply it with itemsBook.SetFrozenPage.
 * OnCurrentPageChanged chains these refreshes on every page switch.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Gdk;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.TouchScreen;
using Warehouse.Widgets;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Themes;
using Action = System.Action;
using Button = Gtk.Button;
using Image = Gtk.Image;
using Window = Gtk.Window;

internal sealed partial class RestaurantOrderPage:
	WbpBase,
	IAutoSaveablePage, IOperationSingletonPage
{
	void RewireSizeButtons()
	{
		// All four prompt handlers are detached before one pair is attached, and removing a
		// delegate that is not subscribed does nothing, so repeated calls never stack handlers on
		// a button.
		heightButton.Pressed -= PromptForHeight;
		widthButton.Pressed -= PromptForWidth;

		heightButton.Pressed -= PromptFrozenGridHeight;
		widthButton.Pressed -= PromptFrozenGridWidth;

		switch (editMode)
		{
			case OrderStage.Operate:
				heightButton.SetChildLabelText(GetCurrentLocationLayout().PanelSettings.Height.ToString());
				widthButton.SetChildLabelText(GetCurrentLocationLayout().PanelSettings.Width.ToString());

				heightButton.Pressed += PromptForHeight;
				widthButton.Pressed += PromptForWidth;
				break;
			case OrderStage.Configure:
				heightButton.SetChildLabelText(CurrentGridLayout().PanelSettings.Height.ToString());
				widthButton.SetChildLabelText(CurrentGridLayout().PanelSettings.Width.ToString());

				foreach (var positionButton in positionButtons)
				{
					// Only the position button whose Tag equals the current frozen position is
					// shown active; with no frozen page the position compared is
					// WidgetPosition.None.
					positionButton.SetIsButtonActive((WidgetPosition)positionButton.Tag == CurrentFrozenPosition(), true);
				}

				heightButton.Pressed += PromptFrozenGridHeight;
				widthButton.Pressed += PromptFrozenGridWidth;
				break;
		}

		// The step is twice the configured snap, doubled until it reaches at least 10: snap 3
		// gives 6, then 12; snap 5 gives 10; a snap of 0 or less falls back to 10.
		snapStep = TouchScreenConfig.Addin.LocationsMovementSnap*2;

		if (snapStep > 0)
		{
			while (snapStep < 10)
			{
				snapStep *= 2;
			}
		}
		else
		{
			snapStep = 10;
		}
	}

	void UpdateGridLabels()
	{
		// Labels refresh only in Configure and only when a frozen grid exists; otherwise they keep
		// their previous text.
		if (editMode == OrderStage.Configure)
		{
			var grid = CurrentFrozenGridLayout();

			if (grid != null)
			{
				gridHeightButton.SetChildLabelText(grid.PanelSettings.Height.ToString());
				gridWidthButton.SetChildLabelText(grid.PanelSettings.Width.ToString());
			}
		}
	}

	void UpdateTabVisibility2()
	{
		var operationEditable = TouchScreenConfiguration.AllowUIEdit;
		// A missing current page counts as not archived.
		var isArchive = itemsBook.CurrentPage?.IsLocked() ?? false;

		// Tabs 5 and 6 need UI editing allowed and an unlocked page; tab 7 also needs a frozen
		// page.
		pageBook.Tabs[5].Visible = operationEditable && !isArchive;
		pageBook.Tabs[6].Visible = operationEditable && !isArchive;

		pageBook.Tabs[7].Visible = operationEditable && !isArchive &&
		                            CurrentFrozenPosition() != WidgetPosition.None;

		var currentTabIndex = pageBook.CurrentPageIndex;

		// On a locked page the hidden tabs cannot stay selected, so the selection falls back to
		// tab 0.
		if (isArchive && currentTabIndex.IsIn(new[] { 5, 6, 7 }))
		{
			pageBook.CurrentPageIndex = 0;
		}
	}

	void ShrinkHeight(CustomDrawButton w)
	{
		switch (editMode)
		{
			case OrderStage.Operate:
				// Pixel height drops by snapStep with a floor of 100: height 130 and step 10 give
				// 120, height 105 gives 100.
				GetCurrentLocationLayout().SetSize(GetCurrentLocationLayout().Width, Math.Max(100, GetCurrentLocationLayout().Height - snapStep));
				heightButton.SetChildLabelText(GetCurrentLocationLayout().PanelSettings.Height.ToString());
				break;
			case OrderStage.Configure:
				var grid = CurrentGridLayout();
				// The label is set inside the callback, after SetSize, so it shows the new row
				// count; rows never go below 1.
				ResizeWithFrozen(
					grid.Width,
					Math.Max(1, grid.Height - 1),
					() => heightButton.SetChildLabelText(
						grid.PanelSettings.Height.ToString()));
				break;
		}
	}

	void GrowHeight(CustomDrawButton w)
	{
		switch (editMode)
		{
			case OrderStage.Operate:
				// Pixel height grows by snapStep and is capped at 2000.
				GetCurrentLocationLayout().SetSize(GetCurrentLocationLayout().Width, Math.Min(2000, GetCurrentLocationLayout().Height + snapStep));
				heightButton.SetChildLabelText(GetCurrentLocationLayout().PanelSettings.Height.ToString());
				break;
			case OrderStage.Configure:
				var grid = CurrentGridLayout();
				// Rows grow by one up to 15.
				ResizeWithFrozen(
					grid.Width,
					Math.Min(15, grid.Height + 1),
					() => heightButton.SetChildLabelText(
						grid.PanelSettings.Height.ToString()));
				break;
		}
	}

	void PromptForHeight(object o, EventArgs args)
	{
		// Attached only in Operate; a cancelled dialog leaves the layout untouched, and the dialog
		// is disposed in every case.
		var dlg = new ChooseNumber();

		try
		{
			if ((ResponseType)dlg.Run() != ResponseType.Ok)
			{
				return;
			}

			// The entry is clamped to 100..2000: 50 becomes 100, 5000 becomes 2000.
			GetCurrentLocationLayout().SetSize(GetCurrentLocationLayout().Width, Math.Max(100, Math.Min(2000, dlg.GetInteger())));

			heightButton.SetChildLabelText(
				GetCurrentLocationLayout().Height.ToString(CultureInfo.InvariantCulture));
		}
		finally
		{
			dlg.Dispose();
		}
	}

	void ShrinkWidth(CustomDrawButton w)
	{
		switch (editMode)
		{
			case OrderStage.Operate:
				// Width follows the same snap rules as height, with a floor of 100 pixels.
				GetCurrentLocationLayout().SetSize(Math.Max(100, GetCurrentLocationLayout().Width - snapStep), GetCurrentLocationLayout().Height);
				widthButton.SetChildLabelText(GetCurrentLocationLayout().PanelSettings.Width.ToString());
				break;
			case OrderStage.Configure:
				var grid = CurrentGridLayout();
				ResizeWithFrozen(
					Math.Max(1, grid.Width - 1),
					grid.Height,
					() => widthButton.SetChildLabelText(
						grid.PanelSettings.Width.ToString()));
				break;
		}
	}

	void GrowWidth(CustomDrawButton w)
	{
		switch (editMode)
		{
			case OrderStage.Operate:
				GetCurrentLocationLayout().SetSize(Math.Min(2000, GetCurrentLocationLayout().Width + snapStep), GetCurrentLocationLayout().Height);
				widthButton.SetChildLabelText(GetCurrentLocationLayout().PanelSettings.Width.ToString());
				break;
			case OrderStage.Configure:
				var grid = CurrentGridLayout();
				// Columns grow by one up to 20.
				ResizeWithFrozen(
					Math.Min(20, grid.Width + 1),
					grid.Height,
					() => widthButton.SetChildLabelText(
						grid.PanelSettings.Width.ToString()));
				break;
		}
	}

	void PromptForWidth(object o, EventArgs args)
	{
		var dlg = new ChooseNumber();

		try
		{
			if ((ResponseType)dlg.Run() != ResponseType.Ok)
			{
				return;
			}

			// The same 100..2000 clamp as the height prompt.
			GetCurrentLocationLayout().SetSize(Math.Max(100, Math.Min(2000, dlg.GetInteger())),  GetCurrentLocationLayout().Height);

			widthButton.SetChildLabelText(GetCurrentLocationLayout().Width.ToString(CultureInfo.InvariantCulture));
		}
		finally
		{
			dlg.Dispose();
		}
	}

	void ChooseBackgroundImage(CustomDrawButton w)
	{
		// Background images are stored as attachments keyed by the panel settings Id, and the
		// settings' Icon holds the attachment key.
		var cfg = GetCurrentLocationLayout();
		var pfact = cfg.PanelSettings;
		var fc = new FileChooserDialog(
			Translator.GetString("Choose an icon"),
			null,
			FileChooserAction.Open,
			new object[]
				{
					Translator.GetString("Remove"), ResponseType.Reject,
					Translator.GetString("_OK"), ResponseType.Accept,
					Translator.GetString("_Cancel"), ResponseType.Cancel
				});

		try
		{
			fc.Filter = new FileFilter();
			fc.Filter.AddPixbufFormats();

			var lastFolder = TouchScreenConfig.Addin.LastFileChooserFolder;

			// A remembered folder is restored only if it still exists.
			if (!string.IsNullOrEmpty(lastFolder) && Directory.Exists(lastFolder))
			{
				fc.SetCurrentFolder(lastFolder);
			}

			// The push here pairs with the pop after Destroy; a Cancel response skips both
			// branches and goes straight to that cleanup.
			DialogBase.PushModalDialog(fc, "ChooseImageFile");

			DialogBase.OnShown(fc);

			var response = (ResponseType)fc.Run();

			if (response == ResponseType.Reject)
			{
				// Remove deletes the attachment, clears Icon, persists the settings and clears the
				// drawn background.
				Entity.DeleteAttachment(pfact.Id);
				pfact.Icon = string.Empty;
				pfact.CommitChanges();
				cfg.SetBackground(null);
			}
			else if (response == ResponseType.Accept)
			{
				// The folder is saved before loading, so it is remembered even if the image then
				// fails to load.
				TouchScreenConfig.Addin.LastFileChooserFolder = fc.CurrentFolder;

				try
				{
					var pi = fc.Filename.LoadGtkImage();

					var eii = new ItemImage();
					// The image is limited to 2000×2000 before its bytes and format are copied
					// into the attachment.
					eii.LoadFromImageLimitSize(pi, fc.Filename, 2000, 2000);

					var ia = Entity.GetOrNewAttachment(pfact.Id);
					ia.Data = eii.Data;
					ia.Format = eii.Format;

					Entity.SaveAttachment(ia);

					pfact.Icon = ia.Key;
					pfact.CommitChanges();
					cfg.SetBackground(pi);
				}
				catch (Exception ex)
				{
					// A load or save failure is logged and swallowed, and the dialog is still
					// closed; settings change only if CommitChanges was reached.
					ErrorHandling.LogException(ex);
				}
			}

			fc.Destroy();
			DialogBase.PopModalDialog(fc, "ChooseImageFile", true);
		}
		finally
		{
			fc.Dispose();
		}
	}

	/// <summary>
	/// Resizes the main grid, refreshes the label through the callback, then stores the resized
	/// axis as the frozen page's UnfrozenWeight: width for Left/Right, height for Top/Bottom. For
	/// example, with the frozen page on the Left, widening a 6-column grid to 7 sets UnfrozenWeight
	/// to 7. Without a frozen page only the grid and label change.
	/// </summary>
	void ResizeWithFrozen(int width, int height, Action expand)
	{
		CurrentGridLayout().SetSize(width, height);

		expand();

		var currentPage = itemsBook.CurrentFrozenPage;

		if (currentPage == null)
		{
			return;
		}

		switch (currentPage.Position)
		{
			case WidgetPosition.Right:
			case WidgetPosition.Left:
				currentPage.UnfrozenWeight = width;
				break;
			case WidgetPosition.Top:
			case WidgetPosition.Bottom:
				currentPage.UnfrozenWeight = height;
				break;
		}

		// Re-applying the page makes the book use the updated weight.
		itemsBook.SetFrozenPage(currentPage);
	}

	void PromptFrozenGridHeight(object o, EventArgs args)
	{
		var dlg = new ChooseNumber();

		try
		{
			if ((ResponseType)dlg.Run() != ResponseType.Ok)
			{
				return;
			}

			// Works on the current main grid through ResizeWithFrozen, clamped to 1..15 rows, and
			// is attached only in Configure.
			var grid = CurrentGridLayout();

			ResizeWithFrozen(
				grid.Width,
				Math.Max(1, Math.Min(15, dlg.GetInteger())),
				() => heightButton.SetChildLabelText(
					grid.Height.ToString(CultureInfo.InvariantCulture)));
		}
		finally
		{
			dlg.Dispose();
		}
	}

	void PromptFrozenGridWidth(object o, EventArgs args)
	{
		var dlg = new ChooseNumber();

		try
		{
			if ((ResponseType)dlg.Run() != ResponseType.Ok)
			{
				return;
			}

			// Columns are clamped to 1..20.
			var grid = CurrentGridLayout();

			ResizeWithFrozen(
				Math.Max(1, Math.Min(20, dlg.GetInteger())),
				grid.Height,
				() => widthButton.SetChildLabelText(
					grid.Width.ToString(CultureInfo.InvariantCulture)));
		}
		finally
		{
			dlg.Dispose();
		}
	}

	/// <summary>
	/// Does nothing, not even the callback, when there is no frozen page. Otherwise it resizes the
	/// frozen grid, stores the resized axis as FrozenWeight by position, runs the callback, then
	/// re-applies the page.
	/// </summary>
	void ResizeFrozenPage(int width, int height, Action expand)
	{
		var currentPage = itemsBook.CurrentFrozenPage;

		if (currentPage == null)
		{
			return;
		}

		currentPage.Page.GetItemGrid().SetSize(width, height);

		switch (currentPage.Position)
		{
			case WidgetPosition.Right:
			case WidgetPosition.Left:
				currentPage.FrozenWeight = width;
				break;
			case WidgetPosition.Top:
			case WidgetPosition.Bottom:
				currentPage.FrozenWeight = height;
				break;
		}

		expand();

		itemsBook.SetFrozenPage(currentPage);
	}

	void ShrinkGridHeight(CustomDrawButton w)
	{
		// Takes one row off the frozen grid, keeping at least one; the label reads the frozen
		// grid's own settings.
		var grid = CurrentFrozenGridLayout();

		ResizeFrozenPage(
			grid.Width,
			Math.Max(1, grid.Height - 1),
			() => gridHeightButton.SetChildLabelText(
				grid.PanelSettings.Height.ToString()));
	}

	void GrowGridHeight(CustomDrawButton w)
	{
		// Adds one row to the frozen grid, up to 15.
		var grid = CurrentFrozenGridLayout();

		ResizeFrozenPage(
			grid.Width,
			Math.Min(15, grid.Height + 1),
			() => gridHeightButton.SetChildLabelText(
				grid.PanelSettings.Height.ToString()));
	}

	void PromptGridHeightAndResize(CustomDrawButton w)
	{
		var dlg = new ChooseNumber();

		try
		{
			if ((ResponseType)dlg.Run() != ResponseType.Ok)
			{
				return;
			}

			var grid = CurrentFrozenGridLayout();

			// Rows typed into the dialog are clamped to 1..15.
			ResizeFrozenPage(
				grid.Width,
				Math.Max(1, Math.Min(15, dlg.GetInteger())),
				() => gridHeightButton.SetChildLabelText(
					grid.PanelSettings.Height.ToString()));
		}
		finally
		{
			dlg.Dispose();
		}
	}

	void ShrinkGridWidth(CustomDrawButton w)
	{
		var grid = CurrentFrozenGridLayout();

		// Takes one column off the frozen grid, keeping at least one.
		ResizeFrozenPage(
			Math.Max(1, grid.Width - 1),
			grid.Height,
			() => gridWidthButton.SetChildLabelText(
				grid.PanelSettings.Width.ToString()));
	}

	void GrowGridWidth(CustomDrawButton w)
	{
		var grid = CurrentFrozenGridLayout();

		// Adds one column to the frozen grid, up to 20.
		ResizeFrozenPage(
			Math.Min(20, grid.Width + 1),
			grid.Height,
			() => gridWidthButton.SetChildLabelText(
				grid.PanelSettings.Width.ToString()));
	}

	void PromptGridWidthAndResize(CustomDrawButton w)
	{
		var dlg = new ChooseNumber();

		try
		{
			if ((ResponseType)dlg.Run() != ResponseType.Ok)
			{
				return;
			}

			var grid = CurrentFrozenGridLayout();

			// Columns typed into the dialog are clamped to 1..20.
			ResizeFrozenPage(
				Math.Max(1, Math.Min(20, dlg.GetInteger())),
				grid.Height,
				() => gridWidthButton.SetChildLabelText(
					grid.PanelSettings.Width.ToString()));
		}
		finally
		{
			dlg.Dispose();
		}
	}

	/// <summary>
	/// Persists the row height setting, rescales cell text, remeasures one row with a throwaway
	/// Pango layout, and flags the list to recompute row heights; it redraws only when the list is
	/// mapped.
	/// </summary>
	void ApplyGridRowHeight(int height)
	{
		TouchScreenConfig.Addin.GridRowHeight = height;

		rowHeightButton.SetChildLabelText(height.ToString());

		itemCellProvider.SetTextScale(height);

		using (var pCtxt = new Pango.Layout(orderList.PangoContext))
		{
			measuredRowHeight = itemCellProvider.MeasureHeight(pCtxt);
		}

		orderList.RecomputeRowHeight = true;

		if (orderList.IsMapped)
		{
			orderList.QueueDraw();
		}
	}

	void ShrinkGridRow(CustomDrawButton w)
	{
		// The row setting stays within 1..5: shrinking at 1 keeps 1, and growing at 5 keeps 5.
		ApplyGridRowHeight(Math.Max(1, TouchScreenConfig.Addin.GridRowHeight - 1));
	}

	void GrowGridRow(CustomDrawButton w)
	{
		ApplyGridRowHeight(Math.Min(5, TouchScreenConfig.Addin.GridRowHeight + 1));
	}

	void GrowOperationPane(CustomDrawButton w)
	{
		// The pane moves 10 pixels per press up to 2000; the prompt below also enforces a floor of
		// 100.
		hpaOperation.Position = Math.Min(2000, hpaOperation.Position + 10);
		panePositionButton.SetChildLabelText(hpaOperation.Position.ToString());
	}

	void PromptOperationPane(CustomDrawButton w)
	{
		var dlg = new ChooseNumber();

		try
		{
			if ((ResponseType)dlg.Run() != ResponseType.Ok)
			{
				return;
			}

			hpaOperation.Position = Math.Max(100, Math.Min(2000, dlg.GetInteger()));

			panePositionButton.SetChildLabelText(
				hpaOperation.Position.ToString(CultureInfo.InvariantCulture));
		}
		finally
		{
			dlg.Dispose();
		}
	}

	private CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity> CurrentGridLayout()
		=> itemsBook.CurrentPage.GetItemGrid();

	/// <summary>
	/// Gives None when no frozen page exists.
	/// </summary>
	private WidgetPosition CurrentFrozenPosition() =>
		itemsBook.CurrentFrozenPage?.Position 
		?? WidgetPosition.None;

	private void SetFrozenPosition(WidgetPosition value)
	{
		// An existing frozen page gets the position persisted in its panel settings and mirrored
		// on its description. Otherwise a non-None position creates a new 1×1 frozen panel under
		// the same parent as the current page.
		var currentFrozen = itemsBook.CurrentFrozenPage;

		if (currentFrozen != null)
		{
			currentFrozen.Page.GetItemGrid()
				.PanelSettings.Position = value;
			currentFrozen.Page.GetItemGrid()
				.PanelSettings.CommitChanges();
			// Setting None with no frozen page hands null to SetFrozenPage.
			currentFrozen.Position = value;
		}
		else if (value != WidgetPosition.None)
		{
			var currentPage = itemsBook.CurrentPage;

			var pfact = new Warehouse.TouchScreen.Entity
				{
					Type = $"{nameof(Warehouse)}.{nameof(Warehouse.TouchScreen)}.{nameof(Button)}",
					ParentEntityId = currentPage.GetItemGrid()
						.PanelSettings.ParentEntityId,
					Width = 1,
					Height = 1,
					Position = value
				};

			// The entity is committed first so its Id exists for the page and grid built from it.
			pfact.CommitChanges();

			var newPage = new OrderItemsPage(
					itemsBook,
					string.Empty,
					pfact.Id,
					itemsBook.PagesCount == 0);

			newPage.SetItemGrid(BuildEntityGrid(newPage, pfact.Id, pfact));

			currentFrozen = new PanelFrozenPageDescription(newPage, currentPage);
		}

		itemsBook.SetFrozenPage(currentFrozen);
	}

	private CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity> CurrentFrozenGridLayout() =>
		itemsBook.CurrentFrozenPage?.Page.GetItemGrid();

	private bool HasActiveTags()
	{
		// The result is computed once: the first call forces a complete tag load, and later calls
		// return the cached value without reloading.
		if (!hasActiveTagsCache.HasValue)
		{
			ItemsTag.Cache.EnsureCompleteLoad();

			// This core's tags carry no operation-editing mark.
			hasActiveTagsCache = false;
		}

		return hasActiveTagsCache.Value;
	}

	private bool HasInactiveTags()
	{
		// Computed once and cached like HasActiveTags.
		if (!hasInactiveTagsCache.HasValue)
		{
			ItemsTag.Cache.EnsureCompleteLoad();

			// This core's tags carry no item-editing mark.
			hasInactiveTagsCache = false;

		}

		return hasInactiveTagsCache.Value;
	}

	void InitializeControls2()
	{
		// Turning the toggle on switches to Configure. Turning it off clears input and refreshes
		// the filter, except while a view change is in progress, so the switch itself does not
		// wipe the input.
		itemsButton.Toggled += (s, e) =>
		{
			if (itemsButton.Active)
			{
				SwitchView(OrderStage.Configure);
			}
			else
			{
				if (!isChangingView)
				{
					inputBuffer.Clear();
					RequestFilterRefresh();
				}
			}
		};

		emptyLayout = new EmptyLayout(LayoutEmptyArea, false) { Name = "algItemsView" };
		emptyLayout.Show();
		algItemsView.Add(emptyLayout);

		// The book lives inside emptyLayout, whose LayoutEmptyArea callback allocates space to it
		// and to the remove button.
		itemsBook = new FrozenPageBook(emptyLayout, true) { AutoRemovePages = true, ShowTabs = false };

		itemsBook.CurrentPageChanged += OnCurrentPageChanged;

		removePageButton = new CustomDrawButton(emptyLayout, null, null) { Theme = buttonTheme, Visible = false, TextFitType = PangoTextSizeMeasurementCache.TextFitType.Exact}
			.OnPressed(btn =>
			{
				// Only the last page is removed, and the only remaining page is never removed.
				if (itemsBook.PagesCount > 1)
				{
					itemsBook.RemovePage(itemsBook.PagesCount - 1);
				}

				UpdateTabVisibility2();
			});
	}

	void InitializeBookPages()
	{
		// Four of the toggles switch ChangeMode between their edit mode and Operate; the Printer
		// and Buttons toggles go to their own handlers.
		var cfgTab = pageBook.AddPage(new CustomDrawBookPage(
			pageBook, Translator.GetString("Configuration"), null)
		{
			Options =
			{
				IsHorizontal = true,
				Spacing = 15d
			}
		});

		frameToggle =
			new MarkupToggleButton(cfgTab, Translator.GetString("Themes"),
					"TouchScreen.Warehouse.Widgets.Pages.ThemesPage.png") { Theme = toggleButtonTheme }
				.OnToggled(btn => ChangeMode(frameToggle.Active
					? EditMode.Configure
					: EditMode.Operate));

		modeToggle2 = new MarkupToggleButton(
				cfgTab, Translator.GetString("Printer"),
				"TouchScreen.Warehouse.Widgets.Pages.PrinterPage.png") { Theme = toggleButtonTheme }
				.OnToggled(OnFlagTwoToggled);

		columnToggle =
			new MarkupToggleButton(cfgTab, Translator.GetString("Interface"),
					"TouchScreen.Warehouse.Widgets.Pages.SettingsPage.png") { Theme = toggleButtonTheme }
				.OnToggled(btn => ChangeMode(columnToggle.Active
					? EditMode.ConfigureInterface
					: EditMode.Operate));

		cellToggle =
			new MarkupToggleButton(cfgTab, Translator.GetString("Buttons"),
					"TouchScreen.Warehouse.Widgets.Pages.ButtonsPage.png") { Theme = toggleButtonTheme }
				.OnToggled(OnFlagFourToggled);

		modeToggle5 =
			new MarkupToggleButton(cfgTab, Translator.GetString("Tabs"),
					"TouchScreen.Warehouse.Widgets.Pages.TabsPage.png") { Theme = toggleButtonTheme }
				.OnToggled(btn => ChangeMode(modeToggle5.Active
					? EditMode.ConfigureTabs
					: EditMode.Operate));

		fillToggle =
			new MarkupToggleButton(cfgTab, Translator.GetString("Footer"),
					"TouchScreen.Warehouse.Widgets.Pages.FooterPage.png") { Theme = toggleButtonTheme }
				.OnToggled(btn => ChangeMode(fillToggle.Active
					? EditMode.ConfigureFooter
					: EditMode.Operate));

		hintMessage = new RoundedMessage(cfgTab)
		{
			Type = RoundedMessage.MessageType.Notification,
			Theme = messageTheme,
			Packing = { ExpandWidth = true }
		};
	}

	void OnCurrentPageChanged(object sender, EventArgs eventArgs)
	{
		// Mode resets first, then the order is pushed to the pages, and the later refreshes read
		// the new current page.
		ChangeMode(EditMode.Operate);

		itemsBook.SetOrderOnPages(currentOrder2, IsOrderReadOnly());

		RewireSizeButtons();
		UpdateGridLabels();
		RefreshRemoveButton();
		UpdateTabVisibility2();
	}

	void RefreshRemoveButton()
	{
		// The button appears only when more than one page exists, and its text ends with the title
		// of the page before the current one.
		var hasPreviousPages = itemsBook.PagesCount > 1;
		var visibilityChanged = hasPreviousPages != removePageButton.Visible;

		removePageButton.Visible = hasPreviousPages;

		if (hasPreviousPages)
		{
			removePageButton.Text = StringDecoder.Decode(-56749576) +
				Translator.GetString(StringDecoder.Decode(-56731806), StringDecoder.Decode(-56731796)) +
				StringDecoder.Decode(-56719620) +
				itemsBook[itemsBook.CurrentPageIndex - 1].PageTitle;
		}

		if (!visibilityChanged)
		{
			emptyLayout.QueueRecalculateWindowSizes();
		}
	}

	private void LayoutEmptyArea(
		RectangleD area,
		EmptyLayout widget,
		CustomDrawContext drawingCtxt)
	{
		if (removePageButton.Visible)
		{
			// The button takes 70/768 of the area height from the bottom, plus an 8/768 gap: for a
			// 768-pixel area that is 70 and 8 pixels, leaving 690 for the book.
			removePageButton.Allocation = area.CutFromBottom(area.Height * 70d / 768d);
			area.CutFromBottom(area.Height * 8d / 768d);
		}

		itemsBook.Allocation = area;
	}

	private CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity> CreateFrozenGrid(
		CustomDrawableContainer parent,
		long? itemId)
	{
		// Gets or creates the grid entity for itemId, then builds the grid under the given parent.
		var w = GetOrCreateGridEntity(itemId);

		return BuildEntityGrid(parent, itemId, w);
	}
}
