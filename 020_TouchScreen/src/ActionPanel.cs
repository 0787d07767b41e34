/*
 * Shows an overlay of five themed buttons on a tinted full-screen shade: four sub-action buttons
 * stacked from the top of a rounded panel and one main-action button pinned to its bottom. Callers
 * set button captions through the Set...Text methods and subscribe through the
 * Add/Remove...Handler pairs. Pressing a sub-action button hides the panel and then raises its
 * matching event, while the main-action button only hides it. Showing the panel restarts the main
 * button's auto-press and sets the panel opacity from the kiosk screen mode. Layout is computed
 * lazily in OnDraw and uses portrait or landscape proportions depending on the allocation.
 */
using Cairo;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Themes;
using System;
using Warehouse.Business.Geometry;
using Warehouse.TouchScreen.Kiosk;

internal sealed class ActionPanel : LayoutDialogBase {

    /// <summary>
    /// Supplies the panel colour, both button themes, and the screen mode that sets the panel
    /// opacity each time the panel is shown.
    /// </summary>
    readonly KioskSettings _holdForNonMemberContentMode;
    /// <summary>
    /// Colour of the full-screen shade; only its RGB channels are used, and the shade is drawn at
    /// alpha 0.9.
    /// </summary>
    readonly Color _loyaltyWindowBackgroundColor;
    readonly RoundedBackground _whiteBackground;
    readonly CustomDrawButton btnLoyaltyProgramNotExistsYes;
    readonly CustomDrawButton btnLoyaltyProgramNotExistsCreateNewMembership;
    readonly CustomDrawButton btnLoyaltyProgramNotExistsNo;
    readonly CustomDrawButton btnSearchForMember;
    readonly CustomDrawButton btnMainActionTimeout;
    /// <summary>
    /// Backing store for Visible; OnDraw paints nothing while it is false.
    /// </summary>
    bool windowVisible = false;

    /// <summary>
    /// Each of these four events is raised after the panel has hidden itself; each stays null until
    /// a handler is added, so every raise goes through ?.
    /// </summary>
    EventHandler LoyaltyProgramDoesntExistsOptionYesSelected;

    EventHandler CreateNewMembershipSelected;

    EventHandler LoyaltyProgramDoesntExistsOptionNoSelected;

    EventHandler SearchForMemberSelected;

    /// <summary>
    /// All five buttons are created with this panel as parent. The four sub-action buttons share
    /// one theme, and the main-action button gets its own theme and passes 30 where the others pass
    /// -1.
    /// </summary>
    public ActionPanel(LayoutBase layout, KioskSettings holdForNonMemberContentMode, Color loyaltyWindowBackgroundColor): base(layout) {
        _holdForNonMemberContentMode = holdForNonMemberContentMode;
        _loyaltyWindowBackgroundColor = loyaltyWindowBackgroundColor;
        _whiteBackground = new RoundedBackground(this) {
            Color = holdForNonMemberContentMode.GetMessageTheme().PanelBgColor,
        };

        ButtonTheme buttonsTheme = holdForNonMemberContentMode.GetSubActionButtonTheme();

        btnLoyaltyProgramNotExistsYes = new CustomDrawButton(this, null, null, -1, true) {
            Theme = buttonsTheme
        }.OnPressed(LoyaltyProgramDoesntExistsOptionYes);

        btnLoyaltyProgramNotExistsCreateNewMembership = new CustomDrawButton(this, null, null, -1, true) {
            Theme = buttonsTheme
        }.OnPressed(CreateNewMembership);

        btnLoyaltyProgramNotExistsNo = new CustomDrawButton(this, null, null, -1, true) {
            Theme = buttonsTheme
        }.OnPressed((c) => {
            Visible = false;
            LoyaltyProgramDoesntExistsOptionNoSelected?.Invoke(this, EventArgs.Empty);
        });

        btnSearchForMember = new CustomDrawButton(this, null, null, -1, true) {
            Theme = buttonsTheme
        }.OnPressed(FinishSearchForMember);

        btnMainActionTimeout = new CustomDrawButton(this, null, null, 30, true) {
            Theme = ButtonThemeMainAction.Instance
        }.OnPressed(ButtonMainActionTimeoutPressed);

    }

