/*
 * Draws one sale detail as a rounded row: the item name as a title, an optional note line, and a
 * right-aligned price line fitted into the space left at the bottom. The constructor picks a
 * localized name and unit when a language is given, and the list view sets allocation, theme, size
 * and edge flags before each draw. Highlight starts a 250 ms fade from the highlight colours to
 * the theme colours. The colour getters compute the blend and clear the highlight once it expires,
 * and OnDraw keeps queueing redraws until then. CalculateItemHeight measures the three text styles
 * so every row gets the same height.
 */
using System;

using Cairo;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Business.Geometry;
using Warehouse.Widgets.CustomDraw.Themes;
using Warehouse.Data;

namespace Warehouse.Widgets.CustomDraw
{
    public class OrderListViewItem : CustomDrawableContainer
    {
        /// <summary>
        /// Measures this row's texts. The static cache below serves only CalculateItemHeight, which
        /// all rows share.
        /// </summary>
        private readonly PangoTextSizeMeasurementCache cache = new PangoTextSizeMeasurementCache();

        private static readonly PangoTextSizeMeasurementCache staticCache = new PangoTextSizeMeasurementCache();

        private readonly string itemName2;
        private readonly string itemMU2;
        /// <summary>
        /// Colours the fade starts from; set by Highlight.
        /// </summary>
        private ColorD? startColorBG;
        private ColorD? startColorFG;
        /// <summary>
        /// Deadline of the current fade. It is null when there is no highlight, and the colour
        /// getters clear it once it has passed.
        /// </summary>
        private DateTime? highlightToTime;
        /// <summary>
        /// Shown in place of the note while it is non-blank. It is not cleared when the fade ends;
        /// only the next Highlight(true) call replaces it.
        /// </summary>
        private string highlightMessage;
        private readonly Warehouse.Business.Operations.OperationDetail detail;
        private int fontSize;
        private bool isFirst;
        private bool isLast;
        private OrderListTheme theme = OrderListTheme.Default;

        public OrderListViewItem(
            object parent, Warehouse.Business.Operations.OperationDetail detail, int fontSize, string language)
            : base(parent)
        {
            this.detail = detail;
            this.fontSize = fontSize;

            // Localization is used only with a non-blank language and a positive item id.
            // Otherwise the names stored on the detail are shown.
            if (!string.IsNullOrWhiteSpace(language) && detail.ItemId > 0)
            {
                var item = Item.Cache.GetById(detail.ItemId);

                var set = LocalizationSet.Cache.GetForEntity<Item>(
                    item.Id);

                this.itemName2 = set.GetLocalizedPropertyValue(
                    item, () => item.Name2, language);
                this.itemMU2 = set.GetSuggestedPropertyValue(
                    () => item.MUnit, detail.MUnitName, language);
            }
            else
            {
                this.itemName2 = detail.ItemName;
                this.itemMU2 = detail.MUnitName;
            }
        }

        public Warehouse.Business.Operations.OperationDetail Detail
        {
            get { return detail; }
        }

        public int FontSize
        {
            get { return fontSize; }
            set { fontSize = value; }
        }

        public bool IsFirst
        {
            get { return isFirst; }
            set { isFirst = value; }
        }

        public bool IsLast
        {
            get { return isLast; }
            set { isLast = value; }
        }

        public bool IsHighlighted
        {
            get { return highlightToTime != null; }
        }

        public OrderListTheme Theme
        {
            get { return theme; }
            set 
            {
                if (theme == null) throw new ArgumentNullException("value");

                theme = value; 
            }
        }

        /// <summary>
        /// Maps font levels 1 to 4 to title sizes. Any other value, including 0 or anything above
        /// 4, gets the largest style. The note and money styles below use the same mapping.
        /// </summary>
        private static PangoStyle GetTitleStyle(int fontSize)
        {
            switch (fontSize)
            {
                case 1:
                    return new PangoStyle { ExactSize = 10 };
                case 2:
                    return new PangoStyle { ExactSize = 13, Bold = true };
                case 3:
                    return new PangoStyle { ExactSize = 16, Bold = true };
                case 4:
                    return new PangoStyle { ExactSize = 19, Bold = true };
                default:
                    return new PangoStyle { ExactSize = 21, Bold = true };
            }
        }
        
