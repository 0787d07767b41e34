/*
 * Code for a partial page class that edits the selected order line and lays out the screen's
 * configuration pages. The buttons for quantity, discount and discount value read `selectedDetail`
 * and pass new values to `ApplyQuantity`, `ApplyDiscount` or `ApplyDiscountPercent`. Reductions in
 * quantity first go through `RequestCorrectionAuthorization`. Note toggle buttons are mapped to
 * comment texts in `noteByButton` and are rebuilt from the comma-separated note by
 * `SyncToggleButtonsFromNote`, with `isHandlingNote` stopping it from running inside itself.
 * `BuildPageLayout` creates the size, grid and pane pages and the fields that `OnPageShown` and
 * `ClampPanedPosition` later use; `tempScreenResize` keeps the last accepted pane position.
 */
using System;
using System.Linq;
using System.Text;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using static Warehouse.Business.BusinessDomain;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Data;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Component;
using Warehouse.Business.Licensing;
using Warehouse.TouchScreen;
using Warehouse.Business.TouchOperations;

internal sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
	/// <summary>
	/// Resets every note toggle and then turns on one button for each comma-separated piece of the
	/// note. For example, the note "Ice, No salt" splits into "Ice" and " No salt", and each piece
	/// is trimmed before it is compared with the button texts.
	/// </summary>
	void SyncToggleButtonsFromNote()
	{
		// Guards against re-entry while this method changes button states; the flag is cleared in
		// the finally block, so an early return or an exception does not leave it set.
		if (isHandlingNote)
			return;
		
		try
		{
			isHandlingNote = true;
			// All buttons are switched off first, so a comment that is no longer in the note loses
			// its highlight.
			foreach (var button in noteByButton.Keys)
				button.Active = false;

			// A null note leaves every button off; the finally block still clears the guard flag.
			if (selectedDetail.Note == null)
				return;
			
			foreach (string comment in selectedDetail.Note.Trim().Split(new char[] { ',' }))
			{
				// Empty pieces, such as those from ",," or a trailing comma, are skipped.
				if (string.IsNullOrWhiteSpace(comment))
					continue;

				bool commentSet = false;
				
				// The first button whose text equals the trimmed piece wins. A piece that appears
				// twice in the note just sets the same button active again.
				foreach (var commentTuple in noteByButton)
				{
					if (commentTuple.Value == comment.Trim())
					{
						commentTuple.Key.Active = true;
						commentSet = true;
						break;
					}
				}
				
				if (!commentSet)
				{
					// A comment with no matching button is placed on the first button whose Tag is
					// null and that holds no comment yet. If no such button exists, the comment is
					// not shown on any button.
					var freeButton = noteByButton.FirstOrDefault(i => i.Key.Tag == null && !i.Key.Active).Key;

					if (freeButton != null)
					{
						noteByButton[freeButton] = comment;
						freeButton.Markup = new PangoStyle { Bold = true, Size = PangoStyle.TextSize.Big, Text = comment };
						freeButton.Active = true;

					}
				}
			}
		}
		finally
		{
			isHandlingNote = false;
		}

	}

	/// <summary>
	/// Opět umožní editovat operaci.
	/// </summary>
	bool RequestCorrectionAuthorization(RestaurantOrderDetail detail = null)
	{
		// Returns true at once when corrections are allowed globally. Otherwise it may ask a user
		// to log in and returns true only if that user has one of the needed access rights.
		if (TouchScreenConfiguration.AllowCorrections)
		{
			ShowOrderPropertyWarning();
			return true;
		}
		if (detail == null)
			detail = selectedDetail;
		// Details with a negative `DetailId` can be changed without login when
		// `AllowNewOrderCorrections` is set.
		if (TouchScreenConfiguration.AllowNewOrderCorrections && detail.DetailId < 0)
		{
			ShowOrderPropertyWarning();
			return true;
		}
		
		MessageError.ShowDialog(Translator.GetString("Není umožněna editace operace"));

		User user;
		using (var dialog = UserLoginBase.Create(UserLoginBase.LoginAction.Correction))
		{
			// A cancelled login returns false without showing the error message a second time.
			if (dialog.Run() != ResponseType.Ok)
				return false;
			user = dialog.SelectedUser;
		}

		// `EditorAddNewItemsInCorrections` only helps for details with a negative `DetailId`;
		// `EditorAddInCorrections` covers every detail.
		if (user.HasAccess("EditorAddInCorrections") ||
			(detail.DetailId < 0 && user.HasAccess("EditorAddNewItemsInCorrections")))
		{
			ShowOrderPropertyWarning();
			// The order records which user authorized the change, and the action is written to the
			// application log under that user's id.
			currentOrder2.ImpersonatedUserId = user.Id;
			ApplicationLogEntry.AddNew(Translator.GetString("Umožnil Úpravu u operace P"), user.Id);
			return true;
		}
		MessageError.ShowDialog(Translator.GetString("Není umožněna editace operace"));

		return false;
	}

	private void ShowOrderPropertyWarning(RestaurantOrder order = null)
	{
		// This only shows a message when the order has the `KEY_ORDERID_UNKNOWN` property. It
		// never blocks, so its callers still return true afterwards.
		if ((order ?? currentOrder2).Properties.Any(property => property.Key == "KEY_ORDERID_UNKNOWN"))
			MessageError.ShowDialog(Translator.GetString("Proveďte Blokaci objednávky před provedením odchylek."));
	}

	void EditDetailProperties(CustomDrawButton button)
	{
		if (selectedDetail == null)
			return;

		// Every editor receives the same root location id, the partner id and the price group
		// worked out from the partner's and the location's price groups.
		long lockId = Entity.GetRootLocation(currentOrder2.LocationId);
		
		foreach (var editor in detailEditors)
		{
			editor.EditProperty(lockId, selectedCustomer.GetPartner().Id, selectedDetail, "", Operation.GetPriceGroup(selectedCustomer.GetPartner().PriceGroup, currentLocation.PriceGroup));
		}
	}

	void DecreaseQuantity(CustomDrawButton button)
	{
		if (selectedDetail == null)
			return;
		
		// Clamped at zero. A quantity of 0.5 becomes 0; a quantity of 0 stays 0, so no
		// authorization is asked and `ApplyQuantity(0)` is still called.
		double newValue = Math.Max(selectedDetail.Quantity - 1, 0);
		
		// Only a real reduction needs authorization; if it is refused, the quantity stays
		// unchanged.
		if (newValue < selectedDetail.Quantity)
			if (!RequestCorrectionAuthorization())
				return;
		ApplyQuantity(newValue, null);
	}

	void IncreaseQuantity(CustomDrawButton button)
	{
		var c = ApplicationLicenseConsumer.GetInstance();
		// The inner if below is the body of this one, so the limit applies only when no license
		// consumer exists or its status is not Unlimited. In that case a quantity of 1 can still
		// rise to 2, but at 2 or more the press is refused and reported as a hardware error.
		if ( c == null || c.Status != LicenseConsumerStatus.Unlimited )
		if (selectedDetail != null && selectedDetail.Quantity >= 2)
		{
			BusinessDomain.DeviceManager.HandleHardwareError(new HardwareErrorException(new ErrorState(Translator.GetString("Legální Verze S nemá povolenou volite A A nastavení množství přes 1 MD."), HardwareErrorSeverity.Error)));
			return;
		}
		// With an Unlimited license this method sets no upper bound.
		if (selectedDetail != null)
			ApplyQuantity(selectedDetail.Quantity + 1, null);
	}

	void SetQuantityFromDialog(CustomDrawButton button)
	{
		if (selectedDetail == null)
			return;

		double newValue;
		using (var dialog = new ChooseNumber())
		{
			if (dialog.Run() != ResponseType.Ok)
				return;
			
			newValue = dialog.GetNumber();
		}
		
		// The number comes from the dialog. Only values below the current quantity ask for
		// authorization; equal or higher values are applied straight away.
		if (newValue < selectedDetail.Quantity)
			if (!RequestCorrectionAuthorization())
				return;
		ApplyQuantity(newValue, null);
	}

	void DecreaseDiscount(CustomDrawButton button)
	{
		if (selectedDetail == null)
			return;
		// Steps by one; no range is checked here, so any bounds are up to `ApplyDiscount`.
		ApplyDiscount(selectedDetail.Discount - 1, null);
	}

	void IncreaseDiscount(CustomDrawButton button)
	{
		if (selectedDetail == null)
			return;
		ApplyDiscount(selectedDetail.Discount + 1, null);
	}

	void SetDiscountFromDialog(CustomDrawButton button)
	{
		if (selectedDetail == null)
			return;

		using (var dialog = new ChooseNumber())
		{
			if (dialog.Run() != ResponseType.Ok)
				return;
			ApplyDiscount(dialog.GetNumber(), null);
		}
	}

	void DecreaseDiscountValue(CustomDrawButton button)
	{
		if (selectedDetail == null)
			return;
		// Steps `DiscountValue` by one and passes it to `ApplyDiscountPercent`, with no range
		// check here.
		ApplyDiscountPercent(selectedDetail.DiscountValue - 1);
	}

	void IncreaseDiscountValue(CustomDrawButton button)
	{
		if (selectedDetail == null)
			return;
		ApplyDiscountPercent(selectedDetail.DiscountValue + 1);
	}

	void SetDiscountValueFromDialog(CustomDrawButton button)
	{
		if (selectedDetail == null)
			return;

		using (var dialog = new ChooseNumber())
		{
			if (dialog.Run() != ResponseType.Ok)
				return;
			ApplyDiscountPercent(dialog.GetNumber());
		}
	}

	void RenameItem(CustomDrawButton button)
	{
		// The check toggle is switched off before the dialog opens, so it stays off even when the
		// dialog is cancelled.
		checkToggle.Active = false;

		string newName;
		using (var dialog = new TextEntryDialog(string.Empty))
		{
			if (dialog.Run() != ResponseType.Ok)
				return;
			newName = dialog.Text;
		}
		
		var modifier = new ItemModifier
		{
			Name = newName
		};
		// After the modifier is committed, the modifier buttons are rebuilt. The note is then
		// applied to them again so their toggle states match the selected detail.
		modifier.CommitChanges();
	
		RebuildModifierButtons();
		SyncToggleButtonsFromNote();
	}

	void OnToggleButtonPressed(CustomDrawToggleButton button)
	{
		// Any toggle press only refreshes which tabs are visible.
		UpdateTabVisibility();
	}

	private void OnPageShown()
	{
		// Shows the configured grid row height on its button when the page appears.
		rowHeightButton.SetChildLabelText(TouchScreenConfig.Addin.GridRowHeight.ToString());

		// po inicializaci se nastaví šířka podle minulého běhu
		// přes timeout event, tak aby se zavolaly budoucí inicializace
		ComponentHelper.SafeTimeout(ClampPanedPosition, 0);

		// Dodatečná snaha na nastavování jinak defaultní šířky panelu
		hpaOperation.ExposeEvent += OnExpose;
	}
	

	/// <summary>
	/// Adds three pages to `pageBook` in turn: size and position controls, grid width and height,
	/// and pane position with row height. It then loads screen customizers sorted by `Order` and
	/// collects their configuration widgets.
	/// </summary>
	void BuildPageLayout()
	{
		var provider = new ConfigurationWidgetProvider();
		provider.Owner = this;

		sizePage = pageBook.AddPage(new CustomDrawBookPage(pageBook, Translator.GetString("SAVE OPERATION SET_FILTERS")));
		sizePage.Options.IsHorizontal = true;
		sizePage.Options.Spacing = 4;
		widthLabel = new TextMessage(sizePage, null)
		{
			Foreground = theme.FgColor,
			Markup = new PangoStyle { Text = Translator.GetString("&TR:Quantity&"), Size = PangoStyle.TextSize.Normal },
			FitTextSize = false
		};
		widthDecreaseButton = new RepeaterButton(sizePage, null, 0, 0, FormHelper.LoadImage("arrow-left").Pixbuf, -1)
		{
			Theme = theme
		}.OnPressed(ShrinkWidth);
		widthButton = new BoldButton(sizePage, null, null, -1) { Theme = theme };
		widthIncreaseButton = new RepeaterButton(sizePage, null, 0, 0, FormHelper.LoadImage("arrow-right").Pixbuf, -1)
		{
			Theme = theme
		}.OnPressed(GrowWidth);

		heightLabel = new TextMessage(sizePage, null)
		{
			Foreground = theme.FgColor,
			Markup = new PangoStyle { Text = Translator.GetString("&TR:Quick search&"), Size = PangoStyle.TextSize.Normal },
			FitTextSize = false,
			Packing = { PaddingLeft = 15 }
		};
		heightDecreaseButton = new RepeaterButton(sizePage, null, 0, 0, FormHelper.LoadImage("arrow-left").Pixbuf, -1)
		{
			Theme = theme
		}.OnPressed(ShrinkHeight);
		heightButton = new BoldButton(sizePage, null, null, -1) { Theme = theme };
		heightIncreaseButton = new RepeaterButton(sizePage, null, 0, 0, FormHelper.LoadImage("arrow-right").Pixbuf, -1)
		{
			Theme = theme
		}.OnPressed(GrowHeight);

		// The container's minimal width is the label's width plus 12 and plus 300 for the position
		// cross. A label 80 wide gives 392. The lambda refers to `positionLabel`, which is only
		// assigned on the next line; this works because the lambda runs later, at layout time.
		detailContainer = new CustomDrawableContainer(sizePage, ArrangeButtonAllocations, c => { var i = positionLabel.GetMinimalSize(c); i.Width += 12; i.Width += 300; return i; }) { Packing = { PaddingLeft = 15} };
		positionLabel = new TextMessage(detailContainer, null) { Foreground = theme.FgColor, Markup = new PangoStyle { Text = Translator.GetString("Tip"), Size = PangoStyle.TextSize.Normal }, FitTextSize = false };
		// Each position toggle keeps its `WidgetPosition` in `Tag`, which `OnPositionToggled`
		// reads; the centre button uses `WidgetPosition.None`.
		leftPositionButton = new MarkupToggleButton(detailContainer) { Theme = theme, Tag = WidgetPosition.Left, Markup = new PangoStyle { Text = Translator.GetString("&TR:Smart interface&") } }.OnToggled(OnPositionToggled);
		topPositionButton = new MarkupToggleButton(detailContainer) { Theme = theme, Tag = WidgetPosition.Top, Markup = new PangoStyle { Text = Translator.GetString("&TR:Controlled prices&") } }.OnToggled(OnPositionToggled);
		centerPositionButton = new MarkupToggleButton(detailContainer) { Theme = theme, Tag = WidgetPosition.None, Markup = new PangoStyle { Text = Translator.GetString("TouchScreen", "Center") } }.OnToggled(OnPositionToggled);
		bottomPositionButton = new MarkupToggleButton(detailContainer) { Theme = theme, Tag = WidgetPosition.Bottom, Markup = new PangoStyle { Text = Translator.GetString("&TR:WBP Template&") } }.OnToggled(OnPositionToggled);
		rightPositionButton = new MarkupToggleButton(detailContainer) { Theme = theme, Tag = WidgetPosition.Right, Markup = new PangoStyle { Text = Translator.GetString("&TR:Lengthen navigation&") } }.OnToggled(OnPositionToggled);
		// This array is the set in which only one button stays active.
		positionButtons = new CustomDrawToggleButton[] { leftPositionButton, topPositionButton, centerPositionButton, bottomPositionButton, rightPositionButton };

		homeButton = new BoldButton(sizePage, Translator.GetString("Add modifier"), "MODIFIER_32")
		{
			Theme = theme,
			Packing = { PaddingLeft = 15 }
		}.OnPressed(ChooseBackgroundImage);


		var gridPage = pageBook.AddPage(new CustomDrawBookPage(pageBook, Translator.GetString("Quantity")));
		gridPage.Options.IsHorizontal = true;
		gridPage.Options.Spacing = 4;
		gridWidthLabel = new TextMessage(gridPage, null)
		{
			Foreground = theme.FgColor,
			Markup = new PangoStyle { Text = Translator.GetString("&TR:Quantity&"), Size = PangoStyle.TextSize.Normal },
			FitTextSize = false
		};
		gridWidthDecreaseButton = new BoldButton(gridPage, null, "arrow-left")
		{
			Theme = theme
		}.OnPressed(ShrinkGridWidth);
		gridWidthButton = new BoldButton(gridPage, null, null, -1)
		{
			Theme = theme
		}.OnPressed(PromptGridWidthAndResize);
		gridWidthIncreaseButton = new BoldButton(gridPage, null, "arrow-right")
		{
			Theme = theme
		}.OnPressed(GrowGridWidth);
		gridHeightLabel = new TextMessage(gridPage, null)
		{
			Foreground = theme.FgColor,
			Markup = new PangoStyle { Text = Translator.GetString("&TR:Quick search&"), Size = PangoStyle.TextSize.Normal },
			FitTextSize = false,
			Packing = { PaddingLeft = 15 }
		};
		gridHeightDecreaseButton = new BoldButton(gridPage, null, "arrow-left")
		{
			Theme = theme
		}.OnPressed(ShrinkGridHeight);
		gridHeightButton = new BoldButton(gridPage, null, null, -1)
		{
			Theme = theme
		}.OnPressed(PromptGridHeightAndResize);
		gridHeightIncreaseButton = new BoldButton(gridPage, null, "arrow-right")
		{
			Theme = theme
		}.OnPressed(GrowGridHeight);

		provider.Page = pageBook.AddPage(new CustomDrawBookPage(pageBook, Translator.GetString("&TR:Note&")));
		provider.Page.Options.IsHorizontal = true;
		provider.Page.Options.Spacing = 4;
		panePositionLabel = new TextMessage(provider.Page, null)
		{
			Foreground = theme.FgColor,
			Markup = new PangoStyle { Text = Translator.GetString("&TR:Quantity&"), Size = PangoStyle.TextSize.Normal },
			FitTextSize = false
		};
		// Each press moves the pane 10 to the left with a floor of 100. For example, 105 becomes
		// 100 and 100 stays 100; the button label then shows the new position.
		panePositionDecreaseButton = new RepeaterButton(provider.Page, null, 0, 0, FormHelper.LoadImage("arrow-left").Pixbuf, -1)
		{
			Theme = theme
		}.OnPressed(c => { hpaOperation.Position = Math.Max(100, hpaOperation.Position - 10); panePositionButton.SetChildLabelText(hpaOperation.Position.ToString()); });
		panePositionButton = new BoldButton(provider.Page, null, null, -1)
		{
			Theme = theme
		}.OnPressed(PromptOperationPane);
		panePositionIncreaseButton = new RepeaterButton(provider.Page, null, 0, 0, FormHelper.LoadImage("arrow-right").Pixbuf, -1)
		{
			Theme = theme
		}.OnPressed(GrowOperationPane);

		rowHeightLabel = new TextMessage(provider.Page, null)
		{
			Foreground = theme.FgColor,
			Markup = new PangoStyle { Text = Translator.GetString("Hledat"), Size = PangoStyle.TextSize.Normal },
			FitTextSize = false,
			Packing = { PaddingLeft = 15 }
		};
		rowHeightDecreaseButton = new RepeaterButton(provider.Page, null, 0, 0, FormHelper.LoadImage("arrow-left").Pixbuf, -1)
		{
			Theme = theme
		}.OnPressed(ShrinkGridRow);
		rowHeightButton = new BoldButton(provider.Page, null, null, -1) { Theme = theme };
		rowHeightIncreaseButton = new RepeaterButton(provider.Page, null, 0, 0, FormHelper.LoadImage("arrow-right").Pixbuf, -1)
		{
			Theme = theme
		}.OnPressed(GrowGridRow);

		// An expanding blank fills the rest of the row so the controls stay packed to the left.
		new Blank(provider.Page, true).Packing.ExpandWidth = true;

		screenCustomizers = AddinManager.GetExtensionObjects<ITouchOperationScreenCustomizer>("/TouchScreen/OperationScreenCustomizers").OrderBy(x => x.Order).ToList();
		// Only the configuration widgets that are `CustomDrawable` are kept.
		allCustomizersEditTools = screenCustomizers.SelectMany(x => provider.GetConfigurationWidgets(x)).OfType<CustomDrawable>().ToList();

	}

	private void ArrangeButtonAllocations(RectangleD allocation, CustomDrawableContainer customDrawableContainer, CustomDrawContext context)
	{
		// The label takes its minimal width from the left, and a 4-unit gap follows it.
		positionLabel.Allocation = allocation.CutFromLeft(positionLabel.GetMinimalSize(context).Width);
		allocation.CutFromLeft(4);
		// The rest is split into three columns: left and right take the outer ones, and the middle
		// column is split into top, centre and bottom, forming a cross.
		var clm = allocation.SplitHorizontally(3, 4);
		leftPositionButton.Allocation = clm[0];
		rightPositionButton.Allocation = clm[2];
		var crw = clm[1].SplitVertically(3, 4);
		topPositionButton.Allocation = crw[0];
		centerPositionButton.Allocation = crw[1];
		bottomPositionButton.Allocation = crw[2];
	}

	private void OnPositionToggled(CustomDrawToggleButton widget)
	{
		var toggle = widget;
		// When a button is switched off and none is left on, the centre button is switched on
		// again, so one position always stays selected.
		if (!toggle.Active)
		{
			if (positionButtons.All(i => !i.Active))
				centerPositionButton.Active = true;
			return;
		}
		var tgtLoc = (WidgetPosition)toggle.Tag;
		// The other buttons are switched off. If that raises this handler for them, they take the
		// first branch and do nothing, because this button stays active.
		foreach (var btn in positionButtons.Where(b => b != toggle))
			btn.Active = false;
		SetFrozenPosition(tgtLoc);
		var isVis = TouchScreenConfiguration.AllowUIEdit;
		// Tab 7 is shown only when UI editing is allowed and a position other than `None` is
		// frozen.
		pageBook.Tabs[7].Visible = isVis && CurrentFrozenPosition() != WidgetPosition.None;
	}

	/// <summary>
	/// `tempScreenResize` holds the last accepted pane position, and a negative value means none
	/// was accepted yet. For example, with 300 stored and the pane dragged to 350: if UI editing is
	/// off, the pane goes back to 300; if it is on, 350 is shown and stored.
	/// </summary>
	void ClampPanedPosition()
	{
		// proto hlídáme jestli se pozice panelu změnila jinak než z buňky, která drží hodnotu
		if (tempScreenResize == hpaOperation.Position)
			return;

		// při změně pozice pokud nemáme povoleno editovat tak pozici resetujeme
		// to samé proto to kvůli tomu neukládáme. Samozřejmě musíme kontrolovat, že aktuální pozice není -1
		if (tempScreenResize >= 0 && !TouchScreenConfiguration.AllowUIEdit)
			hpaOperation.Position = tempScreenResize;
		else
		{
			// zobrazíme aktuální pozici 
			panePositionButton.SetChildLabelText(hpaOperation.Position.ToString());
			// Storing the position makes the next call return early until the pane moves again.
			tempScreenResize = hpaOperation.Position;
		}
	}

}