    public override bool Visible {
        get { return windowVisible; }
        set {
            // Assigning the value it already has returns here, so OnVisibilityChanged and the
            // auto-press restart run once per real change.
            if (windowVisible == value) return;
            windowVisible = value;
            this.OnVisibilityChanged(value);
            if (value) {
                // Each show restarts the main button's auto-press; in Dark mode the panel is fully
                // opaque, otherwise its alpha is 0.8.
                btnMainActionTimeout.RestartAutoPress();
                _whiteBackground.Alpha = _holdForNonMemberContentMode.Mode == ScreenMode.Dark ? 1.0 : 0.8;
            }
            // A redraw is queued on both show and hide, so the overlay appears or disappears.
            QueueDrawIdle();
        }
    }

    public void SetFirstText(string txt) {
        btnLoyaltyProgramNotExistsYes.Text = txt;
    }

    public void SetSecondText(string txt) {
        btnLoyaltyProgramNotExistsCreateNewMembership.Text = txt;
    }

    public void SetThirdText(string txt) {
        btnLoyaltyProgramNotExistsNo.Text = txt;
    }

    public void SetFourthText(string txt) {
        btnSearchForMember.Text = txt;
    }

    public void SetMainActionText(string txt) {
        btnMainActionTimeout.Text = txt;
    }

    /// <summary>
    /// Handlers combine as a multicast delegate: adding one twice makes it run twice, and removing
    /// one that is not subscribed leaves the list unchanged.
    /// </summary>
    public void AddFirstSelectedHandler(EventHandler action) {
        LoyaltyProgramDoesntExistsOptionYesSelected = LoyaltyProgramDoesntExistsOptionYesSelected + action;
    }

    public void RemoveFirstSelectedHandler(EventHandler action) {
        LoyaltyProgramDoesntExistsOptionYesSelected = LoyaltyProgramDoesntExistsOptionYesSelected - action;
    }

    public void AddSecondSelectedHandler(EventHandler action) {
        CreateNewMembershipSelected = CreateNewMembershipSelected + action;
    }

    public void RemoveSecondSelectedHandler(EventHandler action) {
        CreateNewMembershipSelected = CreateNewMembershipSelected - action;
    }
    
    public void AddThirdSelectedHandler(EventHandler action) {
        LoyaltyProgramDoesntExistsOptionNoSelected = LoyaltyProgramDoesntExistsOptionNoSelected + action;
    }

    public void RemoveThirdSelectedHandler(EventHandler action) {
        LoyaltyProgramDoesntExistsOptionNoSelected = LoyaltyProgramDoesntExistsOptionNoSelected - action;
    }

    public void AddFourthSelectedHandler(EventHandler action) {
        SearchForMemberSelected = SearchForMemberSelected + action;
    }

    public void RemoveFourthSelectedHandler(EventHandler action) {
        SearchForMemberSelected = SearchForMemberSelected - action;
    }

    /// <summary>
    /// Clears the request flag first, then picks proportions by orientation. Both layouts scale a
    /// 1024x768 (landscape) or 768x1024 (portrait) design to the actual allocation.
    /// </summary>
    protected override void RecalculateWindowSizes(CustomDrawContext g) {
        recalculateWindowSizesRequested = false;
        if (this.Allocation.IsPortrait) {
            RecalculateWindowSizesPortrait();
        } else {
            RecalculateWindowSizesLandscape();
        }
    }

    void RecalculateWindowSizesLandscape() {
        RectangleD fullSpace = this.Allocation;
        RectangleD rect = fullSpace;
        // At 1024x768 the horizontal inset is 256 + 45 = 301 and the vertical inset is 80. The
        // result becomes the rounded panel, and an inner inset of 28 by 22 then leaves the area
        // for the buttons.
        rect.Inflate(-fullSpace.Width / 4 - fullSpace.Width * 45 / 1024, -fullSpace.Height * 80 / 768);
        _whiteBackground.Allocation = rect;
        rect.Inflate(-fullSpace.Width * 28 / 1024, -fullSpace.Height * 22 / 768);
        double exitButtonsHeight = fullSpace.Height * 72 / 768;
        // The main button is cut from the bottom first, then each sub-action button is cut from
        // the top with 10-unit gaps; at a height of 768 every button is 72 tall.
        btnMainActionTimeout.Allocation = rect.CutFromBottom(exitButtonsHeight);
        rect.CutFromBottom(10);
        btnLoyaltyProgramNotExistsYes.Allocation = rect.CutFromTop(exitButtonsHeight);
        rect.CutFromTop(10);
        btnLoyaltyProgramNotExistsCreateNewMembership.Allocation = rect.CutFromTop(exitButtonsHeight);
        rect.CutFromTop(10);
        btnLoyaltyProgramNotExistsNo.Allocation = rect.CutFromTop(exitButtonsHeight);
        rect.CutFromTop(10);
        btnSearchForMember.Allocation = rect.CutFromTop(exitButtonsHeight);
        rect.CutFromTop(10);
    }

