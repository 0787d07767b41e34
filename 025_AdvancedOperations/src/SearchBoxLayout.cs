/*
 * Custom-drawn lobby screen that paints a background color and image, two header images, a search
 * text entry with autocomplete, and a container of setup cards. The constructor picks dark or
 * light resources from the booking-engine flag and wires the cards' change event, the
 * workstation-initialized event and autocomplete selection. Layout is cached by width and height,
 * then split into landscape or portrait math that puts the entry at a quarter of the width and a
 * third of the height, with the cards centered below. Autocomplete results come from one static
 * model shared by all instances and filtered through EntityMatch.
 */
using System;
using System.Reflection;
using System.Xml.Linq;
using Cairo;
using Gdk;
using Warehouse.AdvancedOperations.Search;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;
using Warehouse.Widgets.CustomDraw;

sealed class SearchBoxLayout : LayoutBase
{
	readonly Cairo.Color		backgroundColor;
	readonly Gdk.Pixbuf backgroundImage;
	readonly ResizeableImage headerLeftImage;
	readonly ResizeableImage headerRightImage;
	readonly TextEntry			entryText;
	readonly TextEntryAutoComplete<SearchResult> entryAutoCompleteText;
	readonly SetupCardsContainer    cards;

	/// <summary>
	/// Shared by every instance; built lazily by GetSearchResultsModel and cleared by ResetSearch,
	/// so its filter stays bound to the instance that built it.
	/// </summary>
	static BindingListModel<SearchResult> autoCompleteModel;

	/// <summary>
	/// Top-left position for painting the background image, computed in AllocateWidgets and used by
	/// OnDraw.
	/// </summary>
	Cairo.PointD    imageCorner;
    /// <summary>
    /// Last laid-out size; AllocateWidgets returns early when both match, and the cards' change
    /// handler zeroes them to force a relayout.
    /// </summary>
    int             lastAllocationWidth;
    int             lastAllocationHeight;
    /// <summary>
    /// Raised after an autocomplete entry is selected and activated.
    /// </summary>
    EventHandler    changed;

    public SearchBoxLayout(bool isBookingEngineMode) : base(false)
    {
        // Channels are hex bytes divided by 255, e.g. 0xf0/255d is about 0.94; the first color is
        // used in booking-engine mode.
        this.backgroundColor = isBookingEngineMode ?
            new Cairo.Color(0x11/255d, 0x11/255d, 0x11/255d) : new Cairo.Color(0xf0/255d, 0xfb/255d, 0xf5/255d);

        this.backgroundImage = ComponentHelper.LoadImage(typeof(SearchBoxLayout).Assembly, isBookingEngineMode ?
            "AdvancedOperations.Presentation.Resources.Images.Backgrounds.sdlink-backgnd-dark.png" :
            "AdvancedOperations.Presentation.Resources.Images.Backgrounds.sdlink-backgnd.png").Pixbuf;

        this.headerLeftImage = isBookingEngineMode ?
            new ResizeableImage(this, Pixbuf.LoadFromResource("AdvancedOperations.Presentation.Resources.Images.AppSmiles.booking-engine-logotipo-white.png")) :
            new ResizeableImage(this, Pixbuf.LoadFromResource("AdvancedOperations.Presentation.Resources.Images.AppSmiles.main-logotipo.png"));

        this.headerRightImage = isBookingEngineMode ?
            new ResizeableImage(this, Pixbuf.LoadFromResource("AdvancedOperations.Presentation.Resources.Images.Icons.search-icon-white.png")) :
            new ResizeableImage(this, Pixbuf.LoadFromResource("AdvancedOperations.Presentation.Resources.Images.Icons.search-icon.png"));

        entryText = new(this)
        {
            BgColor = new Cairo.Color(0xED/255d, 0xED/255d, 0xED/255d),
            FgColor = new Cairo.Color(0x20/255d, 0x21/255d, 0x23/255d),
            FgPlaceholderColor = new Cairo.Color(0x9e/255d, 0xa0/255d, 0x9f/255d),

            PlaceholderText = Translator.GetString("SearchEntryText"),
            BorderWidth = 0.5d,
            TextAlignment = HorizontalAlignment.Left,
            ShowCursor = true,
            PrefixImage = FormHelper.LoadImage("AdvancedOperations.Presentation.Resources.Images.Icons.search-icon-20dp.png"),
            OpenVirtualKeyboardOnClick = false
        };

        // OnModelRequested hands out the shared static model built by GetSearchResultsModel.
        this.entryAutoCompleteText = new("entryAutoCompleteText", "SearchEntries", "FireSearchAction", "SearchEntriesNoBold", "MatchHighlightColor")
        {
            Entry = this.entryText,
            OnModelRequested = GetSearchResultsModel,
            BgColor = new Cairo.Color(0xED/255d, 0xED/255d, 0xED/255d),
            FgColor = new Cairo.Color(0x20/255d, 0x21/255d, 0x23/255d),
            BorderWidth = 0.5
        };

        this.entryAutoCompleteText.Selected += this.OnAutoCompleteSelected;


        this.cards = new SetupCardsContainer(this, isBookingEngineMode);
        // Zeroing the cached size defeats the early return in AllocateWidgets, so the cards get a
        // new rectangle even when the window size is unchanged.
        this.cards.CardsChanged += (sender, e) =>
        {
            this.lastAllocationWidth = this.lastAllocationHeight = 0;
            this.AllocateWidgets(this.Allocation);

            QueueDraw();
        };

        // Refreshes the cards with true each time the workstation is initialized.
        BusinessDomain.WorkstationInitialized += (sender, e) => { this.cards.Refresh(true); };

        BusinessDomain.FeedbackProvider.TrackEvent(BusinessDomainAddinConstants.SDLinkCategory, isBookingEngineMode ? "Company booking engine Lobby enter" : "Admin Lobby enter");
    }