        private static PangoStyle GetNoteStyle(int fontSize)
        {
            switch (fontSize)
            {
                case 1:
                    return new PangoStyle { ExactSize = 8 };
                case 2:
                    return new PangoStyle { ExactSize = 9 };
                case 3:
                    return new PangoStyle { ExactSize = 10, Bold = true };
                case 4:
                    return new PangoStyle { ExactSize = 13, Bold = true };
                default:
                    return new PangoStyle { ExactSize = 16, Bold = true };
            }
        }

        private static PangoStyle GetMoneyStyle(int fontSize)
        {
            switch (fontSize)
            {
                case 1:
                    return new PangoStyle { ExactSize = 9 };
                case 2:
                    return new PangoStyle { ExactSize = 10 };
                case 3:
                    return new PangoStyle { ExactSize = 13, Bold = true };
                case 4:
                    return new PangoStyle { ExactSize = 16, Bold = true };
                default:
                    return new PangoStyle { ExactSize = 19, Bold = true };
            }
        }

        /// <summary>
        /// Row height always reserves one title line, one note line and one money line, even for
        /// rows without a note, plus 8 pixels. The 8 matches the 2-pixel margins OnDraw uses above
        /// the title, after the title, after the note and below the money line. Measuring an
        /// underscore keeps the height independent of any row's text.
        /// </summary>
        internal static int CalculateItemHeight(Pango.Layout layout, int fontSize)
        {
            var headerHeight = staticCache.MeasureMarkup(
                layout, GetTitleStyle(fontSize).GetMarkup("_"), null).Height;
            var noteHeight = staticCache.MeasureMarkup(
                layout, GetNoteStyle(fontSize).GetMarkup("_"), null).Height;
            var detailHeight = staticCache.MeasureMarkup(
                layout, GetMoneyStyle(fontSize).GetMarkup("_"), null).Height;

            return headerHeight + noteHeight + detailHeight + 8;
        }

        public override void OnDraw(CustomDrawContext context)
        {
            // Only the outer corners of the first and last rows are rounded, so the rows read as
            // one block.
            var borderCorners = CairoCorners.None;
            if (isFirst)
            {
                borderCorners |= CairoCorners.TopLeft | CairoCorners.TopRight;
            }
            if (isLast)
            {
                borderCorners |= CairoCorners.BottomLeft | CairoCorners.BottomRight;
            }

            context.SetColor(GetBackColor());
            var x = Allocation.X;
            var y = Allocation.Y;
            var width = Allocation.Width;
            var height = Allocation.Height;
            context.RoundedRectangle(
                x, y, width, height,
                theme.ItemBorderRadius, borderCorners, false);
            context.Fill();

            // Inner width.
            var innerWidth = width - 4;
            // A row narrower than its two 2-pixel side margins gets only its background.
            if (innerWidth < 0)
            {
                return;
            }

            // Starting position.
            var currentTop = y + 2;

            // Item name.
            context.Layout.Alignment = Pango.Alignment.Left;
            context.SetColor(GetForeColor());
            if (!string.IsNullOrWhiteSpace(itemName2))
            {
                // Nothing sets text between the measure call and ShowLayout, so drawing relies on
                // the measure call leaving the markup in context.Layout. The title is cut with an
                // ellipsis at the inner width.
                var size = cache.MeasureMarkup(
                    context.Layout, GetTitleStyle(fontSize).GetMarkup(itemName2), innerWidth, Pango.EllipsizeMode.End);
                context.MoveTo(x + 2, y + 2);
                context.ShowLayout();
                currentTop += 2 + size.Height;
            }

            // Discount - applies to item, detail.
            var note = string.Empty;
            // The note is chosen in this order: the highlight message, then discount plus note,
            // then the note alone, then the discount alone. For example, Discount −5 with Note
            // "gift" gives "-" followed by Percent.ToString(5), then " | gift".
            if (!string.IsNullOrEmpty(detail.Note) ||
                !Number.IsZero(detail.Discount) ||
                !string.IsNullOrWhiteSpace(highlightMessage))
            {
                if (!string.IsNullOrWhiteSpace(highlightMessage))
                {
                    note = highlightMessage;
                }
                else if (!string.IsNullOrEmpty(detail.Note) && 
                    !Number.IsZero(detail.Discount))
                {
                    note =
                        (detail.Discount < 0 ? "-" : string.Empty) +
                        Percent.ToString(-detail.Discount) +
                        " | " + detail.Note;
                }
                else if (!string.IsNullOrEmpty(detail.Note))
                {
                    note = detail.Note;
                }
                else
                {
                    note = 
                        (detail.Discount < 0 ? "-" : string.Empty) +
                        Percent.ToString(-detail.Discount);
                }
                var size = cache.MeasureMarkup(
                    context.Layout, GetNoteStyle(fontSize).SetText(note), innerWidth);
                // The width is given in Pango units (pixels times the Pango scale), so the note is
                // laid out within the inner width.
                context.Layout.Width = (int)(innerWidth * Pango.Scale.PangoScale);
                context.MoveTo(x + 2, currentTop);
                context.ShowLayout();
                currentTop += 2 + size.Height;
            }

            // Available height for money - always bein drawn.
            var availableHeightForMoney =
                y + height - currentTop - 2;

            // Money - applies to detail.
            var unitPrice =
                Currency.ToString(detail.PriceOutPlusVAT);
            var value =
                Currency.ToString(detail.TotalPlusVAT);
            // Negative item ids show dashes instead of prices.
            if (detail.ItemId < 0)
            {
                unitPrice = "-";
                value = "-";
            }
            // Quantity 1 shows only the unit price. For example, quantity 3 with unit "pcs" gives
            // "3 pcs x <unit price> = <total>".
            var line =
                Number.IsEqualTo(detail.Quantity, 1) ?
                unitPrice :
                string.Format("{0} {1} x {2} = {3}", 
                    detail.Quantity, itemMU2, unitPrice, value);
            var style = GetMoneyStyle(fontSize);
            // Capping at the style's own size lets FitExactSizeMarkup fit the line into the inner
            // width and the height left below the note, without going larger than the money style.
            cache.MaxExactSize = style.ExactSize.Value;
            var lineSize = cache.FitExactSizeMarkup(
                context.Layout, style.SetText(line), (int)innerWidth, (int)availableHeightForMoney);
            context.Layout.Alignment = Pango.Alignment.Right;
            context.Layout.Width = (int)(innerWidth * Pango.Scale.PangoScale);
            // The price line is anchored to the bottom with a 2-pixel margin and right-aligned, so
            // prices line up at each row's lower right, however much space the note takes.
            context.MoveTo(x + 2, y + height - lineSize.Height - 2);
            context.ShowLayout();

            // While a fade is running, the row asks for another draw, which animates the colour
            // change.
            if (highlightToTime != null)
            {
                QueueDrawIdle();
            }
        }

