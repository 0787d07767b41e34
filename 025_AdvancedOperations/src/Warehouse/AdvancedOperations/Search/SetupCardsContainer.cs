/*
 * Draws a "Get started" panel of setup cards loaded from the SetupCards addin extension point. The
 * cards sit in one row of at most five fixed 180×160 cards, each with a dismiss button, under a
 * "Dismiss All" footer. Refresh runs at most once per 30 s unless forced, drops cards already in
 * the configuration's dismissed list, and asks the rest inside DataHelper.FireAndForget whether to
 * auto-dismiss or show. Results come back through GLib.Idle, where auto-dismissed ids are saved
 * and the visible list is replaced only when its id set changed. RecalculateWindowSizes fills
 * cardBounds and dismissBounds in the order of visibleCards, and the drawing, hover and click code
 * index all three lists together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Pango;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Themes;
using Mono.Addins;

[assembly: ExtensionPoint("/Warehouse/Presentation/Search/SetupCards", ObjectType = typeof(SetupCardBase))]

namespace Warehouse.AdvancedOperations.Search
{
    public class SetupCardsContainer : CustomDrawable
    {
        /// <summary>
        /// Picked once in the constructor from the dark-mode flag and never changed afterwards.
        /// </summary>
        readonly SetupCardsTheme theme;

        /// <summary>
        /// Null until the first Refresh loads the extension objects; after that the list is built
        /// only once.
        /// </summary>
        List<SetupCardBase> allCards;
        /// <summary>
        /// Guards against overlapping refreshes; it is cleared from the idle callback or from the
        /// catch block around the card checks.
        /// </summary>
        volatile bool isRefreshing;

        readonly PangoTextSizeMeasurementCache textMeasurement = new PangoTextSizeMeasurementCache();
        /// <summary>
        /// Every available card, sorted by Order; only the first entries that fit in one row get
        /// bounds.
        /// </summary>
        readonly List<SetupCardBase> visibleCards = new List<SetupCardBase>();
        /// <summary>
        /// cardBounds and dismissBounds hold one rectangle per laid-out card, at the same index as
        /// its entry in visibleCards.
        /// </summary>
        readonly List<RectangleD> cardBounds = new List<RectangleD>();
        readonly List<RectangleD> dismissBounds = new List<RectangleD>();
        /// <summary>
        /// Keyed by card id; a null entry records a failed scale so it is not tried again.
        /// </summary>
        readonly Dictionary<string, Pixbuf> iconCache = new Dictionary<string, Pixbuf>();

        /// <summary>
        /// Ids applied by the last update, compared against each new result so an unchanged set
        /// causes no relayout.
        /// </summary>
        HashSet<string> lastVisibleIds = new HashSet<string>();
        /// <summary>
        /// MinValue lets the first non-forced Refresh pass the 30 s throttle.
        /// </summary>
        DateTime lastRefreshTime = DateTime.MinValue;

        /// <summary>
        /// -1 means no card or dismiss button is under the pointer.
        /// </summary>
        int hoveredCardIndex = -1;
        int hoveredDismissIndex = -1;
        bool dismissAllHovered;
        RectangleD dismissAllBounds;

        public SetupCardsContainer(object parent, bool isDarkMode) : base(parent, true)
        {
            // The cast gives the conditional operator a common type for the two theme singletons.
            theme = isDarkMode ? (SetupCardsTheme)SetupCardsDarkTheme.Instance : SetupCardsLightTheme.Instance;
            Refresh(true);
        }

        public static int GetIdealWidth()
        {
            // 5 cards × 180 + 4 gaps × 12 + 40 padding = 900 + 48 + 40 = 988.
            return 988; // 5 cards + margins
        }

        /// <summary>
        /// Rounds a width down to whole cards; for 700: inner 660, (660 + 12) / 192 = 3.5 gives 3
        /// columns, so 3 × 180 + 2 × 12 + 40 = 604.
        /// </summary>
        public static int GetSnappedWidth(double availableWidth)
        {
            double inner = availableWidth - 40;
            // 192 is a card plus one gap; adding 12 lets the last card count without a trailing
            // gap, and the result is clamped to 1–5.
            int maximumFullColumns = Math.Max(1, Math.Min(5, (int)((inner + 12) / 192.0)));

            return maximumFullColumns * 180 + (maximumFullColumns - 1) * 12 + 40;
        }

        public static int GetMinimalHeight()
        {
            // 20 top padding + 36 header + 160 card row = 216, leaving 56 for the footer and
            // bottom padding.
            return 272; // padding + header + one row + footer
        }

        public bool HasVisibleCards
        {
            get { return visibleCards.Count > 0; }
        }

        public event EventHandler CardsChanged;

        /// <summary>
        /// When false, OnDraw paints the cards at half opacity while the header and footer stay
        /// solid.
        /// </summary>
        bool isActive = true;
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        public void Refresh(bool force = false)
        {
            // A call made while a refresh is pending is ignored, forced or not; it is not queued.
            if (isRefreshing)
                return;

            // Non-forced calls within 30000 ms of the last start return without doing anything.
            if (!force && (DateTime.Now - lastRefreshTime).TotalMilliseconds < 30000)
                return;

            isRefreshing = true;
            // Stamped at the start, so the throttle counts from when the refresh began, not from
            // when it ended.
            lastRefreshTime = DateTime.Now;

            LoadCardsIfNeeded();

            // The dismissed list is read on the calling thread, and only the filtered snapshot
            // enabledCards is handed to the delegate.
            var capturedDismissed = BusinessDomain.AppConfiguration.DismissedSetupCards;

            var enabledCards = allCards.Where(c => !capturedDismissed.Contains(c.Id)).ToList();

            // The card checks run inside DataHelper.FireAndForget, and their results return
            // through GLib.Idle, so configuration and visible-card state change on the GTK main
            // loop.
            DataHelper.FireAndForget(() =>
            {
                try
                {
                    var availableCards = new List<SetupCardBase>();
                    var toAutoDismiss = new List<string>();

                    foreach (var card in enabledCards)
                    {
                        // Each card is checked in its own try, so one that throws is logged and
                        // skipped while the rest are still checked.
                        try
                        {
                            // Auto-dismiss wins over availability: such a card is never shown and
                            // its id is queued for the dismissed list.
                            if (card.ShouldAutoDismiss())
                            {
                                toAutoDismiss.Add(card.Id);
                                continue;
                            }

                            if (card.IsAvailable())
                                availableCards.Add(card);
                        }
                        catch (Exception ex)
                        {
                            ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
                        }
                    }

                        // Runs once on the main loop; returning false removes the idle handler.
                        GLib.Idle.Add(delegate {
                        if (toAutoDismiss.Count > 0)
                        {
                            // The current list is read again and assigned back through the
                            // property, as DismissCard and DismissAll do.
                            var newDismissed = BusinessDomain.AppConfiguration.DismissedSetupCards;
                            foreach (var id in toAutoDismiss)
                                newDismissed.Add(id);
                            BusinessDomain.AppConfiguration.DismissedSetupCards = newDismissed;
                        }
                        UpdateVisibleCards(availableCards);
                        // Cleared only after the new set is applied, so no second refresh can
                        // start against stale state.
                        isRefreshing = false;
                        return false;
                    });
                }
                catch
                {
                    // Lets later refreshes run if the work throws outside the per-card handling.
                    isRefreshing = false;
                }
            });
        }

        void LoadCardsIfNeeded()
        {
            if (allCards != null)
                return;

            allCards = new List<SetupCardBase>();

            var extensionObjects = AddinManager.GetExtensionObjects<SetupCardBase>(
                "/Warehouse/Presentation/Search/SetupCards");

            foreach (var card in extensionObjects)
            {
                // A card can ask for a forced refresh by raising RequestRefresh; it is subscribed
                // once, when loaded.
                card.RequestRefresh += OnCardRequestRefresh;
                allCards.Add(card);
            }
        }

        void UpdateVisibleCards(List<SetupCardBase> availableCards)
        {
            var newIds = new HashSet<string>(availableCards.Select(c => c.Id));

            // Same ids as last time, even in another order: no relayout and no CardsChanged.
            if (newIds.SetEquals(lastVisibleIds))
                return;

            lastVisibleIds = newIds;

            visibleCards.Clear();
            cardBounds.Clear();
            dismissBounds.Clear();

            visibleCards.AddRange(availableCards);
            // Ascending Order decides which cards fill the at most five drawn slots.
            visibleCards.Sort((a, b) => a.Order.CompareTo(b.Order));

            // The container hides itself when no card is available.
            Visible = visibleCards.Count > 0;
            // Bounds were cleared above and are rebuilt on the next layout pass.
            QueueRecalculateWindowSizes(false);

            CardsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void DismissCard(SetupCardBase card)
        {
            BusinessDomain.FeedbackProvider.TrackEvent("FrontPage", "DismissSetupCard", card.Id);

            // The id is added and the list assigned back through the property.
            var dismissed = BusinessDomain.AppConfiguration.DismissedSetupCards;
            dismissed.Add(card.Id);
            BusinessDomain.AppConfiguration.DismissedSetupCards = dismissed;

            // Forced so the card disappears without waiting out the 30 s throttle.
            Refresh(true);
        }

        public void DismissAll()
        {
            BusinessDomain.FeedbackProvider.TrackEvent("FrontPage", "DismissAllSetupCards", null);

            var dismissed = BusinessDomain.AppConfiguration.DismissedSetupCards;
            // Every entry in visibleCards is added, whatever its CanDismiss value, including cards
            // that did not fit in the drawn row.
            foreach (var card in visibleCards)
            {
                dismissed.Add(card.Id);
            }
            BusinessDomain.AppConfiguration.DismissedSetupCards = dismissed;

            Refresh(true);
        }

        public override SizeI GetMinimalSize(CustomDrawContext context, double? width = null)
        {
            if (!Visible || visibleCards.Count == 0)
                return SizeI.Empty;

            // Without a given width, 800 is used; the height is the fixed 272 of GetMinimalHeight.
            double availableWidth = width ?? 800;

            return new SizeI((int)availableWidth, 272);
        }

        protected override void RecalculateWindowSizes(CustomDrawContext context)
        {
            // The request flag is cleared first, so OnDraw does not redo this layout.
            recalculateWindowSizesRequested = false;
            cardBounds.Clear();
            dismissBounds.Clear();

            if (!Visible || visibleCards.Count == 0)
                return;

            var alloc = Allocation;

            // An allocation of one pixel or less is treated as not allocated yet, and no bounds
            // are built.
            if (alloc.Width <= 1 || alloc.Height <= 1)
                return;

            // 20 px padding on each side.
            double availableWidth = alloc.Width - 40;

            // Choose the largest column count that the current allocation can host without the inner
            // content (available width minus container padding)dropping below a single card's footprint.
            int maximumFullColumns = Math.Max(1, Math.Min(5, (int)((availableWidth + 12) / 192.0)));

            // Cards beyond the column count get no bounds, so they are not drawn and cannot be
            // clicked.
            int cardCount = Math.Min(visibleCards.Count, maximumFullColumns);
            // Leftover width is split evenly to centre the row. For a width of 700 with four
            // cards: inner 660, three columns, extra = 660 − (540 + 24) = 96, so the row starts at
            // X + 20 + 48.
            double extra = availableWidth - (cardCount * 180 + (cardCount - 1) * 12);
            double startX = alloc.X + 20 + extra / 2;
            // Below the 20 px top padding and the 36 px header band.
            double cardStartY = alloc.Y + 20 + 36;

            for (int index = 0; index < cardCount; index++)
            {
                double cardX = startX + index * (180 + 12);
                double cardY = cardStartY;
                cardBounds.Add(new RectangleD(cardX, cardY, 180, 160));
                // The dismiss button is a 20×20 square inset 4 px from the card's top-right
                // corner.
                dismissBounds.Add(new RectangleD(cardX + 180 - 20 - 4, cardY + 4, 20, 20));
            }

            double footerStartY = cardStartY + 160;
            // The footer takes whatever height remains below the card row.
            double footerHeight = (alloc.Y + alloc.Height) - footerStartY;
            int dismissAllWidth = 150;
            int dismissAllHeight = 20;
            // The Dismiss All hit area is a fixed 150×20, centred in the footer whatever the
            // measured text width.
            double dismissAllX = alloc.X + (alloc.Width - dismissAllWidth) / 2;
            double dismissAllY = footerStartY + (footerHeight - dismissAllHeight) / 2;

            dismissAllBounds = new RectangleD(dismissAllX, dismissAllY, dismissAllWidth, dismissAllHeight);
        }

        public override void OnDraw(CustomDrawContext context)
        {
            if (!Visible || visibleCards.Count == 0)
                return;

            // Layout is rebuilt here when a recalculation was queued.
            if (recalculateWindowSizesRequested)
                RecalculateWindowSizes(context);

            DrawContainerBackground(context);
            DrawHeader(context);
            // The cards are drawn into a Cairo group and composited at 50% alpha when the
            // container is inactive.
            if (!IsActive)
                context.Context.PushGroup();
            DrawCards(context);
            if (!IsActive)
            {
                context.Context.PopGroupToSource();
                context.Context.PaintWithAlpha(0.5);
            }
            DrawFooter(context);
        }

        void DrawContainerBackground(CustomDrawContext context)
        {
            var alloc = Allocation;

            context.SetColor(theme.ContainerBgColor);
            // The path is built again for the stroke because Cairo's fill consumes it.
            context.RoundedRectangle(alloc, 12, Component.CairoCorners.All);
            context.Fill();

            context.SetColor(theme.ContainerBorderColor);
            context.RoundedRectangle(alloc, 12, Component.CairoCorners.All);
            context.LineWidth = 1;
            context.Stroke();
        }

        void DrawHeader(CustomDrawContext context)
        {
            string headerText = Translator.GetString("Get started");

            var alloc = Allocation;

            context.SetColor(theme.HeaderColor);
            var headerMarkup = new PangoStyle {
                Text = headerText,
                Bold = true,
                ExactSize = 14
            };

            var headerSize = textMeasurement.MeasureMarkup(context.Layout,
                headerMarkup, null, EllipsizeMode.None);

            double headerX = alloc.X + (alloc.Width - headerSize.Width) / 2;
            // Centred across the panel and vertically within a 16 px band below the top padding.
            double headerY = alloc.Y + 20 + (16 - headerSize.Height) / 2;

            context.MoveTo(headerX, headerY);
            context.ShowLayout();
        }

        void DrawCards(CustomDrawContext context)
        {
            // Bounded by both counts, since cardBounds holds at most five entries and is empty
            // until laid out.
            for (int index = 0; index < visibleCards.Count && index < cardBounds.Count; index++)
            {
                DrawSetupCard(
                    context,
                    visibleCards[index],
                    cardBounds[index],
                    dismissBounds[index],
                    index == hoveredCardIndex,
                    index == hoveredDismissIndex);
            }
        }

        void DrawSetupCard(CustomDrawContext context, SetupCardBase card, RectangleD cardBounds,
            RectangleD dismissBounds, bool isHovered, bool isDismissHovered)
        {
            context.SetColor(theme.CardBgColor);
            context.RoundedRectangle(cardBounds, 10, Component.CairoCorners.All);
            context.Fill();

            context.SetColor(theme.CardBorderColor);
            context.RoundedRectangle(cardBounds, 10, Component.CairoCorners.All);
            context.LineWidth = 1;
            context.Stroke();

            // No card hover highlight while the pointer is on the dismiss button, so only the
            // button shows hover.
            if (isHovered && !isDismissHovered)
            {
                context.SetColor(theme.CardHoverBgColor);
                context.RoundedRectangle(cardBounds, 10, Component.CairoCorners.All);
                context.Fill();

                context.SetColor(theme.CardHoverBorderColor);
                context.RoundedRectangle(cardBounds, 10, Component.CairoCorners.All);
                context.LineWidth = 1.5;
                context.Stroke();
            }

            double padding = 12;
            double iconX = cardBounds.X + padding;
            double iconY = cardBounds.Y + padding;

            DrawCardIcon(context, card, iconX, iconY);

            if (card.CanDismiss)
                DrawDismissButton(context, dismissBounds, isDismissHovered);

            // The title sits below the 12 px padding, the 32 px icon and a 10 px gap.
            double titleY = cardBounds.Y + padding + 32 + 10;

            context.SetColor(theme.TitleColor);
            var titleMarkup = new PangoStyle {
                Text = card.Title,
                Bold = true,
                ExactSize = 13
            };

            context.Layout.SetMarkup(titleMarkup);

            context.MoveTo(cardBounds.X + padding, titleY);
            context.ShowLayout();

            double descriptionY = titleY + 20;
            // The action line sits 16 px above the bottom padding.
            double footerY = cardBounds.Y + 160 - padding - 16;

            context.SetColor(theme.DescriptionColor);
            var descMarkup = new PangoStyle {
                Text = card.Description,
                ExactSize = 11
            };

            // 180 − 2 × 12 padding = 156 px, converted to Pango units for word wrapping.
            context.Layout.Width = (int)(156 * Pango.Scale.PangoScale);
            context.Layout.Wrap = WrapMode.Word;
            context.Layout.Alignment = Alignment.Left;
            context.Layout.SetMarkup(descMarkup);

            // Binary search over prefix length for a long prefix plus an ellipsis that wraps to at
            // most 3 lines. For a 200-char text: mid 100 fits → low 101, fit = first 100 chars +
            // "…"; if it had not fitted → high 99.
            if (context.Layout.LineCount > 3)
            {
                string full = card.Description;
                int low = 0;
                int high = full.Length;
                string fit = string.Empty;
                while (low < high)
                {
                    int mid = (high + low) / 2;
                    var attempt = new PangoStyle {
                        Text = full.Substring(0, mid) + "…",
                        ExactSize = 11
                    };
                    context.Layout.SetMarkup(attempt);
                    if (context.Layout.LineCount <= 3)
                    {
                        low = mid + 1;
                        fit = full.Substring(0, mid) + "…";
                    }
                    else
                    {
                        high = mid - 1;
                    }
                }

                // If no tried prefix fit, fit stays empty and is set as the description.
                var finalMarkup = new PangoStyle {
                    Text = fit,
                    ExactSize = 11
                };
                context.Layout.SetMarkup(finalMarkup);
            }

            context.MoveTo(cardBounds.X + padding, descriptionY);
            context.ShowLayout();

            // Width −1 turns wrapping off again, so later layouts on the shared context are not
            // wrapped.
            context.Layout.Width = -1;
            context.Layout.Alignment = Alignment.Left;

            context.SetColor(theme.ActionColor);
            var actionMarkup = new PangoStyle {
                Text = card.ActionText + " →",
                ExactSize = 11,
                Bold = true
            };

            context.Layout.SetMarkup(actionMarkup);

            context.MoveTo(cardBounds.X + padding, footerY);
            context.ShowLayout();
        }

        void DrawCardIcon(CustomDrawContext context, SetupCardBase card, double x, double y)
        {
            if (card.Icon == null)
                return;

            Pixbuf scaledIcon;
            // Scaled once per card id; later draws reuse the cached 32×32 pixbuf.
            if (!iconCache.TryGetValue(card.Id, out scaledIcon))
            {
                try
                {
                    scaledIcon = card.Icon.ScaleSimple(32, 32, InterpType.Bilinear);
                    iconCache[card.Id] = scaledIcon;
                }
                catch
                {
                    // Null is cached so a failing icon is skipped on every later draw.
                    iconCache[card.Id] = null;
                }
            }

            if (scaledIcon != null)
            {
                context.SetSourcePixbuf(scaledIcon, x, y);
                context.Context.PaintWithAlpha(1);
            }
        }

        void DrawDismissButton(CustomDrawContext context, RectangleD bounds, bool isHovered)
        {
            double centerX = bounds.X + bounds.Width / 2;
            double centerY = bounds.Y + bounds.Height / 2;
            // Half the width: 10 px for the 20 px bounds built in RecalculateWindowSizes.
            double dismissRadius = bounds.Width / 2;

            if (isHovered)
            {
                context.SetColor(theme.DismissHoverBgColor);
                context.Context.Arc(centerX, centerY, dismissRadius, 0, 2 * Math.PI);
                context.Fill();
            }

            context.SetColor(isHovered ? theme.DismissHoverColor : theme.DismissColor);
            context.LineWidth = 2;
            // Each stroke of the cross runs 5 px from the centre in both directions.
            const int CrossSize = 5;
            context.MoveTo(centerX - CrossSize, centerY - CrossSize);
            context.LineTo(centerX + CrossSize, centerY + CrossSize);
            context.Stroke();

            context.MoveTo(centerX + CrossSize, centerY - CrossSize);
            context.LineTo(centerX - CrossSize, centerY + CrossSize);
            context.Stroke();
        }

        void DrawFooter(CustomDrawContext context)
        {
            string dismissAllText = Translator.GetString("Dismiss All");

            context.SetColor(dismissAllHovered ? theme.FooterHoverColor : theme.FooterColor);

            var markup = new PangoStyle {
                Text = dismissAllText,
                ExactSize = 10
            };
            
            var textSize = textMeasurement.MeasureMarkup(context.Layout,
                markup, null, EllipsizeMode.None);

            var alloc = Allocation;
            // The footer starts at the bottom of the last card, or below the header band when no
            // cards are laid out.
            double footerStartY = cardBounds.Count > 0 ? cardBounds[cardBounds.Count - 1].Bottom : alloc.Y + 20 + 36;
            double footerHeight = (alloc.Y + alloc.Height) - footerStartY;
            double textX = alloc.X + (alloc.Width - textSize.Width) / 2;
            double textY = footerStartY + (footerHeight - textSize.Height) / 2;

            context.MoveTo(textX, textY);
            context.ShowLayout();
        }

        protected override void OnMotionNotifyEvent(object o, Gtk.MotionNotifyEventArgs args)
        {
            if (!Visible)
                return;

            base.OnMotionNotifyEvent(o, args);

            double mouseX = args.Event.X;
            double mouseY = args.Event.Y;

            int oldCardIndex = hoveredCardIndex;
            int oldDismissIndex = hoveredDismissIndex;
            bool oldDismissAllHovered = dismissAllHovered;

            hoveredCardIndex = -1;
            hoveredDismissIndex = -1;
            dismissAllHovered = false;

            // Dismiss buttons lie inside card rectangles, so they are tested first; a card counts
            // as hovered only when no button is under the pointer.
            for (int index = 0; index < dismissBounds.Count; index++)
            {
                if (dismissBounds[index].Contains(mouseX, mouseY))
                {
                    hoveredDismissIndex = index;
                    break;
                }
            }

            if (hoveredDismissIndex == -1)
            {
                for (int index = 0; index < cardBounds.Count; index++)
                {
                    if (cardBounds[index].Contains(mouseX, mouseY))
                    {
                        hoveredCardIndex = index;
                        break;
                    }
                }
            }

            if (dismissAllBounds.Contains(mouseX, mouseY))
                dismissAllHovered = true;

            // Redraws only when a hover state actually changed.
            if (oldCardIndex != hoveredCardIndex || oldDismissIndex != hoveredDismissIndex ||
                oldDismissAllHovered != dismissAllHovered)
                QueueDrawIdle();
        }

        protected override void OnButtonPressEvent(object o, Gtk.ButtonPressEventArgs args)
        {
            if (!Visible)
                return;

            base.OnButtonPressEvent(o, args);

            double mouseX = args.Event.X;
            double mouseY = args.Event.Y;

            for (int index = 0; index < dismissBounds.Count; index++)
            {
                // A click counts as dismiss only for cards with CanDismiss; otherwise it falls
                // through to the card check below.
                if (visibleCards[index].CanDismiss && dismissBounds[index].Contains(mouseX, mouseY))
                {
                    DismissCard(visibleCards[index]);
                    args.RetVal = true;
                    return;
                }
            }

            for (int index = 0; index < cardBounds.Count; index++)
            {
                if (cardBounds[index].Contains(mouseX, mouseY))
                {
                    var card = visibleCards[index];
                    BusinessDomain.FeedbackProvider.TrackEvent("FrontPage", "ExecuteSetupCard", card.Id);
                    // Execute's result picks whether the success or the failure event is tracked.
                    bool success = card.Execute();
                    BusinessDomain.FeedbackProvider.TrackEvent("FrontPage", success ? "ExecuteSetupCardSuccess" : "ExecuteSetupCardFailed", card.Id);
                    args.RetVal = true;
                    return;
                }
            }

            // Checked last, because it lies outside the card rectangles.
            if (dismissAllBounds.Contains(mouseX, mouseY))
            {
                DismissAll();
                args.RetVal = true;
            }
        }

        void OnCardRequestRefresh(object sender, EventArgs e)
        {
            Refresh(true);
        }
    }
}
