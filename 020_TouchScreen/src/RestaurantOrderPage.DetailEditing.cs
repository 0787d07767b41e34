/*
 * Handles editing of the selected restaurant order line on the touch screen: quantity, price,
 * discount, removal, scale weighing, and the detail panel with its combo buttons. LoadDetail swaps
 * the selected detail, moves the PropertyChanged subscription to it and replays the key property
 * names so OnDetailPropertyChanged fills every label. The Apply methods change
 * this.selectedDetail, or a passed detail, and forward quantity and discount to other lines
 * sharing its ComboId. Discount changes pass through AuthorizeDiscount first, which may cap the
 * value or ask another user to log in. RebuildComboButtons builds one header and one button panel
 * per combo set, and ToggleComboPanel shows them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.TouchScreen;
using Warehouse.Widgets.CustomDraw;

internal sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
    #region Private Methods

    #region Events

    /// <summary>
    /// Sets a rounded quantity on the given line, or on the selected line when none is passed, then
    /// rechecks stock. A combo line (ComboId not 0, ComboSetId not above 0) also pushes the same
    /// quantity to every other line with its ComboId. For example, quantity 2 on a line with
    /// ComboId 7 sets 2 on all other lines with ComboId 7.
    /// </summary>
    private void ApplyQuantity(double quantity, RestaurantOrderDetail detail = null)
    {
        if (detail == null)
        {
            detail = this.selectedDetail;
        }
        // Nothing is selected either, so there is no line to change.
        if (detail == null)
        {
            return;
        }

        bool quantityChanged = !Number.IsEqualTo(detail.Quantity, quantity);
        double originalQuantity = detail.Quantity;
        detail.Quantity = Quantity.Round(quantity);
        // Price rules only rerun when the quantity really changed.
        if (quantityChanged)
            detail.ApplyPriceRules(PriceRule.GetAll(), this.currentOrder2, this.selectedCustomer.GetPartner().PriceGroup, this.currentLocation.PriceGroup);

        this.CheckStockAvailability(detail);

        // Plain lines and lines belonging to a combo set (ComboSetId > 0) do not propagate
        // further.
        if (detail.ComboId == 0L || detail.ComboSetId > 0L)
        {
            return;
        }
        foreach (var relatedComboDetail in this.currentOrder2.Details.Where(x => x.ComboId == detail.ComboId && x != detail))
        {
            this.ApplyQuantity(quantity, relatedComboDetail);
        }
    }

    /// <summary>
    /// The third argument is true only when the add-in setting is on and the line's item may not be
    /// auto-produced.
    /// </summary>
    private void CheckStockAvailability(RestaurantOrderDetail detail)
    {
        detail.CheckForInsufficiency(this.currentOrder2, Entity.GetRootLocation(this.currentOrder2.LocationId),
            TouchScreenConfig.Addin.DisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction
                && !detail.CheckAutoProduceItemAllowed());
        // The header's secondary style is set to red after every check, whatever the check found.
        this.firstHeaderCell.GetSecondaryStyle().Color = Colors.Red;
    }

    /// <summary>
    /// Takes a VAT-inclusive price for the selected line and stores it converted by SetWithVAT.
    /// ManualSalePrice is set only when the price differs from the current OriginalPriceOutPlusVAT.
    /// </summary>
    private void SetOriginalPriceWithVat(double price)
    {
        if (!Number.IsEqualTo(this.selectedDetail.OriginalPriceOutPlusVAT, price))
        {
            this.selectedDetail.ManualSalePrice = true;
        }

        this.selectedDetail.OriginalPriceOut = selectedDetail.SetWithVAT(price);
    }

    /// <summary>
    /// Applies a discount after AuthorizeDiscount has approved it, and possibly lowered it, through
    /// the ref parameter. Combo lines pass the approved value on to the other lines with the same
    /// ComboId, as ApplyQuantity does.
    /// </summary>
    private void ApplyDiscount(double discount, RestaurantOrderDetail detail = null)
    {
        if (detail == null)
        {
            detail = this.selectedDetail;
        }

        if (!this.AuthorizeDiscount(ref discount))
        {
            return;
        }

        // Only a real change marks the discount as manual, so re-entering the same value leaves
        // the flag untouched.
        if (!Number.IsEqualTo(detail.Discount, discount))
        {
            detail.ManualDiscount = true;
        }

        detail.SetDiscount(discount);

        if (detail.ComboId == 0L || detail.ComboSetId > 0L)
        {
            return;
        }
        foreach (var relatedComboDetail in this.currentOrder2.Details.Where(x => x.ComboId == detail.ComboId && x != detail))
        {
            this.ApplyDiscount(discount, relatedComboDetail);
        }
    }

    /// <summary>
    /// Turns an entered price into a discount percent with CalculateDiscountPercent, then
    /// authorizes and applies it to the selected line.
    /// </summary>
    private void ApplyDiscountPercent(double price)
    {
        double discount = this.selectedDetail.CalculateDiscountPercent(price);
        if (!this.AuthorizeDiscount(ref discount))
        {
            return;
        }

        double oldDiscount = this.selectedDetail.Discount;
        this.selectedDetail.SetDiscount(discount);
        // ManualDiscount is set only when SetDiscount actually changed the stored discount.
        if (Number.IsEqualTo(this.selectedDetail.Discount, oldDiscount))
        {
            return;
        }

        this.selectedDetail.ManualDiscount = true;
    }

    /// <summary>
    /// Виждаме дали не е отторизирано накладно превишение в отстъпката
    /// </summary>
    /// <param name="discount">The discount.</param>
    /// <returns>Return true if discount allowed</returns>
    private bool AuthorizeDiscount(ref double discount)
    {
        // Limits are compared on the absolute value, so negative discounts are checked against the
        // same limits as positive ones.
        double absDiscount = Math.Abs(discount);

        // The limit comes from GetMaxDiscount for the selected line, even when ApplyDiscount
        // passes in another line.
        double maxDiscount = this.currentOrder2.GetMaxDiscount(this.selectedDetail);

        //Вижадаме дали сложената отстъпка не е по - голяма от допустимата
        if (absDiscount > maxDiscount)
        {
            // Any answer other than Yes rejects the discount. On Yes the value is capped to the
            // limit with its sign kept. For example, -30 with a limit of 20 becomes -20.
            if (Message.ShowDialog(
                Translator.GetString("ТекущотОсъществяваноторазходнопревишавицената\r\nнадефиниранатаотстъпкавразмерна{0}."),
                null, Translator.GetString("YouWanttoconfirmit?"), "orderwithhighdiscount", MessageButtons.YesNo) != Gtk.ResponseType.Yes)
            {
                return false;
            }

            discount = maxDiscount * Math.Sign(discount);
            absDiscount = Math.Abs(discount);
        }

        //Виждаме дали сложената отстъпка не е по - голяма от максимално допустимата от потребителя
        if (absDiscount <= BusinessDomain.LoggedInUser.MaxAllowedDiscount)
        {
            // Clears any order property warning once the discount is accepted.
            this.ShowOrderPropertyWarning(null);
            return true;
        }

        MessageError.ShowDialog(
            Translator.GetString("ОтстъпкатанеедопустимазатозиПотребител"),
            ErrorSeverity.Warning);

        // The current user's limit is too low, so another user must log in with discount rights.
        // The check below uses that user's limit, and the log entry is written under that user's
        // Id.
        User user;
        //Сменяме потребителя след като вече е ясно че ще ни трябва отстъпка що е по голяма.
        using (var login = UserLoginBase.Create(UserLoginBase.LoginAction.Discount))
        {
            // A cancelled login rejects the discount.
            if (login.Run() != Gtk.ResponseType.Ok)
            {
                return false;
            }

            user = login.SelectedUser;
        }

        // For example, a discount of 20 needs the logged-in user's MaxAllowedDiscount to be at
        // least 20.
        if (absDiscount > user.MaxAllowedDiscount)
        {
            MessageError.ShowDialog(
                Translator.GetString("ОтстъпкатанеедопустимазатозиПотребител"),
                ErrorSeverity.Warning);

            return false;
        }

        this.ShowOrderPropertyWarning(null);
        ApplicationLogEntry.AddNew(string.Format(Translator.GetString(
            "Forproductwasgivendiscountofprice{0}."),
            Percent.ToString(discount)), user.Id);
        return true;
    }

    /// <summary>
    /// Removing a line with a positive quantity first needs correction authorization. The quantity
    /// is always set to 0, which also zeroes its combo siblings. A line already stored (DetailId
    /// &gt; 0) stays in the order with zero quantity and the view does not change. Only unsaved
    /// lines are actually removed.
    /// </summary>
    private void RemoveSelectedDetail(CustomDrawButton button)
    {
        if (this.selectedDetail.Quantity > 0 && !this.RequestCorrectionAuthorization(null))
        {
            return;
        }

        this.ApplyQuantity(0);
        if (this.selectedDetail.DetailId > 0L)
        {
            return;
        }
        if (this.selectedDetail.ItemId < 0L)
        {
            this.codeBuffer.Clear();
        }

        // ComboId is read before LoadDetail(null) clears selectedDetail.
        long comboId = this.selectedDetail.ComboId;
        this.LoadDetail(null);
        if (comboId > 0L)
        {
            // Iterates backwards so removing a line does not shift the indexes that are still to
            // be visited.
            for (int index = this.currentOrder2.Details.Count - 1; index >= 0; index--)
            {
                if (this.currentOrder2.Details[index].ComboId == comboId)
                {
                    this.currentOrder2.RemoveDetail(index, true);
                }
            }
        }
        else
        {
            // Non-combo lines are removed by the row index of the first selected row in orderList.
            this.currentOrder2.RemoveDetail(this.orderList.Selection[0], true);
        }

        // The selection is cleared so no stale row index remains once the order list is shown
        // again.
        this.orderList.Selection.Clear();
        this.SwitchView(OrderStage.OrderList);
    }

    /// <summary>
    /// Reads a weight from the electronic scale, passing the line's PriceOut, and applies it as the
    /// quantity.
    /// </summary>
    private void ReadWeightFromScale(CustomDrawButton button)
    {
        double quantity = 0;
        HardwareErrorResponse response = default(HardwareErrorResponse);
        // Retry is reset on each pass, so a successful read ends the loop. A hardware error
        // repeats it only while the error handler asks to retry, otherwise the method leaves the
        // quantity unchanged.
        do
        {
            response.Retry = false;
            try
            {
                quantity = BusinessDomain.DeviceManager.GetWeightFromElectronicScale(
                    this.selectedDetail.PriceOut);

            }
            catch (HardwareErrorException error)
            {
                response = BusinessDomain.DeviceManager.HandleHardwareError(error);
                if (!response.Retry)
                {
                    return;
                }
            }
        }
        while (response.Retry);

        // Users with the Quicksale_Change_Quantity right may apply any reading. Other users may
        // apply only a weight above 0, and a zero reading shows a warning instead.
        if (BusinessDomain.RestrictionTree.HasAccess(App.Operators.Quicksale_Change_Quantity) || quantity > 0)
        {
            this.ApplyQuantity(quantity);
            return;
        }

        MessageError.ShowDialog(
            Translator.GetString("Тегленето100грмясо50грeбакалнпапукаамакартоф"), ErrorSeverity.Warning);
    }

    #endregion
    #region Panels

    /// <summary>
    /// Makes the given line the selected one and fills the detail panel from it. Passing null only
    /// unsubscribes from the previous line and clears the selection.
    /// </summary>
    private void LoadDetail(RestaurantOrderDetail detail)
    {
        if (this.selectedDetail != null)
        {
            // Unsubscribes from the old line so its later changes no longer update the panel.
            this.selectedDetail.PropertyChanged -= this.OnDetailPropertyChanged;
        }
        this.selectedDetail = detail;

        if (this.selectedDetail == null)
        {
            return;
        }

        var item = Item.Cache.GetById(detail.ItemId);
        // An item missing from the cache, or one with add-on units, shows the add-on unit label
        // instead of the name labels and turns the note toggle off.
        if (item == null || item.HasAddonUnitItems)
        {
            this.nameLabel.Visible = false;
            this.nameValueLabel.Visible = false;
            this.addonUnitNameLabel.Visible = true;
            this.cardToggle.Active = false;
        }
        else
        {
            this.nameLabel.Visible = true;
            this.nameValueLabel.Visible = true;
            this.addonUnitNameLabel.Visible = false;
        }

        this.cardToggle.Visible = BusinessDomain.RestrictionTree.HasAccess(App.Operators.Quicksale_Change_Quantity);

        // Combo items show their name on cashToggle. If cashToggle is already active, the combo
        // panel is refreshed directly; otherwise cashToggle is switched on.
        if (item != null && item.IsComboItem)
        {
            this.simpleItemLabel.Visible = false;
            this.cashToggle.Markup = new PangoStyle { Text = this.selectedDetail.ItemName, Bold = true , Size = PangoStyle.TextSize.Regular };
            this.cashToggle.Visible = true;
            this.cardToggle.Active = false;

            if (this.cashToggle.Active)
            {
                this.ToggleComboPanel(null);
            }
            else
            {
                this.cashToggle.Active = true;
            }
        }
        else
        {
            this.simpleItemLabel.Markup = new PangoStyle { Text = this.selectedDetail.ItemName, Bold = true , Size = PangoStyle.TextSize.Regular };
            this.simpleItemLabel.Visible = true;
            this.cashToggle.Visible = false;
            this.cashToggle.Active = false;

            // A line of a combo set in an order with a child location opens the note panel. The
            // toggle is switched off when the user cannot see it.
            if (this.selectedDetail.ComboSetId > 0L && this.currentOrder2.ChildLocationId > 0L)
            {
                this.cardToggle.Active = true;
            }
            else if (!this.cardToggle.Visible)
            {
                this.cardToggle.Active = false;
            }
        }

        // Replays each displayed property through the handler so all labels show the new line's
        // values at once.
        this.selectedDetail.PropertyChanged += this.OnDetailPropertyChanged;
        this.OnDetailPropertyChanged(this.selectedDetail, new PropertyChangedEventArgs("Quantity"));
        this.OnDetailPropertyChanged(this.selectedDetail, new PropertyChangedEventArgs("MUnitName"));
        this.OnDetailPropertyChanged(this.selectedDetail, new PropertyChangedEventArgs("PriceOut"));
        this.OnDetailPropertyChanged(this.selectedDetail, new PropertyChangedEventArgs("Discount"));
        this.OnDetailPropertyChanged(this.selectedDetail, new PropertyChangedEventArgs("DiscountValue"));
        this.OnDetailPropertyChanged(this.selectedDetail, new PropertyChangedEventArgs("VatGroupId"));
        this.OnDetailPropertyChanged(this.selectedDetail, new PropertyChangedEventArgs("Note"));

        // A line with ItemId -1 gets its buttons disabled, and focus returns to the order list.
        this.UpdateButtonStates(this.selectedDetail.ItemId != -1L);
        this.CheckStockAvailability(this.selectedDetail);

        if (this.selectedDetail.ItemId == -1L)
        {
            this.orderList.GrabFocus();
        }
    }

    /// <summary>
    /// Updates one panel label per property name, always reading from this.selectedDetail rather
    /// than sender. Names not listed here are ignored.
    /// </summary>
    private void OnDetailPropertyChanged(object sender, PropertyChangedEventArgs arg)
    {
        switch (arg.PropertyName)
        {
            case "Quantity":
                this.firstHeaderCell.GetSecondaryStyle().SetText(Quantity.ToString(this.selectedDetail.Quantity));

                break;
            case "MUnitName":
                // Writes the unit to whichever label LoadDetail made visible for this item.
                if (this.nameValueLabel.Visible)
                {
                    this.nameValueLabel.SetText(this.selectedDetail.MUnitName);
                }
                else
                {
                    this.addonUnitNameLabel.GetSecondaryStyle().SetText(this.selectedDetail.MUnitName);
                }

                break;
            case "Discount":
                this.discountHeaderCell.GetSecondaryStyle().SetText(Percent.ToString(this.selectedDetail.Discount));

                break;
            case "DiscountValue":
                this.discountValueLabel.GetSecondaryStyle().SetText(Currency.ToString(this.selectedDetail.DiscountValue));

                break;
            case "PriceOut":
                // Both branches show OriginalPriceOutPlusVAT. CanChangePriceFromQuickSale only
                // chooses incrementLabel or the phone label pair.
                if (this.selectedDetail.CanChangePriceFromQuickSale())
                {
                    this.phoneLabel.Visible = false;
                    this.phoneValueLabel.Visible = false;
                    this.incrementLabel.Visible = true;
                    this.incrementLabel.GetSecondaryStyle().SetText(Currency.ToString(this.selectedDetail.OriginalPriceOutPlusVAT));
                }
                else
                {
                    this.phoneLabel.Visible = true;
                    this.phoneValueLabel.Visible = true;
                    this.incrementLabel.Visible = false;
                    this.phoneValueLabel.SetText(Currency.ToString(this.selectedDetail.OriginalPriceOutPlusVAT));
                }

                break;
            case "Note":
                // A null or whitespace-only note shows the italic placeholder text instead.
                this.cardToggle.Markup = new PangoStyle(string.Format(
                    "ЗаАртикула{0}добавиПобройку{1}",
                    new PangoStyle { Size = PangoStyle.TextSize.Small , Text = Translator.GetString("Note") },
                    (this.selectedDetail.Note != null && this.selectedDetail.Note.Trim().Length > 0)
                    ? new PangoStyle { Bold = true, Size = PangoStyle.TextSize.Small , Text = this.selectedDetail.Note }
                    : new PangoStyle { Italic = true, Size = PangoStyle.TextSize.Small , Text = Translator.GetString("ClickheretoEnterCommentonOrderHeader") }), true);

                // When the note panel is open, the modifier buttons are rebuilt only if lastItemId
                // differs from the line's item, then resynced from the note.
                if (this.cardToggle.Active)
                {
                    if (this.lastItemId != this.selectedDetail.ItemId)
                    {
                        this.RebuildModifierButtons();
                    }

                    this.SyncToggleButtonsFromNote();
                }

                break;
        }
    }

    /// <summary>
    /// Swaps between the combo button panel (cashToggle active) and comboSelectionTable. Buttons
    /// are rebuilt only when loadedComboId does not match the line's ComboId.
    /// </summary>
    private void ToggleComboPanel(CustomDrawToggleButton button)
    {
        this.UpdateTabVisibility();
        if (!this.cashToggle.Active)
        {
            this.comboPanel.Visible = false;
            this.comboOverflowPanel.Visible = false;
            this.comboSelectionTable.Visible = true;
            return;
        }

        if (this.loadedComboId != this.selectedDetail.ComboId)
        {
            this.RebuildComboButtons();
        }

        this.SyncButtonStates();

        this.comboPanel.Visible = true;
        this.comboOverflowPanel.Visible = false;
        this.comboSelectionTable.Visible = false;
    }

    /// <summary>
    /// Clears the old groups and drawables, then adds one group per combo set holding the set, its
    /// ingredient items and an empty button list.
    /// </summary>
    private void RebuildComboButtons()
    {
        this.comboGroups.Clear();
        this.comboContainer.DisposeDrawables();

        foreach (ItemsTag set in this.selectedDetail.GetAllComboSets())
        {
            List<Item> items = this.selectedDetail.GetComboIngredients(set.Id);
            this.comboGroups.Add(new ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>>(
                set, items,
                new List<CustomDrawToggleButton>()));
        }

        // The price group is worked out once from the partner and location price groups and is
        // reused for every button.
        var priceGroup = Operation.GetPriceGroup(this.selectedCustomer.GetPartner().PriceGroup, this.currentLocation.PriceGroup);
        for (int i = 0; i < this.comboGroups.Count; i++)
        {
            var combo = this.comboGroups[i];

            // Each set gets a horizontal header row with its name and a divider, followed by an
            // overflow panel holding its buttons.
            var container = new CustomDrawableContainer(this.comboContainer)
            {
                Options =
                {
                    IsHorizontal = true,
                    Spacing = 4
                },
                Packing =
                {
                    PaddingVertical = 10
                }
            };

            new CustomDrawLabel(container)
            {
                Text = combo.Value1.Name,
                FitTextSize = false,
                Theme = this.messageTheme
            };

            new CustomDrawDivider(container)
            {
                IsHorizontal = true,
                Packing =
                {
                    ExpandWidth = true,
                    PaddingVertical = 20
                },
                Theme = this.buttonTheme
            };

            var set = new CustomDrawOverflowPanel(this.comboContainer)
            {
                Options =
                {
                    Spacing = 5
                }
            };


            foreach (Item item in combo.Value2)
            {
                var buttonText = item.Name;
                // The price is added to the button text only when it is above 0, so free
                // ingredients show just their name.
                double price = item.GetPriceGroupPrice(priceGroup, true, this.selectedCustomer.GetPartner().Id, this.currentLocation.Id);
                if (price > 0)
                {
                    buttonText += " - " + Currency.ToString(price);
                }

                //Този бутон е за комбо артикулите
                var button = new CustomDrawToggleButton(set)
                {
                    Markup = new PangoStyle { Bold = true, Size = PangoStyle.TextSize.XSmall, Text = buttonText },
                    Theme = this.buttonTheme,
                    Tag = this.selectedDetail.ComboId
                };
                // Buttons are stored in Value3 of the group at index i, keeping the same order as
                // the items in Value2.
                button.Toggled += this.HandleButtonToggled;
                this.comboGroups[i].Value3.Add(button);
            }
        }

        this.loadedComboId = this.selectedDetail.ItemId;
    }

    #endregion
    #endregion
}
