/*
 * Overlays the screen with a panel that lists an order's lines and lets the user open one line in
 * an editor, change or remove it, and then confirm or cancel. LoadOrder binds the order session,
 * which every later list reload and edit reads. The detailVisible flag switches between list mode
 * and detail mode; in detail mode the pay button becomes a back-to-list button and the confirm
 * button is disabled. Showing the dialog always resets to list mode, and hiding it raises the
 * hidden handlers. The confirm and cancel handlers are raised only after the dialog has hidden
 * itself. Layout is recomputed lazily at draw time, using separate portrait and landscape
 * proportions scaled from a reference resolution.
 */
using System;
using Cairo;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Themes;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Gdk;
using Gtk;
using Warehouse.TouchScreen.Kiosk;

sealed class OrderDetailsDialog : LayoutDialogBase
{
    /// <summary>
    /// Kiosk settings that supply the themes, the list font size and the screen mode used for the
    /// background opacity.
    /// </summary>
    readonly KioskSettings saleScreen;
    /// <summary>
    /// Only the RGB channels are used; OnDraw paints the whole allocation with this color at a
    /// fixed alpha of 0.9 behind the panel.
    /// </summary>
    readonly Cairo.Color colorFilter;
    readonly RoundedBackground background;
    readonly RoundedMessage messageTitle;

    readonly OrderListView saleItemsListView;
    readonly OrderDetailEditor saleItemsDetailView;
    readonly TextMessage labelPrice;

    readonly CustomDrawButton butonBack;
    readonly CustomDrawButton butonPay;

    /// <summary>
    /// Null until LoadOrder is called; row activation returns early while it is still null.
    /// </summary>
    OrderSession restaurantOrder;
    /// <summary>
    /// True while the editor replaces the list; ButtonPay_OnPressed reads it to decide between
    /// returning to the list and cancelling.
    /// </summary>
    bool detailVisible;

    /// <summary>
    /// Caption of the pay button in list mode, kept so it can be restored after detail mode swaps
    /// in the back-to-list caption.
    /// </summary>
    string buttonPayTextBeforeDetail;

    /// <summary>
    /// Backing field for the overridden Visible, so that hiding and showing apply their side
    /// effects only on a real change.
    /// </summary>
    bool visible;

    /// <summary>
    /// Raised after the confirm button hides the dialog.
    /// </summary>
    EventHandler onContinue;
    /// <summary>
    /// Raised after the dialog hides through the pay button in list mode, or after the last order
    /// line has been removed.
    /// </summary>
    EventHandler onCancel;
    /// <summary>
    /// Raised on every transition to hidden, so it fires before onContinue or onCancel, because
    /// those paths set Visible to false first.
    /// </summary>
    EventHandler onDispose;
    /// <summary>
    /// Raised whenever the order's lines were reloaded after a change, so listeners can refresh
    /// totals shown elsewhere.
    /// </summary>
    EventHandler raiseEventRefresh;

    public OrderDetailsDialog(
        LayoutBase container,
        KioskSettings saleScreen,
        Cairo.Color colorFilter)
        : base(container)
    {
        this.saleScreen = saleScreen;
        this.colorFilter = colorFilter;

        // One message theme is shared by the background panel, the title and the price label
        // colors.
        MessageTheme theme = saleScreen.GetMessageTheme();

        this.background = new RoundedBackground(this)
        {
            Color = theme.PanelBgColor,
        };

        this.messageTitle = new RoundedMessage(this)
        {
            Type = RoundedMessage.MessageType.Info,
            Theme = theme,
        };

        this.saleItemsListView = new OrderListView(this, saleScreen.FontSize)
        {
            Theme = saleScreen.GetOrderListTheme(),
        };
        // Activating a row is the only way into detail mode.
        this.saleItemsListView.RowActivated += SaleItemsListView_RowActivated;

        this.saleItemsDetailView = new OrderDetailEditor(this, saleScreen)
        {
            Visible = false,
        };
        // Quantity and modifier changes use the same handler, which reloads the list and passes
        // the edited detail to LoadSale.
        this.saleItemsDetailView.AddQuantityChanged(this.saleItemsDetailView_OnDetailChanged);
        this.saleItemsDetailView.AddModifiersChanged(this.saleItemsDetailView_OnDetailChanged);
        this.saleItemsDetailView.AddItemCleared(this.saleItemsDetailView_OnApplyFunctionRemove);
        // When the editor needs a selection, the list is reloaded from the order, listeners are
        // told the lines changed, and the dialog returns to list mode.
        this.saleItemsDetailView.AddSelectionRequired(
            delegate
            {
                this.saleItemsListView.LoadSale(this.restaurantOrder.GetOrder().Details, null, this.restaurantOrder.GetLanguage());
                if (this.raiseEventRefresh != null)
                {
                    this.raiseEventRefresh(this, EventArgs.Empty);
                }
                this.RestoreBehaviorToShowDetails();
            });

        this.labelPrice = new TextMessage(this, null)
        {
            Foreground = theme.PanelFgColor,
            HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Center,

            Markup =
            {
                Bold = true,
            },
        };

        // Despite its name, this is the confirm button: SetConfirmText sets its caption, and
        // pressing it raises onContinue.
        this.butonBack = new CustomDrawButton(this, null, null)
        {
            Theme = ButtonThemeMainAction.Instance,
        };
        this.butonBack.OnPressed(ButtonAccept_OnPressed);

        // In list mode this button cancels; in detail mode its caption switches to the
        // back-to-list caption and it returns to the list.
        this.butonPay = new CustomDrawButton(this, null, null)
        {
            Theme = saleScreen.GetSubActionButtonTheme(),
        };
        this.butonPay.OnPressed(ButtonPay_OnPressed);
    }