    public void AddChangedHandler(EventHandler handler) => this.changed += handler;

    public void RemoveChangedHandler(EventHandler handler) => this.changed -= handler;

    public void RefreshCards(bool isBusinessDate) => this.cards.Refresh(isBusinessDate);

    /// <summary>
    /// Redraws only when the active state actually changes.
    /// </summary>
    public void SetActive(bool isActive)
    {
        if (this.cards.IsActive == isActive)
            return;

        this.cards.IsActive = isActive;

        QueueDraw();
    }

    /// <summary>
    /// Filter callback for the autocomplete model: it returns false when both arrays have equal
    /// length, when the first search entry appears among the filter entries, or when the result's
    /// provider is not a SearchProviderBase; otherwise it fills SubResults by searching the joined
    /// filter entries, capped at MaxSubSuggestions, and matches only when that search yields at
    /// least one result.
    /// </summary>
    bool EntityMatch(SearchResult entity, string[] searchEntries, string[] filterEntries)
    {
        if (searchEntries.Length == filterEntries.Length)
            return false;

        if (Array.IndexOf(filterEntries, searchEntries[0]) >= 0)
            return false;

        if (entity.SearchProvider is not SearchProviderBase searchProvider)
            return false;

        entity.SubResults = filterEntries.Length > 0 ?
            searchProvider.Search(string.Join(" ", filterEntries), this.entryAutoCompleteText.MaxSubSuggestions) :
            Array.Empty<SearchResult>();

        return entity.SubResults.Length > 0;
    }

    protected override void OnSizeAllocated(Gdk.Rectangle allocation)
    {
        base.OnSizeAllocated(allocation);

        this.AllocateWidgets(allocation);
    }

    void AllocateWidgets(Gdk.Rectangle allocation)
    {
        // Sizes under 100 pixels in either dimension are skipped without updating the cache, so
        // the next usable size always lays out.
        if (allocation.Width < 100 || allocation.Height < 100)
            return;

        if (allocation.Width == this.lastAllocationWidth && allocation.Height == this.lastAllocationHeight)
            return;

        this.lastAllocationWidth = allocation.Width;
        this.lastAllocationHeight = allocation.Height;

        // When the allocation is smaller than the image in both dimensions the image is centered
        // with integer division, e.g. 800x600 against a 1000x700 image puts the corner at
        // -100,-50; otherwise it is pinned to the left edge with its bottom on the allocation's
        // bottom.
        if (allocation.Width < this.backgroundImage.Width && allocation.Height < backgroundImage.Height)
        {
            this.imageCorner.X = (allocation.Width - this.backgroundImage.Width) / 2;
            this.imageCorner.Y = (allocation.Height - this.backgroundImage.Height) / 2;
        }
        else
        {
            this.imageCorner.X = 0;
            this.imageCorner.Y = allocation.Height - this.backgroundImage.Height;
        }

        // Width less than height chooses portrait; a square counts as landscape.
        if (allocation.Width < allocation.Height)
            this.AllocateWidgetsForPortraitLayout(allocation);
        else
            this.AllocateWidgetsForLandscapeLayout(allocation);
    }

    /// <summary>
    /// For 1024x768: midX 256, midY 256, header height min(43, 768*57/768 = 57) = 43, so the entry
    /// is 512 by 43 at X+256, Y+256. The left image spans from one header height below the top to
    /// midY minus one header height; the right image starts at the entry's lower edge.
    /// </summary>
    void AllocateWidgetsForLandscapeLayout(Gdk.Rectangle allocation)
    {
        var midX = allocation.Width / 4;
        var midY = allocation.Height / 3;
        var headerHeight = Math.Min(43, (allocation.Height * 57) / 768);
        var headerAllocation = new RectangleD(allocation.X + midX, allocation.Y + midY, midX * 2, headerHeight);

        // H E A D E R

        this.entryText.Allocation = headerAllocation;

        this.headerLeftImage.Allocation = new RectangleD(headerAllocation.X, allocation.Y + headerAllocation.Height,
            headerAllocation.Width, midY - (headerAllocation.Height * 2));

        this.headerRightImage.Allocation = new RectangleD(headerAllocation.X, headerAllocation.Y + headerAllocation.Height,
            headerAllocation.Width, allocation.Height - headerAllocation.Bottom - (headerAllocation.Height * 2));

        this.AllocateCardsWidgets(allocation, headerAllocation);
    }

