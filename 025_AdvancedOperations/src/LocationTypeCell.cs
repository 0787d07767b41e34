/*
 * Draws one time slot of a booking sheet row that stands for a location type. Render fills a bar
 * that blends from green to red as the share of occupied locations grows, and labels it with a
 * count chosen by the view type. RenderForeground draws one labelled span across the columns given
 * by the row's layout. When the current booking profile bills daily, both passes shift the drawing
 * right by 13 hours' share of the slot. The row keeps rectangles of drawn details and the span's
 * bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;

#nullable disable

internal sealed class LocationTypeCell :
  TimeSlotCell
{
  /// <summary>
  /// The icon is shared by every cell. It is loaded on the first foreground draw that needs it and
  /// reused after that.
  /// </summary>
  private static Cairo.Surface iconSurface;
  /// <summary>
  /// Picks the label text in Render, and whether a slot with no occupants is skipped.
  /// </summary>
  private BookingSheetLocationTypeViewType viewType;

  public LocationTypeCell(DateTime startTime, TimeSpan duration, bool highlight)
    : base(startTime, duration, highlight)
  {
    this.comparer = new BasicComparer();
  }

  public BookingSheetLocationTypeViewType GetViewType() => this.viewType;

  public void SetViewType(BookingSheetLocationTypeViewType value) => this.viewType = value;

  public override void Render(CellContext context, StateType state, CellPosition position)
  {
    LocationRow row = this.boundObject as LocationRow;
    // Cells with no bound LocationRow, or a row with no bookings, fall back to the base rendering.
    if (row?.GetBookings() == null)
    {
      base.Render(context, state, position);
    }
    else
    {
      TimeSpan dayOffset = TimeSpan.Zero;
      // Example: for a 24-hour slot, the ratio is 13/24, so a 100 px cell starts its bar at
      // (int)54.16 = 54 px.
      if (BookingProfile.GetCurrent().BillingInterval == BillingInterval.Daily)
        dayOffset = TimeSpan.FromHours(13.0);
      // The end of the slot. A detail counts only if it departs at or after this time.
      DateTime referenceTime = this.StartTime.Add(this.Duration);
      // Flattens the details of every booking that match the row's type. Each detail's Parent is
      // set to its booking, which changes the detail object. The list is sorted by arrival, with
      // the latest departure first on ties, and then only details occupying this slot are kept.
      List<BookingDetail> list = row.GetBookings()
        .SelectMany(booking => booking.AdditionalDetails
          .Where(detail => LocationTypeCell.MatchesLocationType(row, detail))
          .Select(detail =>
          {
            detail.Parent = booking;
            return detail;
          }))
        .OrderBy(detail => detail.Arrival)
        .ThenByDescending(detail => detail.Departure)
        .ToList()
        .Where(detail => this.IsOccupiedOn(detail, referenceTime))
        .ToList();
      int count = list.Count;
      // In the Occupied view, an empty slot draws nothing, not even the faded background.
      if (count == 0 && this.GetViewType() == BookingSheetLocationTypeViewType.Occupied)
        return;
      double offsetRatio = dayOffset.TotalSeconds / this.Duration.TotalSeconds;
      int left = (int) (context.Area.Width * offsetRatio);
      ListView.CachedColumn cachedColumn = context.ColumnCache[position.Column];
      // Example: with two 100 px columns and a left of 54, the width is 46 + 54 = 100. The bar is
      // one slot wide but starts mid-cell. In the last column there is no next part, so the width
      // stays 46.
      int width = cachedColumn.Width - left;
      if (position.Column < context.ColumnCache.Length - 1)
      {
        cachedColumn = context.ColumnCache[position.Column + 1];
        int nextColumnPart = (int) (cachedColumn.Width * (dayOffset.TotalSeconds / this.Duration.TotalSeconds));
        width += nextColumnPart;
      }
      RectangleI textArea = new RectangleI(left, 0, width, context.Area.Height);
      long locationsCount = row.GetLocationsCount();
      double occupancy = 0.0;
      // The share is capped at 1. With zero locations it stays 0, so the slot draws as free.
      if (locationsCount > 0L)
        occupancy = Math.Min(1.0, (double) count / (double) locationsCount);
      ColorD freeColor = ColorPalette.SoftGreenTone();
      // Example: 3 occupied of 4 gives an occupancy of 0.75, three quarters of the way to red. A
      // slot with no occupants is faded to alpha 0.3.
      ColorD color = freeColor.AlphaBlend(ColorPalette.SoftRedTone(), occupancy);
      if (count == 0)
        color.A = 0.3;
      // Example: with a height of 20 and an occupancy of 0.75, fillTop is 20 - 15 = 5. That is
      // above 4, so only the bottom corners are rounded. drawFill is true because 15 > 4, while
      // fills of 4 px or less are not drawn.
      int fillTop = context.Area.Height - (int) (occupancy * (double) context.Area.Height);
      CairoCorners fillCorners = fillTop > 4 ? CairoCorners.BottomLeft | CairoCorners.BottomRight : CairoCorners.All;
      bool drawFill = context.Area.Height - fillTop > 4;
      // The order is a lighter full-height background, then the occupancy fill, then the darker
      // outlines, so each layer paints over the one before it.
      context.Context.SetColor(color.ColorShade(1.15));
      context.Context.RoundedRectangle((double) (left + 1), 0.0, (double) (width - 1), (double) context.Area.Height, 4.0, CairoCorners.All);
      context.Context.Fill();
      if (drawFill)
      {
        context.Context.SetColor(color);
        context.Context.RoundedRectangle((double) (left + 1), (double) fillTop, (double) (width - 1), (double) (context.Area.Height - fillTop), 4.0, fillCorners);
        context.Context.Fill();
      }
      context.Context.LineWidth = 1.0;
      if (drawFill)
      {
        context.Context.SetColor(color.ColorShade(0.7));
        // The half-pixel offsets and the 1 px shrink put 1 px Cairo strokes on whole pixels inside
        // the filled shape.
        context.Context.RoundedRectangle((double) (left + 1) + 0.5, (double) fillTop + 0.5, (double) (width - 1 - 1), (double) (context.Area.Height - fillTop - 1), 3.0, fillCorners);
        context.Context.Stroke();
      }
      context.Context.SetColor(color.ColorShade(0.4));
      context.Context.RoundedRectangle((double) (left + 1) + 0.5, 0.5, (double) (width - 1 - 1), (double) (context.Area.Height - 1), 3.0, CairoCorners.All);
      context.Context.Stroke();
      // No label is drawn when the area is 18 px wide or less.
      if (textArea.Width > 18)
      {
        string text;
        switch (this.GetViewType())
        {
          case BookingSheetLocationTypeViewType.Total:
            // Total shows the location count minus the occupied count. Total, Free and Occupancy
            // give null when there are no locations, and the blank check below then skips the
            // text.
            text = locationsCount <= 0L ? (string) null : (locationsCount - (long) count).ToString();
            break;
          case BookingSheetLocationTypeViewType.Occupied:
            text = count.ToString();
            break;
          case BookingSheetLocationTypeViewType.Free:
            text = locationsCount <= 0L ? (string) null : string.Format(StringResolver.ResolveString(-1290933011), (object) (locationsCount - (long) count), (object) locationsCount);
            break;
          case BookingSheetLocationTypeViewType.Occupancy:
            // Free and Occupancy share one format string. Free passes free and total, while
            // Occupancy passes occupied and total.
            text = locationsCount <= 0L ? (string) null : string.Format(StringResolver.ResolveString(-1290933011), (object) count, (object) locationsCount);
            break;
          default:
            // Any other view type value throws.
            throw new ArgumentOutOfRangeException();
        }
        if (!string.IsNullOrWhiteSpace(text))
        {
          string markup = this.parentColumn.ParentListView.QueryCellStyle(state, position).GetMarkup(text);
          // The width is in Pango units, leaving 8 px of padding, and text that is too long is
          // ellipsized at the end.
          int layoutWidth = (int) ((textArea.Width - 8) * Pango.Scale.PangoScale);
          context.Layout.Width = layoutWidth;
          context.Layout.Ellipsize = Pango.EllipsizeMode.End;
          context.Layout.Alignment = Pango.Alignment.Left;
          context.Layout.SetMarkup(markup);
          int textWidth;
          int textHeight;
          context.Layout.GetPixelSize(out textWidth, out textHeight);
          // The text is centred both ways inside the shifted text area, using the measured pixel
          // size.
          context.Context.MoveTo((double) (textArea.X + (textArea.Width - textWidth) / 2), (double) ((textArea.Height - textHeight) / 2));
          Cairo.Color textColor = context.Theme.Colors.GetWidgetColor(context.TextAsForeground ? GtkColorClass.Foreground : GtkColorClass.Text, state);
          // Text is faded when the widget is insensitive or the slot has no occupants.
          textColor.A = context.Sensitive && count > 0 ? 1.0 : 0.3;
          context.Context.SetColor(textColor);
          PangoCairoHelper.ShowLayout(context.Context, context.Layout);
        }
      }
      // Stores each drawn detail's rectangle in widget coordinates under its DetailId. A rectangle
      // already stored from an earlier column is unioned in, so one entry covers the detail's
      // whole run across slots.
      foreach (BookingDetail bookingDetail in list)
      {
        RectangleI rectangle = new RectangleI(context.Area.X + left + 1, context.Area.Y, width - 1, context.Area.Height);
        RectangleI existing;
        if (row.GetRectangles().TryGetValue(bookingDetail.DetailId, out existing))
          rectangle.Union(existing);
        row.GetRectangles()[bookingDetail.DetailId] = rectangle;
      }
    }
  }

  public override void RenderForeground(CellContext context, StateType state, CellPosition position)
  {
    // Rows that are not a LocationRow get only the base foreground.
    if (!(this.boundObject is LocationRow row))
    {
      base.RenderForeground(context, state, position);
    }
    else
    {
      // Only the column equal to Value1 draws the span, and Value2 is the column where it ends.
      if (row.GetLayout() != null && row.GetLayout().Value1 == position.Column)
      {
        int width = 0;
        int left;
        // A span that starts and ends in this column fills the cell less 2 px, with no day offset.
        if (row.GetLayout().Value2 == position.Column)
        {
          left = 0;
          width = context.Area.Width - 2;
        }
        else
        {
          TimeSpan time = TimeSpan.Zero;
          if (BookingProfile.GetCurrent().BillingInterval == BillingInterval.Daily)
            time = TimeSpan.FromHours(13.0);
          double offsetRatio = time.TotalSeconds / this.Duration.TotalSeconds;
          left = (int) (context.Area.Width * offsetRatio);
          int skipped = left;
          // The first column adds its width minus the offset, and middle columns add their full
          // width. The Value2 column adds only the offset share. Example: with 100 px columns,
          // daily billing, Value1 = 2 and Value2 = 4, the width is 46 + 100 + 54 = 200.
          for (int index = position.Column; index < context.ColumnCache.Length; ++index)
          {
            ListView.CachedColumn cachedColumn = context.ColumnCache[index];
            if (index >= row.GetLayout().Value2)
            {
              double endRatio = time.TotalSeconds / this.Duration.TotalSeconds;
              width += (int) (cachedColumn.Width * endRatio);
              break;
            }
            width += cachedColumn.Width - skipped;
            skipped = 0;
          }
        }
        RectangleI textArea = new RectangleI(left, 0, width, context.Area.Height);
        // The bounds are stored on the row shifted by the cell's origin, while drawing uses
        // coordinates local to the cell.
        row.SetBounds(new RectangleI(context.Area.X + left, context.Area.Y, width, context.Area.Height));
        ColorD color = ColorPalette.LightGreenShade();
        context.Context.SetColor(color);
        context.Context.RoundedRectangle((double) left, 0.0, (double) width, (double) context.Area.Height, 3.0, CairoCorners.All);
        context.Context.Fill();
        context.Context.LineWidth = 1.0;
        context.Context.SetColor(color.ColorShade(0.4));
        context.Context.RoundedRectangle((double) left + 0.5, 0.5, (double) (width - 1), (double) (context.Area.Height - 1), 3.0, CairoCorners.All);
        context.Context.Stroke();
        // A spanning label gets the 16 px icon, placed 5 px in and centred vertically, when more
        // than 26 px is available. The text area then moves right by 21 px.
        if (row.GetLayout().Value2 != position.Column && textArea.Width - 10 > 16)
        {
          if (LocationTypeCell.iconSurface == null)
            LocationTypeCell.iconSurface = FormHelper.LoadImage(StringResolver.ResolveString(-1290932406)).Pixbuf.ToSurface();
          context.Context.SetSourceSurface(LocationTypeCell.iconSurface, textArea.X + 5, textArea.Y + (textArea.Height - 16) / 2);
          context.Context.Paint();
          int iconWidth = 21;
          textArea.X = textArea.X + iconWidth;
          textArea.Width = textArea.Width - iconWidth;
        }
        if (textArea.Width > 18)
        {
          // Single-column spans and multi-column spans use different translated labels.
          string markup = this.parentColumn.ParentListView.QueryCellStyle(state, position).GetMarkup(row.GetLayout().Value2 == position.Column ? Translator.GetString(StringResolver.ResolveString(-1290933086)) : Translator.GetString(StringResolver.ResolveString(-1290932400)));
          int layoutWidth = (int) ((textArea.Width - 8) * Pango.Scale.PangoScale);
          context.Layout.Width = layoutWidth;
          context.Layout.Ellipsize = Pango.EllipsizeMode.End;
          context.Layout.Alignment = Pango.Alignment.Left;
          context.Layout.SetMarkup(markup);
          int height;
          context.Layout.GetPixelSize(out int _, out height);
          // Unlike the count label in Render, this text is left-aligned 4 px in, centred only
          // vertically.
          context.Context.MoveTo((double) (textArea.X + 4), (double) ((textArea.Height - height) / 2));
          Cairo.Color textColor = context.Theme.Colors.GetWidgetColor(context.TextAsForeground ? GtkColorClass.Foreground : GtkColorClass.Text, state);
          textColor.A = context.Sensitive ? 1.0 : 0.3;
          context.Context.SetSourceRGBA(textColor.R, textColor.G, textColor.B, textColor.A);
          PangoCairoHelper.ShowLayout(context.Context, context.Layout);
        }
      }
      // The base foreground is drawn for LocationRow cells too, after the span.
      base.RenderForeground(context, state, position);
    }
  }

  private static bool MatchesLocationType(LocationRow row, BookingDetail detail)
  {
    long? locationTypeId = detail.LocationTypeId;
    long? rowLocationTypeId = row.GetLocationType()?.Id;
    // The ids match when they are equal, or when both are null. Deleted and transferred details
    // never count.
    return locationTypeId == rowLocationTypeId && !detail.BookingStatus.IsIn<BookingStatus>(BookingStatus.Deleted, BookingStatus.Transfered);
  }

  /// <summary>
  /// A detail occupies the slot if it arrived at or before the slot's start and departs at or after
  /// the slot's end. Example: a one-day slot starting on day 5 counts a stay from day 3 to day 6
  /// 00:00, but not one leaving on day 5 at 12:00. A missing date means not occupied.
  /// </summary>
  private bool IsOccupiedOn(BookingDetail detail, DateTime referenceTime)
  {
    DateTime? arrivalDate = detail.ArrivalDate;
    if (!arrivalDate.HasValue || arrivalDate.Value > this.StartTime)
      return false;
    DateTime? departureDate = detail.DepartureDate;
    if (!departureDate.HasValue)
      return false;
    return referenceTime <= departureDate.Value;
  }
}