    public override bool Visible
    {
        get
        {
            return this.visible;
        }

        set
        {
            // The early return keeps onDispose from firing twice and stops a repeated show from
            // resetting the layout state.
            if (this.visible == value)
            {
                return;
            }

            this.visible = value;
            this.messageTitle.Visible = value;
            this.labelPrice.Visible = value;
            this.OnVisibilityChanged(value);

            if (value)
            {
                // Showing always starts in list mode with confirm enabled and the saved pay
                // caption restored, so a dialog hidden while editing reopens on the list.
                this.detailVisible = false;
                this.saleItemsListView.Visible = true;
                this.saleItemsDetailView.Visible = false;
                this.butonPay.Text = this.buttonPayTextBeforeDetail;
                this.butonBack.Sensitive = true;
                this.butonBack.Visible = true;
                this.butonPay.Visible = true;
                // The panel is fully opaque in dark mode and 0.8 opaque otherwise.
                this.background.Alpha = this.saleScreen.Mode == ScreenMode.Dark ? 1 : 0.8;
            }
            else
            {
                this.saleItemsListView.Visible = false;
                this.saleItemsDetailView.Visible = false;
                this.butonBack.Visible = false;
                this.butonPay.Visible = false;

                if (this.onDispose != null)
                {
                    this.onDispose(this, EventArgs.Empty);
                }
            }

            this.QueueDrawIdle();
        }
    }
    public void SetMessageText(string title)
    {
        this.messageTitle.Text = title;
    }

    public void SetConfirmText(string buttonText)
    {
        this.butonBack.Text = buttonText;
    }


    /// <summary>
    /// Storing the caption is required because showing the dialog and leaving detail mode both
    /// reset the button from this saved value, not from its current text.
    /// </summary>
    public void SetBackText(string buttonText)
    {
        this.buttonPayTextBeforeDetail = buttonText;
        this.butonPay.Text = buttonText;
    }

    public void AddConfirmedHandler(EventHandler action)
    {
        this.onContinue += action;
    }
    public void RemoveConfirmedHandler(EventHandler action)
    {
        this.onContinue -= action;
    }

    public void AddCancelledHandler(EventHandler action)
    {
        this.onCancel += action;
    }
    public void RemoveCancelledHandler(EventHandler action)
    {
        this.onCancel -= action;
    }

    public void AddHiddenHandler(EventHandler action)
    {
        this.onDispose += action;
    }
    public void RemoveHiddenHandler(EventHandler action)
    {
        this.onDispose -= action;
    }

    public void AddItemsChangedHandler(EventHandler action)
    {
        this.raiseEventRefresh += action;
    }
    public void RemoveItemsChangedHandler(EventHandler action)
    {
        this.raiseEventRefresh -= action;
    }

    /// <summary>
    /// Sets the bold, centered label placed just above the two buttons.
    /// </summary>
    public void SetHeaderText(string message)
    {
        this.labelPrice.Text = message;
    }

    public void SetFontSize(int fontSize)
    {
        this.saleItemsListView.FontSize = fontSize;
    }

    /// <summary>
    /// Must run before any row activation or editor callback, because those read restaurantOrder;
    /// calling it again rebinds the dialog to a different session.
    /// </summary>
    public void LoadOrder(OrderSession sale)
    {
        this.restaurantOrder = sale;
        this.saleItemsListView.LoadSale(this.restaurantOrder.GetOrder().Details, null, this.restaurantOrder.GetLanguage());
    }

