/*
 * Draws bookings as rounded, coloured boxes on the time-slot cells of a list-view row, one box per
 * visible stay that belongs to the row's location or location type. Render copies the row's
 * bookings, adds any selected booking, expands them into stays through GetAllStays and
 * IsStayInScope, and spans each box across as many cached columns as the stay lasts. It stores
 * each box's rectangle in the row, then paints the fill, border, optional marker decorations,
 * status icon and guest text. RenderForeground separately draws a green box between the two
 * columns given by the row's layout pair and stores its bounds. The icon surfaces are static,
 * loaded on first use and then reused by every instance.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

using Gtk;
using Cairo;

using Warehouse.Data.Model;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Operations;

/// <summary>
/// StartTime, Duration and IsHighlighted come from TimeSlotCell and decide where a box begins and
/// ends; rows that are not LocationRow fall back to the base rendering.
/// </summary>
sealed class BookingCellRenderer : TimeSlotCell
{
	/// <summary>
	/// Each surface stays null until the first paint that needs it, then is reused; in this file
	/// they are only read or assigned through the null checks in the two render methods.
	/// </summary>
	static Surface icon_book;
	static Surface icon_booktent;
	static Surface icon_roombooking;
	static Surface icon_globalbooking;
	static Surface icon_filled;
	static Surface icon_magnet;
	static Surface icon_wait;

	public BookingCellRenderer(DateTime reference, TimeSpan resolution, bool fixedReference)
		: base(reference, resolution, fixedReference)
	{
		comparer = new BasicComparer();
	}
	
	public override void Render(CellContext context, StateType state, CellPosition cell)
	{
		LocationRow row = boundObject as LocationRow;
		// With no LocationRow bound, or a row whose GetBookings is null, nothing booking-specific
		// is drawn.
		if (row?.GetBookings() == null)
		{
			base.Render(context, state, cell);
			return;
		}
		DateTime reference = StartTime;
		BookingProfile profile = BookingProfile.GetCurrent();
		// For day billing without arrival and departure times, the window starts 12 hours earlier,
		// so a cell starting at 00:00 covers 12:00 of the previous day to 12:00; a stay arriving
		// at 14:00 then falls into the next cell.
		if (profile.BillingInterval == BillingInterval.Day && !profile.EnableArrivalAndDepartureTimes)
		{
			reference = reference.AddHours(-12);
		}
		
		DateTime end = reference.Add(Duration);
		// Because the bookings are copied into a new list, the Add below never touches the list
		// returned by GetBookings.
		List<Booking> bookings = new List<Booking>(row.GetBookings() ?? new List<Booking>());
		if (row.HasSelectedBooking())
		{
			bookings.Add(row.GetSelectedBooking());
		}
		
		ListView model = context.Widget as ListView;
								
		// Stays are ordered by arrival, then higher BookingStatus value first, then later
		// departure first; boxes are painted in this order, so later ones cover earlier ones where
		// they overlap.
		var allStays = bookings.SelectMany(o => GetAllStays(o, row, model)).OrderBy(o => o.Arrival).ThenByDescending(o => o.BookingStatus).ThenByDescending(o => o.Departure).ToList();
		// A stay is drawn only from the cell where it arrives, in [reference, end), and its width
		// runs on into later columns; a highlighted cell also takes stays that arrived before it.
		var visibleStays = allStays.Where(o => (o.Arrival >= reference || IsHighlighted) && o.Arrival < end).ToList();
		
		// Stays with no location (-1) among the visible ones; their count also feeds the "+N"
		// suffix in the text.
		List<BookingDetail> stays = visibleStays.Where(o => o.LocationId == -1).ToList();
		
		
		// line containing suite stay
		HashSet<BookingDetail> lineContainingSuiteStay = new HashSet<BookingDetail>();
		foreach (BookingDetail o in stays)
		{
			// A location-less stay is flagged when a located stay (LocationId > 0) contains its
			// arrival or its departure, ends included; for example, a located 10:00–12:00 stay
			// flags one arriving at 11:00. Flagged stays are coloured StrongRed.
			if (allStays.Any(s => s.LocationId > 0 &&
				((s.Arrival <= o.Arrival && o.Arrival <= s.Departure) ||
				 (s.Arrival <= o.Departure && o.Departure <= s.Departure))))
			{
				lineContainingSuiteStay.Add(o);
			}
		}
		
		foreach (BookingDetail stay in visibleStays)
		{
			// Fraction of this cell before the arrival; with reference 12:00, Duration 24 h and
			// arrival 18:00 it is 0.25, which gives 20 px in an 80 px cell. Stays that arrived
			// earlier start at 0.
			double startStayPercent = stay.Arrival > reference ? (stay.Arrival.Value - reference).TotalSeconds / Duration.TotalSeconds : 0;
			int startStayView = (int)(context.Area.Width * startStayPercent);
			
			int startCell = startStayView;
			int width = 0;
			
			var column = cell.Column;
			var startColumn = reference;
			
			bool noLocation = stay.LocationId == -1;
			bool isAdditionalLine = noLocation && lineContainingSuiteStay.Contains(stay);
			
			// Sums column widths from this cell until the column holding the departure, treating
			// every column as spanning Duration. Example: start 20, 80 px columns, departure 36 h
			// after reference: 80−20=60, then 0.5×80=40, for 100 px. If the columns run out first,
			// the width ends at the last column.
			for (; column < context.ColumnCache.Length; column++)
			{
				ListView.CachedColumn cached = context.ColumnCache[column];

				// The test is strict, so a departure exactly on a column boundary moves on to the
				// next column, which then adds 0 px.
				if (startColumn.Add(Duration) > stay.Departure)
				{
					var endStayPercent = (stay.Departure.Value - startColumn).TotalSeconds / Duration.TotalSeconds;

					width += (int)(cached.Width * endStayPercent) - startCell;
					break;
				}
				
				width += cached.Width - startCell;
				startCell = 0;
				startColumn = startColumn.Add(Duration);
			}
			
			
			// When this row is pinned to the stay through its second filter id, the box moves by
			// row index × cell width. Left shifts it right and shrinks it, Right widens it, and
			// Center shifts it without resizing; row index 2 with 80 px cells gives 160 px.
			if (row.HasFilterPair())
			{
				long? id = row.GetSecondFilterId();
				if (id.HasValue && id.Value == stay.DetailId)
				{
					int stickedColumnWidth = context.Area.Width;
					int extraWidth = row.GetRowIndex() * stickedColumnWidth;

					var sticky = row.GetFilterKind();
					if (sticky == ItemKind.Left)
					{
						startStayView += extraWidth;
						width -= extraWidth;
					}
					else if (sticky == ItemKind.Right)
					{
						width += extraWidth;
					}
					else if (sticky == ItemKind.Center)
					{
						startStayView += extraWidth;
					}
				}
			}
			
			// Reference equality works because GetAllStays set Parent to the booking object
			// itself.
			bool isOverlay = row.HasSelectedBooking() && object.ReferenceEquals(stay.Parent, row.GetSelectedBooking());
			if (isOverlay && model != null)
			{
				// A stay of the selected booking takes the offsets of whichever row is pinned to
				// it, using the same Left, Right and Center rules as above.
				var similarlineViewModel = model.Model?.OfType<LocationRow>().FirstOrDefault(o => o.HasFilterPair() && o.GetSecondFilterId() == stay.DetailId);
				if (similarlineViewModel != null)
				{
					int stickedColumnWidth = context.Area.Width;
					int extraWidth = similarlineViewModel.GetRowIndex() * stickedColumnWidth;

					var sticky = similarlineViewModel.GetFilterKind();
					if (sticky == ItemKind.Left)
					{
						startStayView += extraWidth;
						width -= extraWidth;
					}
					else if (sticky == ItemKind.Right)
					{
						width += extraWidth;
					}
					else if (sticky == ItemKind.Center)
					{
						startStayView += extraWidth;
					}
				}
			}
			
			RectangleI area = new RectangleI(startStayView, 0, width, context.Area.Height);
			
			// on stocke l'area au cas où drag
			
			row.GetRectangles()[stay.DetailId] = new RectangleI(context.Area.X + startStayView + 1, context.Area.Y, width - 1, context.Area.Height);
			
			BookingStatus styState = stay.BookingStatus;
			
			ColorD boxColor;
			switch(styState)
			{
				case BookingStatus.Allocated:
					boxColor = ColorPalette.GainsboroShade();
					break;
				case BookingStatus.Refunded:
					boxColor = ColorPalette.GainsboroTone();
					break;
				case BookingStatus.Overbooked:
					boxColor = ColorPalette.LightGrayShade();
					break;
				case BookingStatus.Cancelled:
					boxColor = ColorPalette.DimGrayShade();
					break;
				default:

					// Default colour depends on the location; an overlay uses the stay's own
					// location so it matches the row it really belongs to.
					long locationId = row.GetLocation()?.Id ?? -1;
					if (isOverlay)
					{
						locationId = stay.LocationId;
					}

					boxColor = isAdditionalLine ? ColorPalette.StrongRed() :
						ColorPalette.GetBookingStatusColor(stay.Parent, locationId, noLocation);
					break;
			}
			
			double opacity = 1;
			ColorD originalColor = boxColor;
			{
				// hasOverlay needs a row pinned to this stay and some row holding a selected
				// booking; a row pinned to the stay then paints it invisible (0). Otherwise a
				// pinned row uses its scale, an overlay uses 0.5, and anything else uses 1.
				LocationRow foundOverlay = model?.Model?.OfType<LocationRow>().FirstOrDefault(o => o.HasFilterPair() && o.GetSecondFilterId() == stay.DetailId);
				bool hasOverlay = foundOverlay != null && model.Model?.OfType<LocationRow>().Any(o => o.HasSelectedBooking()) == true;

				if (hasOverlay && row.HasFilterPair() && row.GetSecondFilterId() == stay.DetailId)
				{
					opacity = 0;
				}
				else
				{
					if (row.HasFilterPair() && row.GetSecondFilterId() == stay.DetailId)
					{
						opacity = row.GetScale();
					}
					else if (isOverlay)
					{
						opacity = 0.5;
					}
				}
			}
			
			
			// Only alpha is scaled, so an opacity of 0 paints nothing while the rectangle stays
			// stored.
			var strokeColor = new ColorD(originalColor.R, originalColor.G, originalColor.B, originalColor.A * opacity);
			context.Context.SetColor(strokeColor);

			// box
			context.Context.RoundedRectangle(startStayView + 1, 0, width - 1, context.Area.Height, 3, CairoCorners.All, false);
			context.Context.Fill();
			context.Context.LineWidth = 1;

			// Location-less stays get a dashed border; the dash is cleared after the stroke so the
			// later outlines and other boxes stay solid.
			if (noLocation)
			{
				// line
				context.Context.SetDash(new double[] { 3 }, 0);
			}

			// border
			ColorD borderColor = boxColor.ColorShade(0.4);
			var colorBorder = new ColorD(borderColor.R, borderColor.G, borderColor.B, borderColor.A * opacity);
			context.Context.SetColor(colorBorder);
			// The 0.5 offsets put the 1 px stroke on pixel centres, inside the filled box.
			context.Context.RoundedRectangle(startStayView + 1 + 0.5, 0.5, width - 1 - 1, context.Area.Height - 1, 3, CairoCorners.All, false);
			context.Context.Stroke();
			
			if (noLocation)
			{
				// line
				context.Context.SetDash(new double[] { }, 0);
			}
			
			LocationRow owner = null;
			if (isOverlay)
			{
				owner = model?.Model?.OfType<LocationRow>().FirstOrDefault(o => o.HasFilterPair() && o.GetSecondFilterId() == stay.DetailId);
			}
			
			// Markers are drawn in three cases, checked in order: an overlay with a pinned owner
			// row, this row pinned to the stay through its second id, or the stay matching the
			// row's first filter id. The last two apply only while no row has a selected booking.
			bool isSelectedLine = model?.Model?.OfType<LocationRow>().Any(o => o.HasSelectedBooking()) == true;
			bool stickedOverrideState = false;
			double stickedOpacity = opacity;
			ItemKind? stickedSticked = null;
			
			if (isOverlay && owner != null)
			{
				stickedOverrideState = true;
				stickedOpacity = owner.GetScale();
				stickedSticked = owner.GetFilterKind();
			}
			else if (row.HasFilterPair() && row.GetSecondFilterId() == stay.DetailId && !isSelectedLine)
			{
				stickedOverrideState = true;
				stickedOpacity = row.GetScale();
				stickedSticked = row.GetFilterKind();
			}
			else if (row.GetFirstFilterId() == stay.DetailId && !isSelectedLine)
			{
				stickedOverrideState = true;
				stickedOpacity = opacity;
				stickedSticked = null;
			}
			
			if (stickedOverrideState)
			{
				// The outline fades with the box opacity, while the markers use stickedOpacity:
				// Center gives four arrows, Left or Right gives one end arrow, and no kind gives
				// dots at both ends.
				RenderSticky(context, startStayView, width, area.Height, borderColor, opacity);
				if (stickedSticked == ItemKind.Center)
				{
					RenderStickyLevel1(context, startStayView, width, area.Height, stickedOpacity);
				}
				else if (stickedSticked.HasValue)
				{
					RenderStickyLevel2(context, startStayView, width, area.Height, stickedOpacity, stickedSticked.Value);
				}
				else
				{
					RenderStickyLevel0(context, startStayView, width, area.Height, stickedOpacity);
				}
			}
			
			// icone statut
			if (area.Width - 10 > 16)
			{
				// The icon is drawn only when the box is wider than 26 px, 5 px in from the left
				// and centred for a 16 px height; the text then starts 21 px further right.
				Surface surface;

				// Cancelled and Overbooked share icon_wait, and any status not listed uses
				// icon_filled; each surface is loaded on first use.
				switch(styState)
				{
					case BookingStatus.Pending:
						surface = icon_book ?? (icon_book = FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290941998)).Pixbuf.ToSurface());
						break;
					case BookingStatus.Tentative:
						surface = icon_booktent ?? (icon_booktent = FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290932609)).Pixbuf.ToSurface());
						break;
					case BookingStatus.Allocated:
						surface = icon_roombooking ?? (icon_roombooking = FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290932313)).Pixbuf.ToSurface());
						break;
					case BookingStatus.Refunded:
						
						surface = icon_globalbooking ?? (icon_globalbooking = FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290932243)).Pixbuf.ToSurface());
						break;
					case BookingStatus.Cancelled:
					case BookingStatus.Overbooked:
						surface = icon_wait ?? (icon_wait = FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290942455)).Pixbuf.ToSurface());
						break;
					default:
						surface = icon_filled ?? (icon_filled = FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290932266)).Pixbuf.ToSurface());
						break;
				}

				context.Context.SetSourceSurface(surface, area.X + 5, area.Y + (area.Height - 16) / 2);
				// The icon is painted with the box opacity, so it fades or disappears with the
				// box.
				context.Context.PaintWithAlpha(opacity);

				const int MARGIN_TO_TEXT = 21;
				area.X += MARGIN_TO_TEXT;
				area.Width -= MARGIN_TO_TEXT;
			}

			// text
			if (area.Width > 18) {
				string text = null;
				var color = default(Cairo.Color?);
				
				// Cancelled and Overbooked show fixed translated labels, and Cancelled also gets
				// its own text colour; other stays show the first guest's name, and nothing is
				// drawn when there is no guest or no cached partner.
				if (styState == BookingStatus.Cancelled) {
					text = Translator.GetString(StringResolver.ResolveString(-1290932451));
					color = ColorPalette.HoneydewShade().ToCairoColor();
				} else if (styState == BookingStatus.Overbooked) {
					text = Translator.GetString(StringResolver.ResolveString(-1290932380));
				} else {
					if (stay.GuestsIds.Length > 0)
					{
						text = Partner.Cache.GetById(stay.GuestsIds[0])?.Name;
					}
				}
				
				if (!string.IsNullOrEmpty(text)) {
					
					var style = parentColumn.ParentListView.QueryCellStyle(state, cell);
					string markup = style.GetMarkup(text);
					
					// A location-less stay adds a bold suffix counting the other location-less
					// stays that start in this cell, so 3 such stays give 2.
					if (noLocation && stays.Count > 1)
					{
						style = (PangoStyle)style.Clone();
						style.Bold = true;
						markup = markup + style.GetMarkup(StringResolver.ResolveString(-1290932367) + (stays.Count - 1).ToString(CultureInfo.InvariantCulture));
					}
					
					// The layout width is in Pango units and leaves 8 px of margin; longer text is
					// cut with an ellipsis at the end.
					int removeMargin = (int)((area.Width - 8) * Pango.Scale.PangoScale);
					context.Layout.Width = removeMargin;
					context.Layout.Ellipsize = Pango.EllipsizeMode.End;
					context.Layout.Alignment = Pango.Alignment.Left;
					context.Layout.SetMarkup(markup);

					int width2;
					int height;
					context.Layout.GetPixelSize(out width2, out height);
					
					// Text starts 4 px in and is centred vertically by its measured pixel height.
					context.Context.MoveTo(area.X + 4, (area.Height - height) / 2);
					
					var color2 = color ?? context.Theme.Colors.GetWidgetColor(context.TextAsForeground ? GtkColorClass.Foreground : GtkColorClass.Text, state);
					// Alpha is 0.3 when the widget is insensitive, and is always multiplied by the
					// box opacity.
					color2.A = context.Sensitive ? 1.0 : 0.3;
					color2.A *= opacity;
					
					context.Context.SetSourceRGBA(color2.R, color2.G, color2.B, color2.A);
					
					PangoCairoHelper.ShowLayout(context.Context, context.Layout);
				}
			}
		}
	}

	static IEnumerable<BookingDetail> GetAllStays(Booking booking, LocationRow row, ListView model)
	{
		// Sets Parent on each in-scope detail, which changes the BookingDetail objects themselves
		// as the sequence is enumerated; Render depends on Parent for the overlay test and the
		// colour.
		return booking.AdditionalDetails
			.Where(o => IsStayInScope(o, booking, row, model))
			.Select(o =>
			{
				o.Parent = booking;
				return o;
			});
	}

	/// <summary>
	/// A stay is in scope when it is the selected booking's stay pinned by the first row with a
	/// filter pair, when it is at this row's location, or when it is location-less with the row's
	/// location type.
	/// </summary>
	static bool IsStayInScope(BookingDetail stay, Booking booking, LocationRow row, ListView model)
	{
		if (object.ReferenceEquals(booking, row.GetSelectedBooking()))
		{
			LocationRow sticked = model?.Model?.OfType<LocationRow>().FirstOrDefault(o => o.HasFilterPair());
			if (sticked?.GetSecondFilterId() == stay.DetailId)
			{
				return true;
			}
		}
		
		if (stay.LocationId == row.GetLocation()?.Id)
		{
			return true;
		}
		
		if (stay.LocationId == -1)
		{
			return stay.LocationTypeId == row.GetLocationType()?.Id;
		}
		
		return false;
	}

	/// <summary>
	/// The green box is drawn only in the column equal to the layout's Value1;
	/// base.RenderForeground still runs for every LocationRow.
	/// </summary>
	public override void RenderForeground(CellContext context, StateType state, CellPosition cell)
	{
		int width;
		
		LocationRow row = boundObject as LocationRow;
		if (row == null)
		{
			base.RenderForeground(context, state, cell);
			return;
		}
		
		if (row.GetLayout() != null && row.GetLayout().Value1 == cell.Column)
		{
			width = 0;
			
			int start;
			// When the layout starts and ends in the same column, the box fills the cell minus 2
			// px; otherwise it runs from just past this cell's middle to the middle of column
			// Value2.
			if (row.GetLayout().Value2 == cell.Column)
			{
				start = 0;
				width = context.Area.Width - 2;
			}
			else
			{
				start = (int)(context.Area.Width * 0.5) + 1;
				int extraStart = start;
				
				// Example with 80 px columns, Value1=3 and Value2=5: start 41, then 39 + 80 + 40 =
				// 159, and after the decrement 158.
				for (int column = cell.Column; column < context.ColumnCache.Length; column++)
				{
					ListView.CachedColumn cached = context.ColumnCache[column];
					
					if (column >= row.GetLayout().Value2)
					{
						width += (int)(cached.Width * 0.5);
						break;
					}
				
					width += cached.Width - extraStart;
					extraStart = 0;
				}
				
				width--;
			}
			
			RectangleI area = new RectangleI(start, 0, width, context.Area.Height);
			// on stocke l'area au cas où drag
			
			row.SetBounds(new RectangleI(context.Area.X + start, context.Area.Y, width, context.Area.Height));
			
			
			var boxColor = ColorPalette.LightGreenShade();
			context.Context.SetColor(boxColor);

			// box
			context.Context.RoundedRectangle(start, 0, width, context.Area.Height, 3, CairoCorners.All, false);
			context.Context.Fill();
			
			context.Context.LineWidth = 1;
			
			var borderColor = boxColor.ColorShade(0.4);
			
			context.Context.SetColor(borderColor);
			context.Context.RoundedRectangle(start + 0.5, 0.5, width - 1, context.Area.Height - 1, 3, CairoCorners.All, false);
			context.Context.Stroke();
			
			// icone statut
			if (area.Width - 10 > 16)
			{
				// The magnet icon appears only on multi-column boxes; unlike the stay icons, it
				// uses LoadImage and is painted at full alpha.
				if (row.GetLayout().Value2 != cell.Column)
				{
					if (icon_magnet == null)
					{
						icon_magnet = FormHelper.LoadImage(StringResolver.ResolveString(-1290932406)).Pixbuf.ToSurface();
					}
					
					context.Context.SetSourceSurface(icon_magnet, area.X + 5, area.Y + (area.Height - 16) / 2);
					context.Context.Paint();
					const int MARGIN_TO_TEXT = 21;
					area.X += MARGIN_TO_TEXT;
					area.Width -= MARGIN_TO_TEXT;
				}
			}

			// text
			if (area.Width > 18)
			{
				string text;
				// The label for a single-column layout differs from the label for a box spanning
				// several columns.
				text = row.GetLayout().Value2 == cell.Column ? Translator.GetString(StringResolver.ResolveString(-1290933086)) : Translator.GetString(StringResolver.ResolveString(-1290932400));
				
				string markup = parentColumn.ParentListView.QueryCellStyle(state, cell).GetMarkup(text);
				
				int removeMargin = (int)((area.Width - 8) * Pango.Scale.PangoScale);
				context.Layout.Width = removeMargin;
				context.Layout.Ellipsize = Pango.EllipsizeMode.End;
				context.Layout.Alignment = Pango.Alignment.Left;
				context.Layout.SetMarkup(markup);
				
				int width2;
				int height;
				context.Layout.GetPixelSize(out width2, out height);
				
				context.Context.MoveTo(area.X + 4, (area.Height - height) / 2);
				
				var color = context.Theme.Colors.GetWidgetColor(context.TextAsForeground ? GtkColorClass.Foreground : GtkColorClass.Text, state);
				color.A = context.Sensitive ? 1.0 : 0.3;
				
				context.Context.SetSourceRGBA(color.R, color.G, color.B, color.A);
				
				PangoCairoHelper.ShowLayout(context.Context, context.Layout);
			}
		}
		
		base.RenderForeground(context, state, cell);
	}
	
	/// <summary>
	/// Draws a 2 px blue outline at the same inset as the box border, with alpha 0.8 × opacity,
	/// then resets LineWidth to 1 for the drawing that follows.
	/// </summary>
	void RenderSticky(CellContext context, int start, int width, int height, ColorD color, double opacity)
	{
		context.Context.LineWidth = 2;
		
		var strokeColor = new ColorD(0.2, 0.5, 0.9, 0.8 * opacity);
		context.Context.SetColor(strokeColor);
		context.Context.RoundedRectangle(start + 1 + 0.5, 0.5, width - 1 - 1, height - 1, 3, CairoCorners.All, false);
		context.Context.Stroke();
		
		context.Context.LineWidth = 1;
	}
	
	/// <summary>
	/// Draws a light disc of radius 6 at each end of the box, with a blue disc of radius 5 on top,
	/// which leaves a 1 px light ring.
	/// </summary>
	void RenderStickyLevel0(CellContext context, int start, int width, int height, double opacity)
	{
		double x1 = start + 1 + 0.5;
		double x2 = start + width - 0.5;
		
		int middle = height / 2;
		
		var strokeColor = new ColorD(0.1, 0.4, 0.9, 0.9 * opacity);
		var fillColor = new ColorD(0.9, 0.9, 0.9, 0.95 * opacity);
		
		context.Context.SetColor(fillColor);
		context.Context.Arc(x1, middle, 6, 0, Math.PI * 2);
		context.Context.Fill();
		context.Context.SetColor(strokeColor);
		context.Context.Arc(x1, middle, 5, 0, Math.PI * 2);
		context.Context.Fill();
		context.Context.SetColor(fillColor);
		context.Context.Arc(x2, middle, 6, 0, Math.PI * 2);
		context.Context.Fill();
		context.Context.SetColor(strokeColor);
		context.Context.Arc(x2, middle, 5, 0, Math.PI * 2);
		context.Context.Fill();
	}
	
	/// <summary>
	/// Draws horizontal arrows pointing outward from both ends, each running from 6 px inside to 6
	/// px outside, and vertical arrows at the centre, from 6 px to 14 px above and below the
	/// middle.
	/// </summary>
	void RenderStickyLevel1(CellContext context, int start, int width, int height, double opacity)
	{
		double x1 = start + 1 + 0.5;
		double x2 = start + width - 0.5;
		
		int middle = height / 2;
		int x3 = start + width / 2;
		
		var strokeColor = new ColorD(0.1, 0.4, 0.9, 0.9 * opacity);
		
		context.Context.SetColor(strokeColor);
		context.Context.LineWidth = 3;
		
		double left = x1 - 6;
		context.Context.MoveTo(x1 + 6, middle);
		context.Context.LineTo(left, middle);
		context.Context.Stroke();
		context.Context.MoveTo(left + 4, middle - 4);
		context.Context.LineTo(left, middle);
		context.Context.LineTo(left + 4, middle + 4);
		context.Context.Stroke();
		
		double right = x2 + 6;
		context.Context.MoveTo(x2 - 6, middle);
		context.Context.LineTo(right, middle);
		context.Context.Stroke();
		context.Context.MoveTo(right - 4, middle - 4);
		context.Context.LineTo(right, middle);
		context.Context.LineTo(right - 4, middle + 4);
		context.Context.Stroke();
		
		int y1 = middle - 6;
		int y2 = middle - 12 - 2;
		context.Context.MoveTo(x3, y1);
		context.Context.LineTo(x3, y2);
		context.Context.Stroke();
		context.Context.MoveTo(x3 - 4, y2 + 4);
		context.Context.LineTo(x3, y2);
		context.Context.LineTo(x3 + 4, y2 + 4);
		context.Context.Stroke();
		
		int y3 = middle + 6;
		int y4 = middle + 12 + 2;
		context.Context.MoveTo(x3, y3);
		context.Context.LineTo(x3, y4);
		context.Context.Stroke();
		context.Context.MoveTo(x3 - 4, y4 - 4);
		context.Context.LineTo(x3, y4);
		context.Context.LineTo(x3 + 4, y4 - 4);
		context.Context.Stroke();
		
		context.Context.LineWidth = 1;
	}

	void RenderStickyLevel2(CellContext context, int start, int width, int height, double originalOpacity, ItemKind kind)
	{
		double x1 = start + 1 + 0.5;
		double x2 = start + width - 0.5;
		
		int middle = height / 2;
		// Any kind other than Left uses the right end of the box.
		double x = kind == ItemKind.Left ? x1 : x2;
		RenderStickyLevel3(context, x, middle, originalOpacity);
	}
	
	/// <summary>
	/// Draws a 3 px double-headed horizontal arrow 12 px wide, centred on x, with 4 px heads.
	/// </summary>
	void RenderStickyLevel3(CellContext context, double x, double middle, double originalOpacity)
	{
		const double PADDING_LEFT = 6;
		const double PADDING_RIGHT = 6;
		
		var strokeColor = new ColorD(0.1, 0.4, 0.9, 0.9 * originalOpacity);
		
		context.Context.SetColor(strokeColor);
		context.Context.LineWidth = 3;
		
		
		double x1 = x - PADDING_LEFT;
		double x2 = x + PADDING_RIGHT;
		context.Context.MoveTo(x1, middle);
		context.Context.LineTo(x2, middle);
		context.Context.Stroke();
		context.Context.MoveTo(x1 + 4, middle - 4);
		context.Context.LineTo(x1, middle);
		context.Context.LineTo(x1 + 4, middle + 4);
		context.Context.Stroke();
		context.Context.MoveTo(x2 - 4, middle - 4);
		context.Context.LineTo(x2, middle);
		context.Context.LineTo(x2 - 4, middle + 4);
		context.Context.Stroke();
		context.Context.LineWidth = 1;
	}
}
