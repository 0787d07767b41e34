/*
 * Draws one time slot of a booking timeline inside a list-view row, for whichever booking object
 * that row is bound to. RenderBackground binds the row object and shades weekend slots. Render
 * picks one of five drawing routines from the bound object's type, and RenderForeground overlays a
 * marker for the current time. Each routine collects the booking details whose stay covers the
 * whole slot, counts or sums them, draws a rounded bar across the slot and centers a label when
 * the bar is wide enough. The nested filter classes carry the slot end and the owning cell, so
 * their methods can be passed straight to LINQ Count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cairo;
using Gtk;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;

abstract partial class TimeSlotCell : Warehouse.Component.ListView.Cell
{
	/// <summary>
	/// Start of the slot. Together with Duration it defines the half-open interval [StartTime,
	/// StartTime + Duration) used by ContainsTime and the current-time marker.
	/// </summary>
	protected DateTime StartTime;
	/// <summary>
	/// Every renderer divides by Duration.TotalSeconds, so it must be positive. A zero duration
	/// makes the offset factor NaN, or infinite under daily billing.
	/// </summary>
	protected TimeSpan Duration;
	protected bool IsHighlighted;

	/// <summary>
	/// The slot's time and length are fixed here; the object being drawn is bound per row at render
	/// time.
	/// </summary>
	protected TimeSlotCell (DateTime date, TimeSpan period, bool isHighlighted) : base (null)
	{
		StartTime = date;
		Duration = period;
		IsHighlighted = isHighlighted;
	}

	public DateTime GetStartTime()
	{
		return StartTime;
	}
	
	public TimeSpan GetDuration()
	{
		return Duration;
	}

	/// <summary>
	/// Combines the background, foreground and full-row flags, matching the three render stages
	/// overridden below.
	/// </summary>
	public override ListCellRenderMode SupportedRenderModes {
		get {
			return ListCellRenderMode.Background|
			       ListCellRenderMode.Foreground|
			       ListCellRenderMode.FullRow;
		}
	}
	
	/// <summary>
	/// The exclusive end of the slot, the same value the renderers compute inline as
	/// StartTime.Add(Duration).
	/// </summary>
	public DateTime GetEndTime()
	{
		return StartTime.Add(Duration);
	}

	public override void RenderBackground (Warehouse.Component.ListView.CellContext context, StateType state, CellPosition pos)
	{
		// The slot is drawn for the row's object (its summary row or location row), bound first.
		BindListItem (pos.Row);
		base.RenderBackground (context, state, pos);
				
		// Only the start day is tested, so a slot that starts on a Friday stays unshaded even if
		// it runs into Saturday. The gray fill leaves two pixels on the right and one at the
		// bottom unpainted.
		if (StartTime.DayOfWeek.IsIn(DayOfWeek.Saturday, DayOfWeek.Sunday)) {
			context.Context.SetColor(ColorPalette.NeutralGray());
			context.Context.Rectangle(0, 0, context.Area.Width-2, context.Area.Height-1);
			context.Context.Fill();
		}
	}

	public override void Render (Warehouse.Component.ListView.CellContext context, StateType state, CellPosition pos)
	{
		// Each supported row type is tried in turn and the first match draws. A bound object of
		// any other type, or null, leaves only the background.
		BookingLocation location = boundObject as BookingLocation;
		if(location != null) {
			RenderBookingLocation (location, context, state, pos);
			return;
		}

		BookingLocationItem locationItem = boundObject as BookingLocationItem;
		if(locationItem != null) {
			RenderLocationItem (locationItem, context, state, pos);
			return;
		}

		BookingSheetLocation sheetLocation = boundObject as BookingSheetLocation;
		if(sheetLocation != null) {
			RenderSheetLocation (sheetLocation, context, state, pos);
			return;
		}

		BookingLocationInfo locationInfo = boundObject as BookingLocationInfo;
		if(locationInfo != null) {
			RenderLocationInfo (locationInfo, context, state, pos);
			return;
		}
		
		BookingLocation2 occupancyLocation = boundObject as BookingLocation2;
		if(occupancyLocation != null) {
			RenderLocationOccupancy (occupancyLocation, context, state, pos);
		}
	}

	/// <summary>
	/// Draws a uniform green bar for a location row. Its label is GetLocationId() minus the number
	/// of confirmed stays that cover the whole slot.
	/// </summary>
	private void RenderBookingLocation(BookingLocation location, CellContext context,
	                                                 StateType state, CellPosition pos)
	{
		// Under daily billing the bar starts 13 hours into this slot and reaches 13 hours into the
		// next column. Otherwise the offset is zero and the bar fills exactly this column.
		TimeSpan offsetHours = TimeSpan.Zero;
		if(BookingProfile.GetCurrent().BillingInterval == BillingInterval.Daily)
			offsetHours = TimeSpan.FromHours(13);
		
		DateTime slotEnd = StartTime.Add(Duration);
		
		List<Booking> bookings = location.GetBookings();
		// Each booking is cast to the detailed operation type, so a booking of any other type
		// throws InvalidCastException; a null list counts as zero. A detail counts only if it
		// arrives at or before the slot start and departs at or after the slot end.
		int bookedCount = bookings == null ? 0 : bookings
			.SelectMany(b => ((OperationWithPropertiesBase<BookingSaleDetail, BookingDetail>) b).AdditionalDetails)
			.Count(d => d.ArrivalDate <= StartTime && slotEnd <= d.DepartureDate && d.BookingStatus == BookingStatus.Confirmed);
		
		// Worked example: 13 h over a 24 h slot gives 0.5417. With area and column widths of 48, x
		// = 26 and x2 = 48 - 26 = 22, and the next column adds 26, so the bar is 48 wide, starting
		// at 26.
		double offsetFactor = (offsetHours.TotalSeconds/Duration.TotalSeconds);
		int x = (int)((double)(context.Area.Width) * offsetFactor);
		int x2 = context.ColumnCache[pos.Column].Width - x;

		// The last column has no neighbour to extend into, so there the bar ends at the column
		// edge with width x2 = column width - x.
		if (pos.Column < context.ColumnCache.Length-1) {
			double nextOffsetFactor = (offsetHours.TotalSeconds/Duration.TotalSeconds);
			x2 += (int)((double)(context.ColumnCache[pos.Column+1].Width) * nextOffsetFactor);
		}
				
		// The rectangle is x wide offset and x2 wide; only its X and Width are used, for the label
		// threshold and for centering.
		RectangleI allocation = new RectangleI(x, 0, x2, context.Area.Height);

		ColorD color = ColorPalette.SoftGreenTone();
		color.A = 0.3;						
		// The fill is a lightened green with alpha 0.3. The outline uses a 0.4 shade, inset by
		// half a pixel so the 1-pixel stroke lands on whole pixels.
		context.Context.SetColor (color.ColorShade(1.15));
		context.Context.RoundedRectangle (x+1, 0, x2-1, context.Area.Height, 4, CairoCorners.All, false);
		context.Context.Fill ();
				
		context.Context.LineWidth = 1;
		context.Context.SetColor (color.ColorShade(0.4));
		context.Context.RoundedRectangle (x+1+0.5, 0.5, x2-1-1, context.Area.Height-1, 3, CairoCorners.All, false);
		context.Context.Stroke ();

		// No label is drawn on bars 18 pixels wide or narrower. The layout width leaves 4 pixels
		// on each side, is converted to Pango units, and longer text is ellipsized at the end.
		if (allocation.Width > 18) {
			long available = location.GetLocationId() - bookedCount;
			string markupText = available.ToString();
			string markup = parentColumn.ParentListView.QueryCellStyle (state, pos).GetMarkup (markupText);		
			int width = (int)((allocation.Width - 8) * Pango.Scale.PangoScale);
			context.Layout.Width = width;
			context.Layout.Ellipsize = Pango.EllipsizeMode.End;
			context.Layout.Alignment = Pango.Alignment.Left;
			context.Layout.SetMarkup (markup);
					
			int lWith, lHeight;
			context.Layout.GetPixelSize (out lWith, out lHeight);
			// Centers the measured text in the bar horizontally and in the row vertically.
			context.Context.MoveTo (allocation.X+(allocation.Width-lWith)/2, (allocation.Height-lHeight)/2);
			
			// The text color comes from the theme for the current state, as foreground or text
			// color depending on TextAsForeground.
			Cairo.Color c = context.Theme.Colors.GetWidgetColor(context.TextAsForeground ? GtkColorClass.Foreground : GtkColorClass.Text, state);
			context.Context.SetColor (c);
			PangoCairoHelper.ShowLayout (context.Context, context.Layout);
		}
	}

	/// <summary>
	/// Sums the guests of stays that are Pending, WaitForApprove or Approved and cover the whole
	/// slot. It draws the same green bar as RenderBookingLocation but labels it with guest totals.
	/// </summary>
	private void RenderLocationItem(BookingLocationItem locationItem, CellContext context,
	                                              StateType state, CellPosition pos)
	{
		BookingProfile profile = BookingProfile.GetCurrent();
		TimeSpan offsetHours = TimeSpan.Zero;
		if(profile.BillingInterval == BillingInterval.Daily)
			offsetHours = TimeSpan.FromHours(13);
		
		DateTime slotEnd = StartTime.Add(Duration);
		
		List<Booking> bookings = locationItem.GetBookings();
		List<BookingDetail> activeDetails = bookings == null ? null : bookings
			.SelectMany(b => ((OperationWithPropertiesBase<BookingSaleDetail, BookingDetail>) b).AdditionalDetails)
			.Where(s => s.ArrivalDate <= StartTime && slotEnd <= s.DepartureDate
			            && s.BookingStatus.IsIn(BookingStatus.Pending, BookingStatus.WaitForApprove, BookingStatus.Approved)).ToList();
		// A null booking list becomes an empty list, so the sums below give zero rather than
		// failing.
		if(activeDetails == null)
			activeDetails = new List<BookingDetail>();
		
		double offsetFactor = (offsetHours.TotalSeconds/Duration.TotalSeconds);
		int x = (int)((double)(context.Area.Width) * offsetFactor);
		int x2 = context.ColumnCache[pos.Column].Width - x;

		if (pos.Column < context.ColumnCache.Length-1) {
			double nextOffsetFactor = (offsetHours.TotalSeconds/Duration.TotalSeconds);
			x2 += (int)((double)(context.ColumnCache[pos.Column+1].Width) * nextOffsetFactor);
		}
				
		RectangleI allocation = new RectangleI(x, 0, x2, context.Area.Height);

		ColorD color = ColorPalette.SoftGreenTone();
		color.A = 0.3;						
		context.Context.SetColor (color.ColorShade(1.15));
		context.Context.RoundedRectangle (x+1, 0, x2-1, context.Area.Height, 4, CairoCorners.All, false);
		context.Context.Fill ();
				
		context.Context.LineWidth = 1;
		context.Context.SetColor (color.ColorShade(0.4));
		context.Context.RoundedRectangle (x+1+0.5, 0.5, x2-1-1, context.Area.Height-1, 3, CairoCorners.All, false);
		context.Context.Stroke ();

		if (allocation.Width > 18) {
			string markupText;
			// Without the children setting only adults are summed. With it, both totals are shown;
			// for example, 3 adults and 1 child give 3A 1K.
			if(!profile.EnableNumberOfChildren) {
				long? totalQuantity = activeDetails.Sum(d => d.Adults);
				markupText = totalQuantity.ToString();
			} else {
				markupText = String.Format("{0}A {1}K",
				                           activeDetails.Sum(d => d.Adults),
				                           activeDetails.Sum(d => d.Children));
			}
			string markup = parentColumn.ParentListView.QueryCellStyle (state, pos).GetMarkup (markupText);		
			int width = (int)((allocation.Width - 8) * Pango.Scale.PangoScale);
			context.Layout.Width = width;
			context.Layout.Ellipsize = Pango.EllipsizeMode.End;
			context.Layout.Alignment = Pango.Alignment.Left;
			context.Layout.SetMarkup (markup);
					
			int lWith, lHeight;
			context.Layout.GetPixelSize (out lWith, out lHeight);
			context.Context.MoveTo (allocation.X+(allocation.Width-lWith)/2, (allocation.Height-lHeight)/2);
			
			Cairo.Color c = context.Theme.Colors.GetWidgetColor(context.TextAsForeground ? GtkColorClass.Foreground : GtkColorClass.Text, state);
			context.Context.SetColor (c);
			PangoCairoHelper.ShowLayout (context.Context, context.Layout);
		}
	}

	/// <summary>
	/// Draws a bar filled from the bottom in proportion to checked-in stays, tinted by the same
	/// ratio, and labels it with the checked-in count.
	/// </summary>
	private void RenderSheetLocation(BookingSheetLocation sheetLocation, CellContext context,
	                                                         StateType state, CellPosition pos)
	{
		// The filter holds the cell and the slot end, so its instance methods can serve directly
		// as Count predicates.
		BookingFilter filter = new BookingFilter ();
		filter.Owner = this;
		
		TimeSpan offsetHours = TimeSpan.Zero;
		if(BookingProfile.GetCurrent().BillingInterval == BillingInterval.Daily)
			offsetHours = TimeSpan.FromHours(13);
		
		filter.EndTime = StartTime.Add(Duration);
		
		List<Booking> bookings = sheetLocation.GetBookings();
		// Active means CheckedIn and booked means Confirmed, and both require the stay to cover
		// the whole slot, so a detail counts toward at most one of the two totals.
		int activeBookingsCount = bookings == null ? 0 : bookings
			.SelectMany(b => ((OperationWithPropertiesBase<BookingSaleDetail, BookingDetail>) b).AdditionalDetails)
			.Count(filter.IsActiveInSlot);
		List<Booking> allBookings = sheetLocation.GetBookings();
		int bookingsCount = allBookings == null ? 0 : allBookings
			.SelectMany(b => ((OperationWithPropertiesBase<BookingSaleDetail, BookingDetail>) b).AdditionalDetails)
			.Count(filter.IsBookedInSlot);

		double offsetFactor = (offsetHours.TotalSeconds/Duration.TotalSeconds);
		int x = (int)((double)(context.Area.Width) * offsetFactor);
		int x2 = context.ColumnCache[pos.Column].Width - x;

		if (pos.Column < context.ColumnCache.Length-1) {
			double nextOffsetFactor = (offsetHours.TotalSeconds/Duration.TotalSeconds);
			x2 += (int)((double)(context.ColumnCache[pos.Column+1].Width) * nextOffsetFactor);
		}
				
		RectangleI allocation = new RectangleI(x, 0, x2, context.Area.Height);
		
		// Capacity is GetBookingId() minus the confirmed count. If capacity is zero or negative
		// the fill stays 0; otherwise the ratio is capped at 1. For example, 10 - 2 = 8 with 2
		// checked in gives 0.25.
		long totalBookings = sheetLocation.GetBookingId() - bookingsCount;
		double percentColored = 0;
		if(totalBookings > 0)
			percentColored = Math.Min(1, (double)activeBookingsCount/(double)totalBookings);

		var bookingColor = ColorPalette.SoftGreenTone();
		var orderColor = ColorPalette.SoftRedTone();
		
		// Green and red are mixed with percentColored as the weight, and the alpha is then reset
		// to 0.3 whatever the blend produced.
		ColorD color = bookingColor.AlphaBlend(orderColor, percentColored);
		color.A = 0.3;
		
		// yprog is the top edge of the filled part, measured from the top of the cell. With height
		// 20 and ratio 0.25, yprog = 20 - 5 = 15, so the bottom 5 pixels are filled.
		int yprog = context.Area.Height - (int)(percentColored * context.Area.Height);
		// The filled part rounds only its bottom corners unless it reaches within 4 pixels of the
		// top. It is drawn only when it is taller than 4 pixels, so a 0 ratio draws nothing, while
		// the 5-pixel example is drawn.
		var basicCorners = yprog > 4 ? CairoCorners.Bottom: CairoCorners.All;
		var allCorners = context.Area.Height - yprog > 4;
		
		// Drawing order matters: the pale full bar first, then the filled part, then its outline,
		// and finally the full outline stroked over everything.
		context.Context.SetColor (color.ColorShade(1.15));
		context.Context.RoundedRectangle (x+1, 0, x2-1, context.Area.Height, 4, CairoCorners.All, false);
		context.Context.Fill ();
		
		if(allCorners) {
			context.Context.SetColor (color);
			context.Context.RoundedRectangle (x+1, yprog, x2-1, context.Area.Height-yprog, 4, basicCorners, false);
			context.Context.Fill ();
		}
		
		context.Context.LineWidth = 1;
		
		if(allCorners) {
			context.Context.SetColor (color.ColorShade(0.7));
			context.Context.RoundedRectangle (x+1+0.5, 0.5+yprog, x2-1-1, context.Area.Height-yprog-1, 3, basicCorners, false);
			context.Context.Stroke ();
		}

		context.Context.SetColor (color.ColorShade(0.4));
		context.Context.RoundedRectangle (x+1+0.5, 0.5, x2-1-1, context.Area.Height-1, 3, CairoCorners.All, false);
		context.Context.Stroke ();

		if (allocation.Width > 18) {
			// The label is the checked-in count, not the ratio.
			string markupText = activeBookingsCount.ToString();
			string markup = parentColumn.ParentListView.QueryCellStyle (state, pos).GetMarkup (markupText);		
			int width = (int)((allocation.Width - 8) * Pango.Scale.PangoScale);
			context.Layout.Width = width;
			context.Layout.Ellipsize = Pango.EllipsizeMode.End;
			context.Layout.Alignment = Pango.Alignment.Left;
			context.Layout.SetMarkup (markup);
					
			int lWith, lHeight;
			context.Layout.GetPixelSize (out lWith, out lHeight);
			context.Context.MoveTo (allocation.X+(allocation.Width-lWith)/2, (allocation.Height-lHeight)/2);
			
			Cairo.Color c = context.Theme.Colors.GetWidgetColor(context.TextAsForeground ? GtkColorClass.Foreground : GtkColorClass.Text, state);
			context.Context.SetColor (c);
			PangoCairoHelper.ShowLayout (context.Context, context.Layout);
		}
	}

	/// <summary>
	/// Draws the same partly filled bar as RenderSheetLocation, but capacity comes from
	/// GetLocationId() and the label shows free places.
	/// </summary>
	private void RenderLocationInfo(BookingLocationInfo locationInfo, CellContext context,
	                                                StateType state, CellPosition pos)
	{
		CountFilter filter = new CountFilter ();
		filter.Owner = this;
		
		TimeSpan offsetHours = TimeSpan.Zero;
		if(BookingProfile.GetCurrent().BillingInterval == BillingInterval.Daily)
			offsetHours = TimeSpan.FromHours(13);

		filter.EndTime = StartTime.Add(Duration);
		
		List<Booking> bookings = locationInfo.GetBookings();
		int activeBookingsCount = bookings == null ? 0 : bookings
			.SelectMany(b => ((OperationWithPropertiesBase<BookingSaleDetail, BookingDetail>) b).AdditionalDetails)
			.Count(filter.IsActiveInSlot);
		List<Booking> allBookings = locationInfo.GetBookings();
		int bookingsCount = allBookings == null ? 0 : allBookings
			.SelectMany(b => ((OperationWithPropertiesBase<BookingSaleDetail, BookingDetail>) b).AdditionalDetails)
			.Count(filter.IsBookedInSlotByCount);

		double offsetFactor = (offsetHours.TotalSeconds/Duration.TotalSeconds);
		int x = (int)((double)(context.Area.Width) * offsetFactor);
		int x2 = context.ColumnCache[pos.Column].Width - x;

		if (pos.Column < context.ColumnCache.Length-1) {
			double nextOffsetFactor = (offsetHours.TotalSeconds/Duration.TotalSeconds);
			x2 += (int)((double)(context.ColumnCache[pos.Column+1].Width) * nextOffsetFactor);
		}
				
		RectangleI allocation = new RectangleI(x, 0, x2, context.Area.Height);

		long totalBookings = locationInfo.GetLocationId() - bookingsCount;
		double percentColored = 0;
		if(totalBookings > 0)
			percentColored = Math.Min(1, (double)activeBookingsCount/(double)totalBookings);

		var bookingColor = ColorPalette.SoftGreenTone();
		ColorD color = bookingColor.AlphaBlend(ColorPalette.SoftRedTone(), percentColored);
		color.A = 0.3;
		
		int yprog = context.Area.Height - (int)(percentColored * context.Area.Height);
		var basicCorners = yprog > 4 ? CairoCorners.Bottom: CairoCorners.All;
		var allCorners = context.Area.Height - yprog > 4;
		
		context.Context.SetColor(color.ColorShade(1.15));
		context.Context.RoundedRectangle(x+1, 0, x2-1, context.Area.Height, 4, CairoCorners.All, false);
		context.Context.Fill();
		
		if(allCorners) {
			context.Context.SetColor (color);
			context.Context.RoundedRectangle (x+1, yprog, x2-1, context.Area.Height-yprog, 4, basicCorners, false);
			context.Context.Fill ();
		}
				
		context.Context.LineWidth = 1;
		
		if(allCorners) {
			context.Context.SetColor (color.ColorShade(0.7));
			context.Context.RoundedRectangle (x+1+0.5, 0.5+yprog, x2-1-1, context.Area.Height-yprog-1, 3, basicCorners, false);
			context.Context.Stroke ();
		}
		
		context.Context.SetColor(color.ColorShade(0.4));
		context.Context.RoundedRectangle(x+1+0.5, 0.5, x2-1-1, context.Area.Height-1, 3, CairoCorners.All, false);
		context.Context.Stroke ();

		if (allocation.Width > 18) {
			// Free places are capacity minus checked-in; for example, 8 - 2 shows 6. Only the fill
			// ratio is capped, so this number can go below zero.
			long available = totalBookings-activeBookingsCount;
			string markupText = available.ToString();
			string markup = parentColumn.ParentListView.QueryCellStyle (state, pos).GetMarkup (markupText);		
			int width = (int)((allocation.Width - 8) * Pango.Scale.PangoScale);
			context.Layout.Width = width;
			context.Layout.Ellipsize = Pango.EllipsizeMode.End;
			context.Layout.Alignment = Pango.Alignment.Left;
			context.Layout.SetMarkup (markup);
					
			int lWith, lHeight;
			context.Layout.GetPixelSize (out lWith, out lHeight);
			context.Context.MoveTo (allocation.X+(allocation.Width-lWith)/2, (allocation.Height-lHeight)/2);
			
			Cairo.Color c = context.Theme.Colors.GetWidgetColor(context.TextAsForeground ? GtkColorClass.Foreground : GtkColorClass.Text, state);
			context.Context.SetColor (c);
			PangoCairoHelper.ShowLayout (context.Context, context.Layout);
		}
	}
	
	/// <summary>
	/// Draws the same bar as RenderLocationInfo but labels it with the fill ratio as a percentage;
	/// for example, 0.25 becomes 25 before formatting.
	/// </summary>
	private void RenderLocationOccupancy(BookingLocation2 location, CellContext context,
	                                                   StateType state, CellPosition pos)
	{
		OccupancyFilter filter = new OccupancyFilter ();
		filter.Owner = this;
		
		TimeSpan offsetHours = TimeSpan.Zero;
		if(BookingProfile.GetCurrent().BillingInterval == BillingInterval.Daily)
			offsetHours = TimeSpan.FromHours(13);

		filter.EndTime = StartTime.Add(Duration);
		
		List<Booking> bookings = location.GetBookings();
		int activeBookingsCount = bookings == null ? 0 : bookings
			.SelectMany(b => ((OperationWithPropertiesBase<BookingSaleDetail, BookingDetail>) b).AdditionalDetails)
			.Count(filter.IsActiveInSlot);
		List<Booking> allBookings = location.GetBookings();
		int bookingsCount = allBookings == null ? 0 : allBookings
			.SelectMany(b => ((OperationWithPropertiesBase<BookingSaleDetail, BookingDetail>) b).AdditionalDetails)
			.Count(filter.IsBookedInSlotByStatus);

		double offsetFactor = (offsetHours.TotalSeconds/Duration.TotalSeconds);
		int x = (int)((double)(context.Area.Width) * offsetFactor);
		int x2 = context.ColumnCache[pos.Column].Width - x;

		if (pos.Column < context.ColumnCache.Length-1) {
			double nextOffsetFactor = (offsetHours.TotalSeconds/Duration.TotalSeconds);
			x2 += (int)((double)(context.ColumnCache[pos.Column+1].Width) * nextOffsetFactor);
		}
				
		RectangleI allocation = new RectangleI(x, 0, x2, context.Area.Height);

		long totalBookings = location.GetLocationId() - bookingsCount;
		double percentColored = 0;
		if(totalBookings > 0)
			percentColored = Math.Min(1, (double)activeBookingsCount/(double)totalBookings);

		var bookingColor = ColorPalette.SoftGreenTone();
		ColorD color = bookingColor.AlphaBlend(ColorPalette.SoftRedTone(), percentColored);
		color.A = 0.3;
		
		int yprog = context.Area.Height - (int)(percentColored * context.Area.Height);
		var basicCorners = yprog > 4 ? CairoCorners.Bottom: CairoCorners.All;
		var allCorners = context.Area.Height - yprog > 4;
		
		context.Context.SetColor (color.ColorShade(1.15));
		context.Context.RoundedRectangle (x+1, 0, x2-1, context.Area.Height, 4, CairoCorners.All, false);
		context.Context.Fill ();
		
		if(allCorners) {
			context.Context.SetColor (color);
			context.Context.RoundedRectangle (x+1, yprog, x2-1, context.Area.Height-yprog, 4, basicCorners, false);
			context.Context.Fill ();
		}
				
		context.Context.LineWidth = 1;
		
		if(allCorners) {
			context.Context.SetColor (color.ColorShade(0.7));
			context.Context.RoundedRectangle (x+1+0.5, 0.5+yprog, x2-1-1, context.Area.Height-yprog-1, 3, basicCorners, false);
			context.Context.Stroke ();
		}
		
		context.Context.SetColor (color.ColorShade(0.4));
		context.Context.RoundedRectangle (x+1+0.5, 0.5, x2-1-1, context.Area.Height-1, 3, CairoCorners.All, false);
		context.Context.Stroke ();

		if (allocation.Width > 18) {
			double percent = percentColored * 100;
			// Both the number format and the suffix are fetched from StringResolver by id.
			string markupText = percent.ToString(StringResolver.ResolveString(-1290933117)) + StringResolver.ResolveString(-1290933100);
			string markup = parentColumn.ParentListView.QueryCellStyle (state, pos).GetMarkup (markupText);		
			int width = (int)((allocation.Width - 8) * Pango.Scale.PangoScale);
			context.Layout.Width = width;
			context.Layout.Ellipsize = Pango.EllipsizeMode.End;
			context.Layout.Alignment = Pango.Alignment.Left;
			context.Layout.SetMarkup (markup);
					
			int lWith, lHeight;
			context.Layout.GetPixelSize (out lWith, out lHeight);
			context.Context.MoveTo (allocation.X+(allocation.Width-lWith)/2, (allocation.Height-lHeight)/2);
			
			Cairo.Color c = context.Theme.Colors.GetWidgetColor(context.TextAsForeground ? GtkColorClass.Foreground : GtkColorClass.Text, state);
			context.Context.SetColor (c);
			PangoCairoHelper.ShowLayout (context.Context, context.Layout);
		}
	}
	
	/// <summary>
	/// Marks the current time with a vertical line when it falls inside this slot, then lets the
	/// base class draw its foreground on top.
	/// </summary>
	public override void RenderForeground (CellContext ctx, StateType state, CellPosition pos)
	{
		DateTime now = BusinessDomain.Now;
		if (now >= StartTime && now < StartTime.Add(Duration)) {
			// The line sits at now's share of the slot. For example, 06:00 in a 24-hour slot
			// starting at midnight gives 0.25, which on a 48-pixel area puts it at x = 12.
			double offPerc = (now - StartTime).TotalSeconds / Duration.TotalSeconds;
            int x = (int)(ctx.Area.Width * offPerc);
			
			ctx.Context.LineWidth = 1;
			// Antialiasing is off so the 1-pixel line stays crisp, and it is restored before the
			// base foreground draws.
			ctx.Context.Antialias = Antialias.None;
			ctx.Context.SetColor (ColorPalette.DarkRedTone());
			ctx.Context.MoveTo (x, 0);
			ctx.Context.LineTo (x, ctx.Area.Height);
			ctx.Context.Stroke ();
			ctx.Context.Antialias = Antialias.Default;
		}
		
		base.RenderForeground (ctx, state, pos);
	}

	/// <summary>
	/// Half-open test: a time equal to the slot end belongs to the next slot, so adjacent slots
	/// never both claim it.
	/// </summary>
	public bool ContainsTime(DateTime date)
	{
		return (StartTime <= date && date < StartTime.Add(Duration));
	}

	/// <summary>Whether the guests of the stay are in for the whole slot (up to <paramref name="endTime"/>): the location is in use.</summary>
	private bool IsInUse (BookingDetail detail, DateTime endTime)
	{
		// A stay arriving after the slot start or leaving before endTime does not count, even if
		// it is checked in.
		return detail.ArrivalDate <= StartTime && endTime <= detail.DepartureDate && detail.BookingStatus == BookingStatus.CheckedIn;
	}

	private sealed partial class OccupancyFilter
	{
		/// <summary>
		/// Owner supplies StartTime and IsInUse. It must be set before any predicate runs, or the
		/// predicate throws NullReferenceException.
		/// </summary>
		public TimeSlotCell Owner;
		public DateTime EndTime;

		/// <summary>
		/// Counts Confirmed stays that span the slot; the three filter classes apply this same test
		/// under different names.
		/// </summary>
		internal bool IsBookedInSlotByStatus (BookingDetail detail)
		{
			return detail.ArrivalDate <= Owner.StartTime && EndTime <= detail.DepartureDate && detail.BookingStatus == BookingStatus.Confirmed;
		}

		internal bool IsActiveInSlot (BookingDetail detail) => Owner.IsInUse (detail, EndTime);
	}

	private sealed partial class CountFilter
	{
		/// <summary>
		/// Set by RenderLocationInfo, like EndTime, before the filter is passed to Count.
		/// </summary>
		public TimeSlotCell Owner;
		public DateTime EndTime;

		internal bool IsBookedInSlotByCount (BookingDetail detail)
		{
			return detail.ArrivalDate <= Owner.StartTime && EndTime <= detail.DepartureDate && detail.BookingStatus == BookingStatus.Confirmed;
		}

		internal bool IsActiveInSlot (BookingDetail detail) => Owner.IsInUse (detail, EndTime);
	}

	private sealed partial class BookingFilter
	{
		/// <summary>
		/// The renderer sets EndTime to the slot end, and departures are compared against it.
		/// </summary>
		public TimeSlotCell Owner;
		public DateTime EndTime;

		internal bool IsBookedInSlot (BookingDetail detail)
		{
			// The same confirmed-and-covering test as the other filters; only stays in Confirmed
			// status count.
			return detail.ArrivalDate <= Owner.StartTime && EndTime <= detail.DepartureDate && detail.BookingStatus == BookingStatus.Confirmed;
		}

		internal bool IsActiveInSlot (BookingDetail detail) => Owner.IsInUse (detail, EndTime);
	}
}