    void SaleItemsListView_RowActivated(object o, ButtonPressEventArgs args)
    {
        // Nothing happens without a focused row or a loaded order. The cast below requires the
        // row's detail to be a RestaurantOrderDetail.
        OrderListViewItem item = this.saleItemsListView.FocusedItem;
        if (item == null || this.restaurantOrder == null)
        {
            return;
        }

        this.detailVisible = true;
        this.saleItemsListView.Visible = false;
        this.saleItemsDetailView.Bind(this.restaurantOrder, (RestaurantOrderDetail)item.Detail);
        this.saleItemsDetailView.Visible = true;


        // The back-to-list caption is translated in the order's language, not the interface
        // language, matching the language passed to LoadSale.
        using (new TranslationContext(this.restaurantOrder.GetLanguage()))
        {
            this.butonPay.Text = Translator.GetString(TranslatableStrings.BackToList);
        }

        // Confirm stays disabled while a line is being edited and is re-enabled by
        // RestoreBehaviorToShowDetails.
        this.butonBack.Sensitive = false;

        this.QueueRecalculateWindowSizes();
        this.QueueDrawIdle();
    }

    /// <summary>
    /// Returns from detail mode to list mode. Confirm is re-enabled only if the order still has
    /// lines, e.g. it stays disabled when the count is 0.
    /// </summary>
    void RestoreBehaviorToShowDetails()
    {
        this.detailVisible = false;
        this.saleItemsDetailView.Visible = false;
        this.saleItemsListView.Visible = true;

        this.butonPay.Text = this.buttonPayTextBeforeDetail;
        this.butonBack.Sensitive = this.restaurantOrder.GetOrder().Details.Count > 0;

        this.QueueRecalculateWindowSizes();
        this.QueueDrawIdle();
    }

