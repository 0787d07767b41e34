/*
 * Represents one order line on a kitchen display: it decides whether the line is shown, draws it
 * and moves it through its statuses. Create returns a row only when ShouldDisplay accepts the
 * line's current status. GetStatus, ShouldDisplay and Draw rank the status property keys the same
 * way: Served first, then ReadyToServe, then Preparing, and Waiting when none of these is in Added
 * state. Draw paints the row and stores the rectangles of the advance and recipe buttons, and
 * UpdateHover and HandleClick test against those rectangles, so no button responds until the row
 * has been drawn. AdvanceStatus adds status properties inside a database transaction, can first
 * ask for a weight that changes the line's quantity, and then commits the changes and records an
 * undo step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gtk;
using Cairo;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed partial class DetailRow
{
    /// <summary>
    /// The order that owns the line; AdvanceStatus commits and reloads its properties, and
    /// ApplyMeasuredQuantity reloads its details.
    /// </summary>
    private readonly RestaurantOrder order;
    /// <summary>
    /// Not readonly because ApplyMeasuredQuantity rebinds it to the reloaded instance with the same
    /// DetailId.
    /// </summary>
    private RestaurantOrderDetail detail;
    private readonly OrderDisplaySettings settings;
    private readonly KitchenDisplayPage page;
    private readonly ComplexRecipe recipe;

    /// <summary>
    /// Set on every Draw from the status and the matching AllowBump setting; it decides whether an
    /// advance button area is recorded.
    /// </summary>
    private bool canAdvance;
    private bool advanceHovered;
    /// <summary>
    /// Null until Draw runs and whenever advancing is not allowed, so hover and click then ignore
    /// the status button.
    /// </summary>
    private RectangleD? advanceButtonArea;

    private bool recipeHovered;
    /// <summary>
    /// Null until Draw runs and whenever the line has no recipe.
    /// </summary>
    private RectangleD? recipeButtonArea;

    /// <summary>
    /// Held for the caller through GetContainer and SetContainer; the row itself never reads it.
    /// </summary>
    private LineState container;

    /// <summary>
    /// Points to the static shared cache, so every row shares the same measurement results.
    /// </summary>
    private readonly PangoTextSizeMeasurementCache measureCache;

    private DetailRow(RestaurantOrder order, RestaurantOrderDetail detail, OrderDisplaySettings settings, KitchenDisplayPage page) {
        this.order = order;
        this.detail = detail;
        this.settings = settings;
        this.page = page;
        // The line's recipe, when its item has one, is offered through the recipe button.
        this.recipe = ComplexRecipe.GetAllByProductId(detail.ItemId).FirstOrDefault();
        this.measureCache = DetailRow.sharedMeasureCache;
    }

    /// <summary>
    /// Live age of the line, measured from its TimeStamp to the business clock's current time.
    /// </summary>
    private TimeSpan GetTimeSinceCreation() => BusinessDomain.Now - this.detail.TimeStamp;

    public TimeSpan GetElapsedTime() {
        // Once served, the elapsed time is frozen at the value stored on the served property.
        // Until then it keeps growing from the line's TimeStamp.
        OperationProperty servedProperty = System.Linq.Enumerable.FirstOrDefault(this.detail.Properties, (Func<OperationProperty, bool>) (p => p.Key == StringDecoder.Decode(-56702877) && p.Status == OperationProperty.StatusType.Added));
        if (servedProperty == null || !servedProperty.DateValue.HasValue)
            return this.GetTimeSinceCreation();
        // AdvanceStatus stores elapsed time as the fixed base date plus the elapsed span, so
        // subtracting the base gives the span back. For example, 12 minutes elapsed is stored as
        // the base plus 12 minutes and read here as 12 minutes.
        TimeSpan timeSpan = servedProperty.DateValue.Value - new DateTime(2000, 1, 1);
        return timeSpan;
    }

    /// <summary>
    /// One cache for every row, also used by the static MeasureHeight, so repeated markup is not
    /// measured again.
    /// </summary>
    private static readonly PangoTextSizeMeasurementCache sharedMeasureCache = new PangoTextSizeMeasurementCache();

    public static PangoTextSizeMeasurementCache GetMeasureCache() => DetailRow.sharedMeasureCache;

    public RestaurantOrderDetail GetDetail() => this.detail;

    public LineState GetContainer() => this.container;

    public void SetContainer(LineState value) => this.container = value;

    /// <summary>
    /// Maps the configured font size to the item name style. FontSize 1 gives Medium without bold;
    /// 2 and 3 give Large and ExtraLarge in bold; 4 and every other value give Huge in bold. The
    /// strikethrough flag is only passed through.
    /// </summary>
    private static PangoStyle GetItemStyle(bool strikethrough) {
        switch (KitchenDisplayConfig.Addin.FontSize) {
            case 1:
                return new PangoStyle {
                    Size = PangoStyle.TextSize.Medium,
                    Strikethrough = strikethrough
                };
            case 2:
                return new PangoStyle {
                    Size = PangoStyle.TextSize.Large,
                    Strikethrough = strikethrough,
                    Bold = true
                };
            case 3:
                return new PangoStyle {
                    Size = PangoStyle.TextSize.ExtraLarge,
                    Strikethrough = strikethrough,
                    Bold = true
                };
            case 4:
                return new PangoStyle {
                    Size = PangoStyle.TextSize.Huge,
                    Strikethrough = strikethrough,
                    Bold = true
                };
            default:
                return new PangoStyle {
                    Size = PangoStyle.TextSize.Huge,
                    Strikethrough = strikethrough,
                    Bold = true
                };
        }
    }

    /// <summary>
    /// Note text is generally one step smaller than item text. FontSize 1 and 2 give Medium; 3
    /// gives bold Medium; 4, 5 and other values give bold Large, ExtraLarge and Huge.
    /// </summary>
    private static PangoStyle GetNoteStyle(bool strikethrough) {
        switch (KitchenDisplayConfig.Addin.FontSize) {
            case 1:
            case 2:
                return new PangoStyle {
                    Size = PangoStyle.TextSize.Medium,
                    Strikethrough = strikethrough
                };
            case 3:
                return new PangoStyle {
                    Size = PangoStyle.TextSize.Medium,
                    Strikethrough = strikethrough,
                    Bold = true
                };
            case 4:
                return new PangoStyle {
                    Size = PangoStyle.TextSize.Large,
                    Strikethrough = strikethrough,
                    Bold = true
                };
            case 5:
                return new PangoStyle {
                    Size = PangoStyle.TextSize.ExtraLarge,
                    Strikethrough = strikethrough,
                    Bold = true
                };
            default:
                return new PangoStyle {
                    Size = PangoStyle.TextSize.Huge,
                    Strikethrough = strikethrough,
                    Bold = true
                };
        }
    }

    /// <summary>
    /// Style for the status button text, without bold: 1 gives Medium, 2 and 3 give Large, 4 and 5
    /// give ExtraLarge, and other values give Huge.
    /// </summary>
    private static PangoStyle GetStatusStyle() {
        switch (KitchenDisplayConfig.Addin.FontSize) {
            case 1:
                return new PangoStyle {
                    Size = PangoStyle.TextSize.Medium
                };
            case 2:
            case 3:
                return new PangoStyle {
                    Size = PangoStyle.TextSize.Large
                };
            case 4:
            case 5:
                return new PangoStyle {
                    Size = PangoStyle.TextSize.ExtraLarge
                };
            default:
                return new PangoStyle {
                    Size = PangoStyle.TextSize.Huge
                };
        }
    }

    /// <summary>
    /// Returns null when the current settings hide the line's status, so callers must check the
    /// result for null.
    /// </summary>
    public static DetailRow Create(RestaurantOrder order, RestaurantOrderDetail detail, OrderDisplaySettings settings, KitchenDisplayPage page) {
        return !DetailRow.ShouldDisplay(detail, settings) ? null : new DetailRow(order, detail, settings, page);
    }

    /// <summary>
    /// Only the highest status that is present is checked. A line carrying both the served and
    /// preparing keys is judged by DisplayWithServedStatus alone.
    /// </summary>
    private static bool ShouldDisplay(RestaurantOrderDetail detail, OrderDisplaySettings settings) {
        if (System.Linq.Enumerable.Any(detail.Properties, (Func<OperationProperty, bool>) (p => p.Key == StringDecoder.Decode(-56702877) && p.Status == OperationProperty.StatusType.Added))) {
            if (!settings.DisplayWithServedStatus)
                return false;
        }
        else if (System.Linq.Enumerable.Any(detail.Properties, (Func<OperationProperty, bool>) (p => p.Key == StringDecoder.Decode(-56702866) && p.Status == OperationProperty.StatusType.Added))) {
            if (!settings.DisplayWithReadyToServeStatus)
                return false;
        }
        else if (System.Linq.Enumerable.Any(detail.Properties, (Func<OperationProperty, bool>) (p => p.Key == StringDecoder.Decode(-56702909) && p.Status == OperationProperty.StatusType.Added))) {
            if (!settings.DisplayWithPreparingStatus)
                return false;
        }
        else if (!settings.DisplayWithWaitingStatus)
            return false;
        return true;
    }

    /// <summary>
    /// Row height is one item-size line plus one note-size line plus 6 pixels, measured with a
    /// fixed sample text. With an item height of 30 and a note height of 20 the result is 56. Above
    /// font size 5 two note lines are reserved, giving 76. A temporary layout is created and
    /// disposed only when the caller passes none.
    /// </summary>
    internal static int MeasureHeight(DetailListWidget widget, Pango.Layout existingLayout) {
        Pango.Layout layout = existingLayout ?? new Pango.Layout(widget.PangoContext);
        SizeI itemSize = sharedMeasureCache.MeasureMarkup(layout, DetailRow.GetItemStyle(false).GetMarkup(StringDecoder.Decode(-56702892)));
        SizeI noteSize = sharedMeasureCache.MeasureMarkup(layout, DetailRow.GetNoteStyle(false).GetMarkup(StringDecoder.Decode(-56702892)));
        if (existingLayout == null)
            layout.Dispose();
        int height = noteSize.Height + itemSize.Height + 6;
        return KitchenDisplayConfig.Addin.FontSize <= 5 ? height : itemSize.Height + noteSize.Height * 2 + 6;
    }

    /// <summary>
    /// A line listed in changedDetails (matched on Value1) returns MinValue. Otherwise the result
    /// is the later of the line's TimeStamp and the timestamps of its properties, skipping any
    /// property in excludedProperties by reference or by equal Id.
    /// </summary>
    public DateTime GetLatestTimestamp(List<OperationProperty> excludedProperties, List<ObjectsContainer<long, DateTime>> changedDetails) {
        if (System.Linq.Enumerable.Any(changedDetails, changed => changed.Value1 == this.detail.DetailId))
            return DateTime.MinValue;
        DateTime timeStamp = this.detail.TimeStamp;
        foreach (OperationProperty property in (IEnumerable<OperationProperty>) this.detail.Properties) {
            OperationProperty current = property;
            if (!System.Linq.Enumerable.Any(excludedProperties, (Func<OperationProperty, bool>) (p => p == current || p.Id == current.Id)) && current.Timestamp > timeStamp)
                timeStamp = current.Timestamp;
        }
        return timeStamp;
    }

    /// <summary>
    /// The status is the highest of the three keys that has a property in Added state, and Waiting
    /// when none does.
    /// </summary>
    public OrderStatus GetStatus() {
        if (System.Linq.Enumerable.Any(this.detail.Properties, (Func<OperationProperty, bool>) (p => p.Key == StringDecoder.Decode(-56702877) && p.Status == OperationProperty.StatusType.Added)))
            return OrderStatus.Served;
        if (System.Linq.Enumerable.Any(this.detail.Properties, (Func<OperationProperty, bool>) (p => p.Key == StringDecoder.Decode(-56702866) && p.Status == OperationProperty.StatusType.Added)))
            return OrderStatus.ReadyToServe;
        return System.Linq.Enumerable.Any(this.detail.Properties, (Func<OperationProperty, bool>) (p => p.Key == StringDecoder.Decode(-56702909) && p.Status == OperationProperty.StatusType.Added)) ? OrderStatus.Preparing : OrderStatus.Waiting;
    }

    /// <summary>
    /// Icons load on first use and are then shared by all rows for the life of the process.
    /// </summary>
    private static Surface recipeIcon;
    private static Surface returnIcon;
    private static Surface toGoIcon;

    public void Draw(Context cr, Pango.Layout layout, Gdk.Rectangle area, bool roundTop, bool roundBottom) {
        OperationProperty property = System.Linq.Enumerable.FirstOrDefault(this.detail.Properties, (Func<OperationProperty, bool>) (p => p.Key == StringDecoder.Decode(-56702877) && p.Status == OperationProperty.StatusType.Added));
        // Served lines use the frozen elapsed time stored on the served property. All other lines
        // use the live age.
        TimeSpan elapsed = property == null || !property.DateValue.HasValue ? this.GetTimeSinceCreation() : property.DateValue.Value - new DateTime(2000, 1, 1);
        bool isToGo = this.detail.OperationType > OperationType.ToGoOrder;
        bool isReturn = this.detail.OperationType > OperationType.ReturnFromException;
        ColorD colorD;
        if (isToGo)
            colorD = Colors.LightGray;
        else if (this.settings.EnableRedAlert && elapsed.TotalMilliseconds > this.settings.RedAlertAfter)
            colorD = new ColorD(248 / 255.0, 120 / 255.0, 120 / 255.0, 1.0);
        else if (this.settings.EnableYellowAlert && elapsed.TotalMilliseconds > this.settings.YellowAlertAfter)
            colorD = new ColorD(240 / 255.0, 196 / 255.0, 120 / 255.0, 1.0);
        else
            colorD = Colors.Honeydew.ColorShade(0.9);
        // Only the requested edges are rounded, so adjacent rows can join into one rounded block.
        CairoCorners cairoCorners = CairoCorners.None;
        if (roundTop)
            cairoCorners |= CairoCorners.TopLeft | CairoCorners.TopRight;
        if (roundBottom)
            cairoCorners |= CairoCorners.BottomLeft | CairoCorners.BottomRight;
        cr.SetColor(colorD);
        cr.RoundedRectangle((double) area.X, (double) area.Y, (double) area.Width, (double) area.Height, 4.0, cairoCorners);
        cr.Fill();
        PangoStyle statusStyle = DetailRow.GetStatusStyle();
        // Each branch sets the status text, whether the line may advance and the button color. A
        // status that cannot advance is drawn gray.
        if (property != null) {
            statusStyle.Text = this.settings.GetStatusDisplayText(OrderStatus.Served);
            this.canAdvance = false;
            colorD = Colors.LightGray;
        }
        else if (System.Linq.Enumerable.Any(this.detail.Properties, (Func<OperationProperty, bool>) (p => p.Key == StringDecoder.Decode(-56702866) && p.Status == OperationProperty.StatusType.Added))) {
            statusStyle.Text = this.settings.GetStatusDisplayText(OrderStatus.ReadyToServe);
            this.canAdvance = this.settings.AllowBumpWithReadyToServeStatus;
            colorD = this.canAdvance ? new ColorD(119 / 255.0, 156 / 255.0, 119 / 255.0, 1.0) : Colors.LightGray;
        }
        else if (System.Linq.Enumerable.Any(this.detail.Properties, (Func<OperationProperty, bool>) (p => p.Key == StringDecoder.Decode(-56702909) && p.Status == OperationProperty.StatusType.Added))) {
            statusStyle.Text = this.settings.GetStatusDisplayText(OrderStatus.Preparing);
            this.canAdvance = this.settings.AllowBumpWithPreparingStatus;
            colorD = this.canAdvance ? new ColorD(242 / 255.0, 196 / 255.0, 120 / 255.0, 1.0) : Colors.LightGray;
        }
        else {
            statusStyle.Text = this.settings.GetStatusDisplayText(OrderStatus.Waiting);
            this.canAdvance = this.settings.AllowBumpWithWaitingStatus;
            colorD = this.canAdvance ? Colors.LightGreen : Colors.LightGray;
        }
        layout.Ellipsize = Pango.EllipsizeMode.None;
        layout.Alignment = Pango.Alignment.Center;
        layout.SetMarkup(statusStyle);
        // The button width fits the wider of the status text and a time sample, plus 8 pixels. The
        // button is right-aligned with a 4 pixel margin.
        SizeI statusSize = sharedMeasureCache.MeasureMarkup(layout, statusStyle);
        SizeI timeSize = sharedMeasureCache.MeasureMarkup(layout, statusStyle.GetMarkup(StringDecoder.Decode(-56702884)));
        // The layout now holds the elapsed time, so the first ShowLayout below draws the time and
        // the status text is drawn beneath it.
        layout.SetMarkup(statusStyle.GetMarkup(elapsed.ToString(StringDecoder.Decode(-56702803))));
        RectangleD statusRect = new RectangleD {
            Width = System.Math.Max(statusSize.Width, timeSize.Width) + 8,
            Height = area.Height - 8,
            Y = area.Y + 4
        };
        statusRect.X = (double) area.X + (double) area.Width - statusRect.Width - 4.0;
        // The rectangle is recorded only when advancing is allowed, so a gray button does not
        // react to hover or clicks.
        this.advanceButtonArea = this.canAdvance ? new RectangleD?(statusRect) : null;
        cr.LineWidth = 1.0;
        cr.SetColor(this.advanceHovered ? colorD.ColorShade(0.8) : colorD);
        cr.RoundedRectangle(statusRect.X, statusRect.Y, statusRect.Width, statusRect.Height, 4.0, CairoCorners.All);
        cr.FillPreserve();
        cr.SetColor(colorD.ColorShade(0.55));
        cr.Stroke();
        cr.SetColor(this.canAdvance ? Colors.Black : Colors.DimGray);
        // Splits the spare height into three equal gaps around the two text lines. A 72 pixel
        // button with 20 pixel time and status lines gives gaps of 8.
        double spacing = (statusRect.Height - statusSize.Height - timeSize.Height - 8.0) / 3.0;
        layout.Width = (int) (statusRect.Width * Pango.Scale.PangoScale);
        cr.MoveTo(statusRect.X, statusRect.Y + 4.0 + spacing);
        PangoCairoHelper.ShowLayout(cr, layout);
        layout.SetMarkup(statusStyle);
        cr.MoveTo(statusRect.X, statusRect.Y + 4.0 + 2.0 * spacing + timeSize.Height);
        PangoCairoHelper.ShowLayout(cr, layout);
        // The recipe button sits left of the status button with a 4 pixel gap between them. It
        // holds a 16 pixel icon above a caption, with spacing worked out the same way as the
        // status button.
        if (this.recipe != null) {
            colorD = Colors.LightGray;
            layout.Ellipsize = Pango.EllipsizeMode.None;
            layout.Alignment = Pango.Alignment.Center;
            string markup = statusStyle.GetMarkup(Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56702788)));
            layout.SetMarkup(markup);
            SizeI recipeSize = sharedMeasureCache.MeasureMarkup(layout, markup);
            RectangleD recipeRect = new RectangleD {
                Width = recipeSize.Width + 8,
                Height = area.Height - 8,
                Y = area.Y + 4
            };
            recipeRect.X = (double) area.X + (double) area.Width - recipeRect.Width - statusRect.Width - 8.0;
            this.recipeButtonArea = recipeRect;
            cr.SetColor(this.recipeHovered ? colorD.ColorShade(0.8) : colorD);
            cr.RoundedRectangle(recipeRect.X, recipeRect.Y, recipeRect.Width, recipeRect.Height, 4.0, CairoCorners.All);
            cr.FillPreserve();
            cr.SetColor(colorD.ColorShade(0.55));
            cr.Stroke();
            double iconSpacing = (recipeRect.Height - recipeSize.Height - 16.0 - 8.0) / 3.0;
            if (DetailRow.recipeIcon == null)
                DetailRow.recipeIcon = FormHelper.LoadImage(StringDecoder.Decode(-56702833)).Pixbuf.ToSurface();
            cr.SetSourceSurface(DetailRow.recipeIcon, (int) (recipeRect.X + (recipeRect.Width - 16.0) / 2.0), (int) (recipeRect.Y + 4.0 + iconSpacing));
            cr.Paint();
            layout.Width = (int) (recipeRect.Width * Pango.Scale.PangoScale);
            cr.SetColor(Colors.Black);
            cr.MoveTo(recipeRect.X, recipeRect.Y + 4.0 + 2.0 * iconSpacing + 16.0);
            PangoCairoHelper.ShowLayout(cr, layout);
        }
        else
            this.recipeButtonArea = null;
        // Width left for the name and note after the status button, the recipe button if present,
        // and margins. If nothing is left, the row stops after drawing its buttons.
        double textWidth = (double) area.Width - statusRect.Width - 2.0 - 4.0;
        textWidth -= this.recipeButtonArea.HasValue ? this.recipeButtonArea.Value.Width + 4.0 : 0.0;
        if (textWidth < 0.0)
            return;
        // A quantity of exactly 1 shows the name alone; any other quantity is shown in front of
        // the name.
        string itemName = Warehouse.Data.Number.IsEqualTo(this.detail.Quantity, 1.0) ? this.detail.ItemName : this.detail.Quantity.ToString() + StringDecoder.Decode(-56702746) + this.detail.ItemName;
        PangoStyle itemStyle = DetailRow.GetItemStyle(isToGo);
        int x = area.X + 2;
        // For these lines an 18 pixel strip on the left is kept for the icon and the text is
        // colored. The shown code never sets strikethrough here, but the item and note styles take
        // the isToGo flag as their strikethrough value.
        if (isToGo) {
            textWidth -= 18.0;
            x += 18;
            itemStyle.Color = isReturn ? Colors.DarkRed : Colors.DarkOrange;
        }
        layout.Alignment = Pango.Alignment.Left;
        layout.Ellipsize = Pango.EllipsizeMode.End;
        bool sizeReduced;
        SizeI nameSize;
        // The layout is measured at twice the available width so the natural width shows through.
        // The size drops one step while the name is too wide, but never below Large. For example,
        // a 260 pixel name in a 200 pixel space steps down from Huge; if it still does not fit at
        // Large, the end ellipsis set on the layout shortens it when drawn at the real width.
        do {
            sizeReduced = false;
            layout.Width = (int) (textWidth * 2.0 * Pango.Scale.PangoScale);
            layout.SetMarkup(itemStyle.SetText(itemName, true));
            nameSize = this.measureCache.MeasureMarkup(layout, itemStyle.SetText(itemName, true), new double?(textWidth * 2.0), Pango.EllipsizeMode.End);
            if (nameSize.Width > textWidth && itemStyle.Size > PangoStyle.TextSize.Large) {
                itemStyle.Size--;
                sizeReduced = true;
            }
        } while (sizeReduced);
        layout.Width = (int) (textWidth * Pango.Scale.PangoScale);
        cr.SetColor(Colors.Black);
        cr.MoveTo((double) x, (double) (area.Y + 2));
        PangoCairoHelper.ShowLayout(cr, layout);
        if (isToGo) {
            if (this.detail.OperationType > OperationType.ReturnFromException) {
                if (DetailRow.returnIcon == null)
                    DetailRow.returnIcon = FormHelper.LoadImage(StringDecoder.Decode(-56702740)).Pixbuf.ToSurface();
                // Centers the 16 pixel icon against the name line. A 30 pixel name gives an offset
                // of (34 - 16) / 2 = 9.
                cr.SetSourceSurface(DetailRow.returnIcon, area.X + 2, area.Y + (System.Math.Max(nameSize.Height + 4, 16) - 16) / 2);
                cr.Paint();
            }
            else if (this.detail.OperationType > OperationType.ToGoOrder) {
                if (DetailRow.toGoIcon == null)
                    DetailRow.toGoIcon = FormHelper.LoadImage(StringDecoder.Decode(-56702773)).Pixbuf.ToSurface();
                cr.SetSourceSurface(DetailRow.toGoIcon, area.X + 2, area.Y + (System.Math.Max(nameSize.Height + 4, 16) - 16) / 2);
                cr.Paint();
            }
        }
        // The note fills the space below the name and wraps by character.
        string note = this.detail.Note;
        if (string.IsNullOrWhiteSpace(note))
            return;
        layout.Ellipsize = Pango.EllipsizeMode.None;
        layout.Wrap = Pango.WrapMode.Char;
        PangoStyle noteStyle = DetailRow.GetNoteStyle(isToGo);
        if (isToGo)
            noteStyle.Color = isReturn ? Colors.DarkRed : Colors.DarkOrange;
        int noteTop = area.Y + 4 + nameSize.Height;
        int noteHeight = area.Y + area.Height - noteTop - 2;
        // The note style shrinks one step at a time down to Medium while it is taller than the
        // free space. At Medium it is cut to the lines that fit instead, and the loop then stops
        // without measuring again.
        do {
            sizeReduced = false;
            layout.Width = (int) (textWidth * Pango.Scale.PangoScale);
            layout.SetMarkup(noteStyle.SetText(note, true));
            SizeI noteSize = this.measureCache.MeasureMarkup(layout, noteStyle.SetText(note, true), new double?(textWidth), Pango.EllipsizeMode.None);
            if (noteSize.Height > noteHeight) {
                if (noteStyle.Size > PangoStyle.TextSize.Medium) {
                    noteStyle.Size--;
                    sizeReduced = true;
                }
                else {
                    // Uses the average line height. A 90 pixel note with 3 lines in a 50 pixel
                    // space gives a 30 pixel line height and 1 visible line.
                    int lineHeight = noteSize.Height / layout.LineCount;
                    int visibleLines = noteHeight / lineHeight;
                    if (visibleLines > 0) {
                        int length = 0;
                        for (int index = 0; index < visibleLines; ++index)
                            length += layout.LinesReadOnly[index].Length;
                        // Pango line lengths count UTF-8 bytes, so the text is cut in bytes and
                        // then decoded. Its last three characters are replaced by a suffix, and
                        // text shorter than three characters becomes empty.
                        note = Encoding.UTF8.GetString(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(Encoding.UTF8.GetBytes(note), length))).TrimEnd();
                        note = note.Length < 3 ? string.Empty : note.Substring(0, note.Length - 3) + StringDecoder.Decode(-56702756);
                        layout.SetMarkup(noteStyle.SetText(note, true));
                    }
                }
            }
        } while (sizeReduced);
        layout.Width = (int) (textWidth * Pango.Scale.PangoScale);
        cr.Save();
        // The clip keeps any note text that still overflows inside the note rectangle.
        cr.Rectangle((double) (area.X + 2), (double) noteTop, textWidth, (double) noteHeight);
        cr.Clip();
        cr.SetColor(Colors.Black);
        cr.MoveTo((double) (area.X + 2), (double) noteTop);
        PangoCairoHelper.ShowLayout(cr, layout);
        cr.Restore();
    }

    /// <summary>
    /// Returns true when either button's hover state flipped, so the caller redraws only when
    /// needed. Buttons with no recorded area keep their old hover flag.
    /// </summary>
    public bool UpdateHover(Gdk.EventMotion evnt) {
        bool changed = false;
        bool hovered;
        if (this.advanceButtonArea.HasValue) {
            hovered = this.advanceButtonArea.Value.Contains(evnt.X, evnt.Y);
            bool wasHovered = this.advanceHovered;
            this.advanceHovered = hovered;
            changed |= hovered != wasHovered;
        }
        if (this.recipeButtonArea.HasValue) {
            hovered = this.recipeButtonArea.Value.Contains(evnt.X, evnt.Y);
            bool wasHovered = this.recipeHovered;
            this.recipeHovered = hovered;
            changed |= hovered != wasHovered;
        }
        return changed;
    }

    /// <summary>
    /// The advance button is tested before the recipe button. Returns true when a button consumed
    /// the click; changed is set only through AdvanceStatus.
    /// </summary>
    public bool HandleClick(Gdk.EventButton evnt, ref bool changed) {
        if (this.advanceButtonArea.HasValue && this.advanceButtonArea.Value.Contains(evnt.X, evnt.Y)) {
            this.AdvanceStatus(ref changed, null);
            return true;
        }
        if (this.recipeButtonArea.HasValue && this.recipeButtonArea.Value.Contains(evnt.X, evnt.Y)) {
            this.ShowRecipe();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves the line forward one status, or several in one call when steps are skipped or a
    /// targetStatus is given. A null targetStatus makes every comparison with it false, so the
    /// steps themselves decide how far to go.
    /// </summary>
    public void AdvanceStatus(ref bool changed, OrderStatus? targetStatus) {
        // Lines carrying any non-deleted served-key property cannot advance, so the switch below
        // never runs for a Served line.
        if (System.Linq.Enumerable.Any(this.detail.Properties, (Func<OperationProperty, bool>) (p => p.Key == StringDecoder.Decode(-56702877) && p.Status != OperationProperty.StatusType.Deleted)))
            return;
        bool isToGo = this.detail.OperationType > OperationType.ToGoOrder;
        OperationPropertiesEventArgs args = new OperationPropertiesEventArgs();
        using (DbTransaction transaction = new DbTransaction(BusinessDomain.DataAccessProvider, System.Data.IsolationLevel.ReadCommitted)) {
            // Without a matching operation the method leaves before Complete, so nothing is
            // committed.
            if (!Operation.GetIdByDetailId(this.detail.DetailId, this.detail.OperationType).HasValue)
                return;
            bool advanceAgain;
            do {
                advanceAgain = false;
                TimeSpan elapsed = this.GetTimeSinceCreation();
                // Re-read on every pass, so the property added on the previous pass is seen and
                // the next step follows.
                OrderStatus status = this.GetStatus();
                if (status >= targetStatus)
                    break;
                OperationProperty property;
                switch (status) {
                    case OrderStatus.Preparing:
                        // A cancelled or rejected measurement breaks out of the switch without
                        // adding a property. The loop then ends, but any properties added earlier
                        // in this call are still committed.
                        if (this.settings.MeasureWithStartedPreparingStatus && !this.MeasureWeight(ref changed))
                            break;
                        property = new OperationProperty {
                            Key = StringDecoder.Decode(-56702866),
                            DateValue = new DateTime(2000, 1, 1).Add(elapsed)
                        };
                        this.detail.Properties.Add(property);
                        args.GetOperationProperties().Add(property);
                        // Continues straight to ReadyToServe when that step is turned off, for the
                        // lines marked by isToGo, or when the target lies beyond it.
                        if (!this.settings.UseReadyToServeStep || isToGo || targetStatus > OrderStatus.ReadyToServe)
                            advanceAgain = true;
                        break;
                    case OrderStatus.ReadyToServe:
                        if (this.settings.MeasureWithReadyToServeStatus && !this.MeasureWeight(ref changed))
                            break;
                        property = new OperationProperty {
                            Key = StringDecoder.Decode(-56702877),
                            DateValue = new DateTime(2000, 1, 1).Add(elapsed)
                        };
                        // Records the alert level reached at serving time: 2 for red, 1 for
                        // yellow, and no value otherwise.
                        if (this.settings.EnableRedAlert && elapsed.TotalMilliseconds > this.settings.RedAlertAfter)
                            property.IntValue = 2;
                        else if (this.settings.EnableYellowAlert && elapsed.TotalMilliseconds > this.settings.YellowAlertAfter)
                            property.IntValue = 1;
                        this.detail.Properties.Add(property);
                        args.GetOperationProperties().Add(property);
                        break;
                    default:
                        if (this.settings.MeasureWithWaitingStatus && !this.MeasureWeight(ref changed))
                            break;
                        property = new OperationProperty {
                            Key = StringDecoder.Decode(-56702909),
                            DateValue = new DateTime(2000, 1, 1).Add(elapsed)
                        };
                        this.detail.Properties.Add(property);
                        args.GetOperationProperties().Add(property);
                        // Continues past Preparing when that step is turned off, for the lines
                        // marked by isToGo, or when the target lies beyond it.
                        if (!this.settings.UsePreparingStep || isToGo || targetStatus > OrderStatus.Preparing)
                            advanceAgain = true;
                        break;
                }
            } while (advanceAgain);
            // The new properties are handed to the page, committed and reloaded inside the
            // transaction. The undo step is pushed only after the transaction block ends.
            this.page.AddPendingProperties(args);
            this.order.CommitProperties(true, false);
            this.order.ReLoadAllProperties();
            transaction.Complete();
        }
        this.page.PushUndo(args);
        // Sets changed when the new status makes the line hidden under the current settings.
        changed |= !DetailRow.ShouldDisplay(this.detail, this.settings);
    }

    /// <summary>
    /// Returns false only when the user cancels or the weight is rejected, which stops
    /// AdvanceStatus. Sale orders, and items without the configured measure tag, skip measuring and
    /// return true.
    /// </summary>
    private bool MeasureWeight(ref bool changed) {
        if (this.order.OperationType == OperationType.Sale)
            return true;
        if (this.settings.MeasureItemTagId.HasValue && !ItemsTag.ConnectionCache.CheckIfAssigned(this.detail.ItemId, this.settings.MeasureItemTagId.Value))
            return true;
        double weight;
        // Falls back to manual number entry when the electronic scale is turned off or cannot
        // measure this line.
        if (!BusinessDomain.AppConfiguration.ElectronicScaleEnabled || !this.detail.CheckMeasuringWeightIsAvailable()) {
            using (ChooseNumber dialog = new ChooseNumber(default(double?), false, true, this.settings.Language, null)) {
                using (new TranslationContext(this.settings.Language))
                    dialog.DialogControl.Title = Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56702678));
                if (dialog.Run() != ResponseType.Ok)
                    return false;
                weight = dialog.GetNumber();
            }
        }
        else {
            using (WeightMeasureDialog dialog = new WeightMeasureDialog(this.detail, this.settings.Language)) {
                if (dialog.Run() != ResponseType.Ok || !dialog.GetMeasuredWeight().HasValue)
                    return false;
                weight = dialog.GetMeasuredWeight().Value;
            }
        }
        return this.ApplyMeasuredQuantity(ref changed, weight);
    }

    private bool ApplyMeasuredQuantity(ref bool changed, double quantity) {
        // Negative weights are always rejected. Zero weights are rejected unless zero weight is
        // allowed.
        if (quantity < 0.0 || (!TouchScreenConfiguration.AllowMeasureZeroWeight && Warehouse.Data.Number.IsZero(quantity))) {
            MessageError.ShowDialog(Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56702718)), ErrorSeverity.Warning, null, MessageButtons.OK);
            return false;
        }
        // A false result from CheckForSavedModification marks the row as changed and lets
        // advancing go on; a true result shows a warning and stops it. The callback sets the
        // quantity, records the change, commits and reloads the details. It then rebinds detail to
        // the reloaded line with the same DetailId, or keeps the old one if none matches, so later
        // status properties go to the current instance.
        if (!this.order.CheckForSavedModification(() => {
            this.detail.Quantity = quantity;
            this.page.RecordChange(this.detail.DetailId);
            this.order.CommitChanges();
            this.order.DetailsLoaded = false;
            this.order.LoadDetails(false);
            this.detail = System.Linq.Enumerable.FirstOrDefault(this.order.Details, d => d.DetailId == this.detail.DetailId) ?? this.detail;
        }, true)) {
            changed = true;
            return true;
        }
        MessageError.ShowDialog(Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56710564)), ErrorSeverity.Warning, null, MessageButtons.OK);
        return false;
    }

    /// <summary>
    /// Only reachable when recipe is not null, since the recipe button area exists only then.
    /// </summary>
    private void ShowRecipe() {
        using (RecipePreviewDialog dialog = new RecipePreviewDialog(this.recipe, this.settings.Language))
            dialog.Run();
    }
}