    void RecalculateWindowSizesPortrait() {
        RectangleD fullSpace = this.Allocation;
        RectangleD rect = fullSpace;
        // At 768x1024 the panel loses 165 horizontally, 213 from the top and 137 from the bottom.
        // That leaves 1024 - 350 = 674 of height before the 28 by 22 inner inset.
        rect.Inflate(-fullSpace.Width * 165 / 768, 0);
        double topSpace = fullSpace.Height * 213 / 1024;
        double bottomSpace = fullSpace.Height * 137 / 1024;
        rect.Y += topSpace;
        rect.Height -= topSpace + bottomSpace;
        _whiteBackground.Allocation = rect;
        rect.Inflate(-fullSpace.Width * 28 / 768, -fullSpace.Height * 22 / 1024);
        double exitButtonsHeight = fullSpace.Height * 72 / 1024;
        // Uses the same cutting order as landscape: main button at the bottom, sub-actions stacked
        // downward from the top.
        btnMainActionTimeout.Allocation = rect.CutFromBottom(exitButtonsHeight);
        rect.CutFromBottom(10);
        btnLoyaltyProgramNotExistsYes.Allocation = rect.CutFromTop(exitButtonsHeight);
        rect.CutFromTop(10);
        btnLoyaltyProgramNotExistsCreateNewMembership.Allocation = rect.CutFromTop(exitButtonsHeight);
        rect.CutFromTop(10);
        btnLoyaltyProgramNotExistsNo.Allocation = rect.CutFromTop(exitButtonsHeight);
        rect.CutFromTop(10);
        btnSearchForMember.Allocation = rect.CutFromTop(exitButtonsHeight);
        rect.CutFromTop(10);
    }

    public override void OnDraw(CustomDrawContext g) {
        if (!windowVisible) return;
        // Layout runs here on the first visible draw after a recalculation is requested, so
        // allocations are current before anything is painted.
        if (recalculateWindowSizesRequested) RecalculateWindowSizes(g);
        // draw a semi-transparent shade over the background
        g.SetSourceRGBA(_loyaltyWindowBackgroundColor.R, _loyaltyWindowBackgroundColor.G, _loyaltyWindowBackgroundColor.B, 0.9);
        g.Rectangle(Allocation.X, Allocation.Y, this.Allocation.Width, this.Allocation.Height);
        g.Fill();
        // Painted back to front: the shade, then the rounded panel, then the buttons on top of it.
        this._whiteBackground.OnDraw(g);
        btnLoyaltyProgramNotExistsYes.OnDraw(g);
        btnLoyaltyProgramNotExistsCreateNewMembership.OnDraw(g);
        btnLoyaltyProgramNotExistsNo.OnDraw(g);
        btnSearchForMember.OnDraw(g);
        btnMainActionTimeout.OnDraw(g);
    }

    /// <summary>
    /// Hides before raising, so subscribers see the panel already hidden and can show it again
    /// without that being undone.
    /// </summary>
    void LoyaltyProgramDoesntExistsOptionYes(CustomDrawButton sender) {
        Visible = false;
        LoyaltyProgramDoesntExistsOptionYesSelected?.Invoke(this, EventArgs.Empty);
    }

    void CreateNewMembership(CustomDrawButton sender) {
        Visible = false;
        CreateNewMembershipSelected?.Invoke(this, EventArgs.Empty);
    }

    void FinishSearchForMember(CustomDrawButton sender) {
        Visible = false;
        SearchForMemberSelected?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Only hides the panel and raises none of the four events.
    /// </summary>
    void ButtonMainActionTimeoutPressed(CustomDrawButton sender) {
        Visible = false;
    }

}