    void ButtonPay_OnPressed(CustomDrawButton button)
    {
        // The same button means "back to list" while editing and "cancel" otherwise; in the cancel
        // path, hiding first also raises the hidden handlers.
        if (this.detailVisible)
        {
            this.RestoreBehaviorToShowDetails();
        }
        else
        {
            this.Visible = false;
            this.onCancel?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Removes the line at the list's focused row. The range check means a focus of -1 or an index
    /// past the end removes nothing, but the list is still reloaded and listeners notified.
    /// </summary>
    void saleItemsDetailView_OnApplyFunctionRemove(object o, System.EventArgs args)
    {
        RestaurantOrder sale = this.restaurantOrder.GetOrder();
        Int32 saleDetailIndex = this.saleItemsListView.FocusedRow;
        if (saleDetailIndex >= 0 && saleDetailIndex < sale.Details.Count)
        {
            sale.RemoveDetail(saleDetailIndex, true);
        }

        this.saleItemsListView.LoadSale(sale.Details, null, this.restaurantOrder.GetLanguage());
        if (this.raiseEventRefresh != null)
        {
            this.raiseEventRefresh(this, EventArgs.Empty);
        }

        // Removing the last line closes the dialog as a cancel; otherwise, e.g. 3 lines with row 1
        // removed leaves 2 lines and returns to the list with confirm enabled.
        if (sale.Details.Count == 0)
        {
            this.Visible = false;
            this.onCancel?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            this.RestoreBehaviorToShowDetails();
        }
    }

    /// <summary>
    /// Redraw is enough here, because editing a line does not change the layout or leave detail
    /// mode.
    /// </summary>
    void saleItemsDetailView_OnDetailChanged(object o, System.EventArgs args)
    {
        this.saleItemsListView.LoadSale(this.restaurantOrder.GetOrder().Details, this.saleItemsDetailView.GetOrderDetail(), this.restaurantOrder.GetLanguage());
        if (this.raiseEventRefresh != null)
        {
            this.raiseEventRefresh(this, EventArgs.Empty);
        }
        this.QueueDrawIdle();
    }

    protected override void RecalculateWindowSizes(CustomDrawContext cr)
    {
        // The flag is cleared so OnDraw does not recompute the layout on every frame until a new
        // recalculation is queued.
        this.recalculateWindowSizesRequested = false;

        if (this.Allocation.IsPortrait)
        {
            this.RecalculatePortraitSize();
        }
        else
        {
            this.RecalculateLandscapeSize();
        }
    }

    /// <summary>
    /// Proportions are written against a 1024x768 reference. At that size the horizontal shrink is
    /// 256 + 45 = 301 and the vertical shrink is 80; the content area is then shrunk by a further
    /// 28 and 22.
    /// </summary>
    void RecalculateLandscapeSize()
    {
        RectangleD full = this.Allocation;

        RectangleD area = full;
        area.Inflate(-(full.Width / 4) - (full.Width * 45 / 1024), -(full.Height * 80 / 768));        //calc for 1024x768

        this.background.Allocation = area;

        area.Inflate(-(full.Width * 28 / 1024), -(full.Height * 22 / 768)); //calc for 1024x768

        // Cutting from the bottom stacks, upward: confirm, a 10-unit gap, pay, a 10-unit gap, then
        // the price label; the title is then cut from the top.
        this.butonBack.Allocation = area.CutFromBottom(full.Height * 72 / 768);
        area.CutFromBottom(10);
        this.butonPay.Allocation = area.CutFromBottom(full.Height * 72 / 768);
        area.CutFromBottom(10);

        this.AssignAreaForPrice(ref area, full.Height, 768);

        this.messageTitle.Allocation = area.CutFromTop(full.Height * 60 / 768);
        area.CutFromTop(10);
        // The list and the editor share one rectangle, because only one of them is visible at a
        // time.
        this.saleItemsListView.Allocation = area;
        this.saleItemsDetailView.Allocation = area;
    }

    /// <summary>
    /// Portrait proportions use a 768x1024 reference: a 40-unit horizontal inset and 100-unit top
    /// and bottom margins, e.g. at 1024 high the panel spans Y 100 to 924.
    /// </summary>
    void RecalculatePortraitSize()
    {
        RectangleD full = this.Allocation;

        RectangleD area = full;
        area.Inflate(-(full.Width * 40 / 768), 0);      //calc for 768 x 1024
        double topRest = full.Height * 100 / 1024;      //calc for 768 x 1024
        double bottomRest = full.Height * 100 / 1024;   //calc for 768 x 1024
        area.Y += topRest;
        area.Height -= (topRest + bottomRest);
        this.background.Allocation = area;

        area.Inflate(-(full.Width * 28 / 768), -(full.Height * 22 / 1024)); //calc for 768 x 1024

        this.butonBack.Allocation = area.CutFromBottom(full.Height * 72 / 1024);
        area.CutFromBottom(10);
        this.butonPay.Allocation = area.CutFromBottom(full.Height * 72 / 1024);
        area.CutFromBottom(10);

        this.AssignAreaForPrice(ref area, full.Height, 1024);

        this.messageTitle.Allocation = area.CutFromTop(full.Height * 60 / 1024);
        area.CutFromTop(10);
        this.saleItemsListView.Allocation = area;
        this.saleItemsDetailView.Allocation = area;
    }

    void AssignAreaForPrice(ref RectangleD area, double allocationHeight, int nativeResolutionHeight)
    {
        // The 80-unit label height scales with the actual height, e.g. 1536 high against a 768
        // reference gives 160; the fixed 10-unit gap does not scale.
        this.labelPrice.Allocation = area.CutFromBottom(allocationHeight * 80 / nativeResolutionHeight);
        area.CutFromBottom(10);
    }

    public override void OnDraw(CustomDrawContext cr)
    {
        // Nothing is drawn while hidden, and no pending layout is computed.
        if (!this.visible)
        {
            return;
        }

        if (this.recalculateWindowSizesRequested)
        {
            RecalculateWindowSizes(cr);
        }

        // The tint covers the whole allocation, dimming whatever lies beneath the panel.
        cr.SetSourceRGBA(this.colorFilter.R, this.colorFilter.G, this.colorFilter.B, 0.9);
        cr.Rectangle(this.Allocation.X, this.Allocation.Y, this.Allocation.Width, this.Allocation.Height);
        cr.Fill();

        // Children are drawn back to front, so the buttons paint over anything that overlaps them.
        this.background.OnDraw(cr);

        this.messageTitle.OnDraw(cr);

        this.saleItemsListView.OnDraw(cr);
        this.saleItemsDetailView.OnDraw(cr);

        this.labelPrice.OnDraw(cr);

        this.butonBack.OnDraw(cr);
        this.butonPay.OnDraw(cr);
    }



    void ButtonAccept_OnPressed(CustomDrawButton button)
    {
        // Hiding first raises the hidden handlers, so confirmed handlers run after them.
        this.Visible = false;

        if (this.onContinue != null)
        {
            this.onContinue(this, EventArgs.Empty);
        }
    }
}