        private ColorD GetBackColor()
        {
            var now = DateTime.Now;

            // Expiry is checked here, so IsHighlighted turns false only after a draw past the
            // deadline.
            if (highlightToTime != null && highlightToTime <= now)
            {
                highlightToTime = null;
            }

            if (highlightToTime == null || this.startColorBG == null)
            {
                return theme.ItemBgColor;
            }

            // Progress is the remaining share of the 250 ms fade: 1 right after Highlight and 0 at
            // the deadline. With 100 ms left it is 0.4, giving 40% highlight colour and 60% theme
            // colour.
            var progress = 
                (highlightToTime.Value - now).TotalMilliseconds / 250;
            var startColorBG = this.startColorBG.Value;
            var endColorBG = theme.ItemBgColor;
            return new ColorD(
                startColorBG.R * progress + endColorBG.R * (1 - progress),
                startColorBG.G * progress + endColorBG.G * (1 - progress),
                startColorBG.B * progress + endColorBG.B * (1 - progress));
        }

        private ColorD GetForeColor()
        {
            var now = DateTime.Now;

            // Same blend as GetBackColor, for the text colour. Whichever getter runs first after
            // the deadline clears it for both.
            if (highlightToTime != null && highlightToTime <= now)
            {
                highlightToTime = null;
            }

            if (highlightToTime == null || this.startColorFG == null)
            {
                return theme.ItemFgColor;
            }

            var progress =
                (highlightToTime.Value - now).TotalMilliseconds / 250;
            var startColorFG = this.startColorFG.Value;
            var endColorFG = theme.ItemFgColor;
            return new ColorD(
                startColorFG.R * progress + endColorFG.R * (1 - progress),
                startColorFG.G * progress + endColorFG.G * (1 - progress),
                startColorFG.B * progress + endColorFG.B * (1 - progress));
        }

        public OrderListViewItem Highlight(bool value, string message = null)
        {
            // False leaves any running fade and its message untouched.
            if (!value)
            {
                return this;
            }

            startColorBG = theme.ItemBgHighlightColor;
            startColorFG = theme.ItemFgHighlightColor;
            // Each call restarts the 250 ms fade and replaces the message, clearing it when none
            // is given.
            highlightToTime = DateTime.Now.AddMilliseconds(250);
            highlightMessage = message;

            QueueDrawIdle();

            return this;
        }
    }
}