    /// <summary>
    /// Same placement as landscape except the header height scales against 1024 instead of 768;
    /// e.g. a 400x700 allocation gives midX 100, midY 233 and header height 700*57/1024 = 38.
    /// </summary>
    void AllocateWidgetsForPortraitLayout(Gdk.Rectangle allocation)
    {
        var midX = allocation.Width / 4;
        var midY = allocation.Height / 3;
        var headerHeight = Math.Min(43, (allocation.Height * 57) / 1024);
        var headerAllocation = new RectangleD(allocation.X + midX, allocation.Y + midY, midX * 2, headerHeight);

        // Header

        this.entryText.Allocation = headerAllocation;

        this.headerLeftImage.Allocation = new RectangleD(headerAllocation.X, allocation.Y + headerAllocation.Height,
            headerAllocation.Width, midY - (headerAllocation.Height * 2));

        this.headerRightImage.Allocation = new RectangleD(headerAllocation.X, headerAllocation.Y + headerAllocation.Height,
            headerAllocation.Width, allocation.Height - headerAllocation.Bottom - (headerAllocation.Height * 2));

        this.AllocateCardsWidgets(allocation, headerAllocation);
    }

    /// <summary>
    /// headerBottom is the space the allocation leaves below the entry; the cards hide when it is
    /// under their minimal height plus 20, and otherwise take the lesser of that minimal height and
    /// the space minus 40, centered vertically in it and horizontally at a snapped width no wider
    /// than the allocation minus 40.
    /// </summary>
    void AllocateCardsWidgets(Gdk.Rectangle allocation, RectangleD headerAllocation)
    {
        //Setup Cards
        var headerBottom = allocation.Height - headerAllocation.Bottom;
        var widgetMinimalHeight = SetupCardsContainer.GetMinimalHeight();

        if (headerBottom < (widgetMinimalHeight + 20))
        {
            this.cards.Visible = false;
            return;
        }

        // Cards are shown again only when some are visible; otherwise Visible keeps its previous
        // value.
        if (this.cards.HasVisibleCards)
            this.cards.Visible = true;

        var widthIdeal = SetupCardsContainer.GetIdealWidth();
        int widgetWidth = SetupCardsContainer.GetSnappedWidth(Math.Min(allocation.Width - 40, widthIdeal));

        var height = Math.Min(SetupCardsContainer.GetMinimalHeight(), headerBottom - 40);

        var x = allocation.X + (allocation.Width - widgetWidth) / 2;
        var y = headerAllocation.Bottom + (headerBottom - height) / 2d;

        this.cards.Allocation = new RectangleD(x, y, widgetWidth, height);
    }

    /// <summary>
    /// Paint order sets the stacking: background fill, background image, header images, entry, then
    /// cards on top.
    /// </summary>
    protected override void OnDraw(CustomDrawContext ctx)
    {
        ctx.SetColor(this.backgroundColor);

        var entireAllocation = this.Allocation;
        entireAllocation.Inflate(entireAllocation.X, entireAllocation.Y);

        ctx.Rectangle(entireAllocation.X, entireAllocation.Y, entireAllocation.Width, entireAllocation.Height);
        ctx.Fill();

        ctx.SetSourcePixbuf(this.backgroundImage, this.imageCorner.X, this.imageCorner.Y);
        ctx.Paint();

        this.headerLeftImage.OnDraw(ctx);
        this.headerRightImage.OnDraw(ctx);
        this.entryText.OnDraw(ctx);

        this.cards.OnDraw(ctx);
    }

    public override void OnKeyPressEvent(object sender, Gtk.KeyPressEventArgs eventArgs)
    {
        // The base handler runs before the entry receives the key.
        base.OnKeyPressEvent(sender, eventArgs);

        this.entryText.OnKeyPressEvent(sender, eventArgs);
    }

    public void ResetSearch()
    {
        // Dropping the shared model makes the next model request rebuild it and rebind its filter.
        autoCompleteModel = null;

        if(this.entryText != null)
            this.entryText.PlaceholderText = Translator.GetString("SearchEntryText");
    }

    IManageableListModel<SearchResult> GetSearchResultsModel()
    {
        if (autoCompleteModel == null)
        {
            autoCompleteModel = SearchResult.GetAutoCompleteModel();
            autoCompleteModel.CustomFilterMatch = this.EntityMatch;
        }

        return autoCompleteModel;
    }

    void OnAutoCompleteSelected(object sender, EntryAutoCompleteSelectedEventArgs<SearchResult> eventArgs)
    {
        // Clears the entry before activating the chosen result, then passes the selection args on
        // to changed subscribers.
        this.entryText.Text = string.Empty;
        eventArgs.SelectedEntity.Activate();

        this.changed?.Invoke(this, eventArgs);
    }
}
