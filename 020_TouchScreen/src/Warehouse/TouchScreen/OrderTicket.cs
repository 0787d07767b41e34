/*
 * Builds and draws one kitchen-display ticket for a restaurant order. Create filters the order's
 * details by the display settings, moves child lines directly under their parent lines, and wraps
 * the resulting rows, each with a grouping state, into a ticket. MeasureHeight and CalculateHeight
 * give the pixel heights the caller needs to place the ticket, and Draw paints the background, the
 * header lines and the rows inside that area. Each ticket keeps its full row list apart from the
 * rows it currently shows, and only Split and Collapse change the latter. Split moves rows that do
 * not fit into extra tickets, and Collapse restores them and hands those extras back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cairo;
using Gdk;
using Pango;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Business.Geometry;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Widgets.CustomDraw;

namespace Warehouse.TouchScreen
{
	#region Local Classes

	sealed class OrderTicket
	{
		/// <summary>
		/// Sample markup whose measured height sets the height of every header line, in both
		/// MeasureHeight and Draw.
		/// </summary>
		const string _header = "Wg";

		readonly RestaurantOrder _order;
		readonly OrderDisplaySettings _settings;
		/// <summary>
		/// Every row built for this ticket; it does not change after construction.
		/// </summary>
		readonly List<DetailRow> _displayed;
		/// <summary>
		/// Rows this ticket currently draws: all of _displayed, or only the first part after Split.
		/// </summary>
		readonly List<DetailRow> _layoutedCache = new List<DetailRow>();
		/// <summary>
		/// Tickets created by Split for the overflow rows, kept so Collapse can return them.
		/// </summary>
		readonly List<OrderTicket> _overlaysCache = new List<OrderTicket>();

		OrderTicket(RestaurantOrder order, OrderDisplaySettings settings, List<DetailRow> displayed)
		{
			_order = order;
			_settings = settings;
			_displayed = displayed;

			// When a display language is set, localized location, partner and user names are
			// written onto the order object itself, so every ticket built from the same order,
			// including those Split creates, prints them in Draw.
			if (!string.IsNullOrWhiteSpace(settings.Language))
			{
				var location = Location.Cache.GetById(_order.LocationId);
				var ls = LocalizationSet.Cache.GetForEntity<Location>(location.Id);
				_order.Location2 = ls.GetLocalizedPropertyValue(location, () => location.Name2, settings.Language);

				var partner = Partner.Cache.GetById(_order.PartnerId);
				ls = LocalizationSet.Cache.GetForEntity<Partner>(partner.Id);
				_order.PartnerName2 = ls.GetLocalizedPropertyValue(partner, () => partner.Name2, settings.Language);

				var user = User.Cache.GetById(_order.UserId);
				ls = LocalizationSet.Cache.GetForEntity<User>(user.Id);
				_order.UserName2 = ls.GetLocalizedPropertyValue(user, () => user.Name2, settings.Language);
			}

			// Starts out showing every row; Split may later shorten this list.
			_layoutedCache.AddRange(displayed);
		}

		/// <summary>
		/// The full row list, whatever Split has done.
		/// </summary>
		public List<DetailRow> GetSourceLines()
		{
			return _displayed;
		}

		/// <summary>
		/// Only the rows currently shown, which after Split may be a prefix of GetSourceLines.
		/// </summary>
		public List<DetailRow> GetLines()
		{
			return _layoutedCache;
		}

		/// <summary>
		/// Header height is one measured line height per header field enabled in the current
		/// profile, plus 8 pixels of padding; a line height of 20 with all four fields on gives 88,
		/// and with none on gives 8.
		/// </summary>
		public static int MeasureHeight(DetailListWidget container, Pango.Layout layout)
		{
			var pangoLayout = layout ?? new Pango.Layout(container.PangoContext);
			var size = DetailRow.GetMeasureCache().MeasureMarkup(pangoLayout, Style().GetMarkup(_header), null, EllipsizeMode.None);

			// Only a layout created here is disposed; one passed in stays with the caller.
			if (layout == null)
			{
				pangoLayout.Dispose();
			}

			var kds = OrderDisplaySettings.GetCurrentProfileSettings();
			int rows = 0;
			if (kds.ShowOrderNumber)
			{
				++rows;
			}
			if (kds.ShowLocation)
			{
				++rows;
			}
			if (kds.ShowClientName)
			{
				++rows;
			}
			if (kds.ShowOperator)
			{
				++rows;
			}
			return size.Height * rows + 8;
		}

		/// <summary>
		/// Adds one itemHeight per shown row and a 2-pixel gap between rows, as Draw spaces them; a
		/// 40 header with 3 rows of 30 gives 40 + 90 + 4 = 134.
		/// </summary>
		public int CalculateHeight(int headerHeight, int itemHeight)
		{
			var height = headerHeight + _layoutedCache.Count * itemHeight;
			if (_layoutedCache.Count > 0)
			{
				height += (_layoutedCache.Count - 1) * 2;
			}

			return height;
		}

		/// <summary>
		/// Returns null when no detail passes the item-group and tag filters, or when no detail
		/// yields a row; otherwise the ticket holds the rows in parent-then-child order.
		/// </summary>
		public static OrderTicket Create(RestaurantOrder order, OrderDisplaySettings settings, KitchenDisplayPage page)
		{
			List<RestaurantOrderDetail> displayDetails = (settings.IncludeAllItemGroups) ? order.Details.ToList() : order.Details.Where(x => settings.SelectedItemGroups.Contains(x.ItemGroupId)).ToList();
			if (displayDetails.Count == 0)
			{
				return null;
			}

			if (settings.SelectedItemTagId.HasValue)
			{
				displayDetails = displayDetails.Where(x => ItemsTag.ConnectionCache.CheckIfAssigned(x.ItemId, settings.SelectedItemTagId.Value)).ToList();
				if (displayDetails.Count == 0)
				{
					return null;
				}
			}
			order.LoadAllProperties();

			var processedDetails = new HashSet<RestaurantOrderDetail>();
			var previousDetails = new Dictionary<RestaurantOrderDetail, RestaurantOrderDetail>();

			// Repeats full passes over the list, moving each child detail directly behind its
			// parent, until a pass moves nothing.
			for (; ; )
			{
				bool changes = false;
				for (int i = displayDetails.Count - 1; i >= 0; i--)
				{
					var detail = displayDetails[i];
					// The parent link is a detail property; details without one, or whose parent
					// was filtered out, stay where they are.
					var parentLink = detail.Properties.FirstOrDefault(x => x.Key == LocalMetaData.KitchenLink_DetailParentLinkID);
					if ((parentLink == null) || (!parentLink.IntValue.HasValue))
					{
						continue;
					}

					var index = displayDetails.IndexOf(x => x.DetailId == parentLink.IntValue);
					if (index < 0)
					{
						continue;
					}

					var parentDetail = displayDetails[index];
					// A parent with the same quantity and note as its child is left out of the
					// rows built below, so only the child row shows.
					if ((parentDetail.Quantity.IsEqualTo(detail.Quantity)) && (parentDetail.Note == detail.Note))
					{
						processedDetails.Add(parentDetail);
					}

					// Maps each parent to its child; the line-state pass below follows these links
					// to chain a group.
					previousDetails[parentDetail] = detail;
					var newIndex = index + 1;
					// In [A, B, C] with C's parent A, C moves from 2 to 1, giving [A, C, B]; in
					// [C, A, B], removing C first shifts A to 0, so newIndex drops to 1 and the
					// result is again [A, C, B].
					if (i != newIndex)
					{
						bool up = i > newIndex;
						if (i < newIndex)
						{
							--newIndex;
						}

						displayDetails.RemoveAt(i);
						displayDetails.Insert(newIndex, detail);

						if (up)
						{
							++i;
						}
						changes = true;
					}
				}

				if (!changes)
				{
					// Rows are built only for details not left out above; DetailRow.Create can
					// return null, and those details are dropped.
					var list = displayDetails.Where(x => !processedDetails.Contains(x)).Select(
						x => DetailRow.Create(order, x, settings, page)
					).Where(x => x != null).ToList();
					if (list.Count == 0)
					{
						return null;
					}
					// current follows the parent-to-child chain of the open group; null means no
					// group is open.
					RestaurantOrderDetail current = null;
					foreach (var cell in list)
					{
						if (current == null)
						{
							// A first row with a child link starts a group, otherwise it stands
							// alone; TryGetValue sets current to the child, or to null when there
							// is none.
							cell.SetContainer(previousDetails.TryGetValue(cell.GetDetail(), out current) ? LineState.Start : LineState.Independent);
							continue;
						}

						// Walks the chain until it reaches this row's detail or runs out, which
						// leaves current null.
						while ((current != cell.GetDetail()) && (previousDetails.TryGetValue(current, out current)))
						{ }

						// A row that still links on to a child is Middle; otherwise it closes the
						// group as End, and current is reset so the next row starts fresh.
						cell.SetContainer((current != null) && previousDetails.ContainsKey(current) ? LineState.Middle : LineState.End);
						if (cell.GetContainer() == LineState.End)
						{
							current = null;
						}
					}
					return new OrderTicket(order, settings, list);
				}
			}
		}

		/// <summary>
		/// Latest of the order's own timestamp and each shown row's latest timestamp; properties
		/// and cache are only passed through to the rows.
		/// </summary>
		public DateTime GetLatestTimeStamp(List<OperationProperty> properties, List<ObjectsContainer<long, DateTime>> cache)
		{
			var result = _order.TimeStamp;
			foreach (var cell in _layoutedCache)
			{
				var t = cell.GetLatestTimestamp(properties, cache);
				if (t > result)
				{
					result = t;
				}
			}
			return result;
		}

		/// <summary>
		/// Maps the add-in font-size setting to the header style: 1 is small and not bold, 2 and 3
		/// normal bold, 4 big, 5 ExtraLarge, any other value XLarge. MeasureHeight and Draw both
		/// use it, so measured and drawn header lines agree.
		/// </summary>
		static PangoStyle Style()
		{
			switch (KitchenDisplayConfig.Addin.FontSize)
			{
				case 1:
					return new PangoStyle { Size = PangoStyle.TextSize.Small };

				case 2:
				case 3:
					return new PangoStyle { Size = PangoStyle.TextSize.Normal, Bold = true };

				case 4:
					return new PangoStyle { Size = PangoStyle.TextSize.Big, Bold = true };

				case 5:
					return new PangoStyle { Size = PangoStyle.TextSize.ExtraLarge, Bold = true };

				default:
					return new PangoStyle { Size = PangoStyle.TextSize.XLarge, Bold = true };
			}
		}

		public void Draw(Cairo.Context cr, Pango.Layout layout, int itemHeight, Warehouse.Component.ListView.Theme theme, Gdk.Rectangle area)
		{
			// Longest elapsed time among shown rows, in milliseconds; the appended 0 keeps Max
			// from failing on an empty list. Red is tested first, so it wins when both thresholds
			// are passed.
			var time = _layoutedCache.Select(x => x.GetElapsedTime().TotalMilliseconds).Concat(new[] { 0.0 }).Max();
			Warehouse.Component.ColorD color;
			if (_settings.EnableRedAlert && (time > _settings.RedAlertAfter))
			{
				color = new ColorD(244.0 / 255.0, 180.0 / 255.0, 180.0 / 255.0, 1.0);
			}
			else if (_settings.EnableYellowAlert && (time > _settings.YellowAlertAfter))
			{
				color = new ColorD(240.0 / 255.0, 217.0 / 255.0, 179.0 / 255.0, 1.0);
			}
			else
			{
				color = Colors.Honeydew;
			}

			// Save here and Restore at the end keep the color and line-width changes out of the
			// caller's context.
			cr.Save();
			cr.SetColor(color);
			cr.RoundedRectangle(area.X, area.Y, area.Width, area.Height, 4.0, 
				CairoCorners.TopLeft | CairoCorners.TopRight | CairoCorners.BottomLeft | CairoCorners.BottomRight
			);
			cr.Fill();
			theme.DrawFrameBorder(cr, area);

			// 4-pixel inset on each side; the same 8 pixels come off the layout width below and
			// are added in MeasureHeight.
			int xShift = 4 + area.X;
			int yShift = 4 + area.Y;

			var style = Style();

			// Every header line advances by this one measured height, which is what MeasureHeight
			// assumes.
			var size = DetailRow.GetMeasureCache().MeasureMarkup(layout, style.GetMarkup(_header), null, EllipsizeMode.End);
			layout.SetMarkup(style.GetMarkup(_header));
			layout.Alignment = Alignment.Left;
			layout.Ellipsize = EllipsizeMode.End;
			// Pango widths are in Pango units, so the pixel width is scaled.
			layout.Width = (int)((area.Width - 8) * Pango.Scale.PangoScale);
			cr.SetColor(Colors.Black);

			if (_settings.ShowOrderNumber)
			{
				long idx = _order.Id;
				// For POS operations the original sale id property is shown when set; the line is
				// drawn only for a positive number.
				if (_order.OperationType == OperationType.POS)
				{
					idx = _order.GetIntPropertyValue(LocalMetaData.PointOfSale_OriginalSaleId) ?? idx;
				}

				if (idx > 0)
				{
					layout.SetMarkup(style.GetMarkup(String.Format(Translator.GetString("{0}. ", null), idx)));
					cr.MoveTo(xShift, yShift);
					PangoCairoHelper.ShowLayout(cr, layout);
					yShift += size.Height;
				}
			}

			if (_settings.ShowLocation)
			{
				layout.SetMarkup(style.GetMarkup(String.Format(Translator.GetString("Location: {0}"), _order.Location2)));
				cr.MoveTo(xShift, yShift);
				PangoCairoHelper.ShowLayout(cr, layout);
				yShift += size.Height;
			}

			if (_settings.ShowClientName)
			{
				layout.SetMarkup(style.GetMarkup(String.Format(Translator.GetString("Cliente: {0}"), _order.PartnerName2)));
				cr.MoveTo(xShift, yShift);
				PangoCairoHelper.ShowLayout(cr, layout);
				yShift += size.Height;
			}

			if (_settings.ShowOperator)
			{
				layout.SetMarkup(style.GetMarkup(String.Format(Translator.GetString("Operario: {0}"), _order.UserName2)));
				cr.MoveTo(xShift, yShift);
				PangoCairoHelper.ShowLayout(cr, layout);
				yShift += size.Height;
			}

			// startY below 0 means no open bracket; detailsMarkup marks a bracket opened by a
			// Start row on this ticket, and afterGroupMarkups collects the y of Middle rows for
			// dots.
			int startY = -1;
			bool detailsMarkup = false;
			List<int> afterGroupMarkups = new List<int>();

			for (int i = 0; i < _layoutedCache.Count; i++)
			{
				if (i > 0)
				{
					yShift += 2;
				}
				var detail = _layoutedCache[i];
				var cell = new Gdk.Rectangle(xShift, yShift, area.Width - 8, itemHeight);
				detail.Draw(cr, layout, cell, i == 0, i == _layoutedCache.Count - 1);

				int end = -1;
				bool endLine = false;
				switch (detail.GetContainer())
				{
					case LineState.Start:
						startY = yShift + itemHeight / 2;
						detailsMarkup = true;
						break;

					case LineState.Middle:
						// A Middle or End row with no open bracket continues a group whose start
						// is not on this ticket, so the bracket begins at the row's top edge with
						// no start dot.
						if (startY < 0)
						{
							startY = yShift;
						}
						afterGroupMarkups.Add(yShift + itemHeight / 2);
						break;

					case LineState.End:
						if (startY < 0)
						{
							startY = yShift;
						}
						end = yShift + itemHeight / 2;
						endLine = true;
						break;
				}

				// If the last row leaves a group open, the bracket runs to the bottom of that row.
				if ((i == _layoutedCache.Count - 1) && ((startY > 0) && (end < 0)))
				{
					end = yShift + itemHeight;
				}

				// Once both ends are known, the dots and two 2-pixel vertical lines at the left
				// edge and just past the right edge are drawn, and the bracket state is reset for
				// the next group.
				if ((startY > 0) && (end > 0))
				{
					if (detailsMarkup)
					{
						DrawMarkup(cr, cell, startY);
					}

					if (endLine)
					{
						DrawMarkup(cr, cell, end);
					}

					foreach (var meta in afterGroupMarkups)
					{
						DrawMarkup(cr, cell, meta);
					}

					cr.LineWidth = 2.0;
					cr.MoveTo(cell.X, startY);
					cr.LineTo(cell.X, end);
					cr.MoveTo(cell.Right + 1, startY);
					cr.LineTo(cell.Right + 1, end);
					cr.Stroke();
					startY = -1;
					detailsMarkup = false;
					afterGroupMarkups.Clear();
				}
				yShift += itemHeight;
			}

			cr.Restore();
		}

		/// <summary>
		/// Draws a filled dot of radius 3 on the left edge and just past the right edge at height
		/// y, the same x positions the bracket lines use.
		/// </summary>
		static void DrawMarkup(Cairo.Context cr, Gdk.Rectangle container, int y)
		{
			cr.SetColor(Colors.DarkRed);
			cr.Arc(container.X, y, 3.0, 0.0, 2 * Math.PI);
			cr.Fill();
			cr.Arc(container.Right + 1, y, 3.0, 0.0, 2 * Math.PI);
			cr.Fill();
		}

		/// <summary>
		/// Keeps as many rows as fit, each taking itemHeight plus 2, and returns new tickets for
		/// the rest in chunks of that size; with height 200, header 40 and rows of 30, 160 / 32
		/// gives 5 rows, so 12 rows become 5 here and extras of 5 and 2. If no row fits, this
		/// ticket shows nothing and no extras are returned.
		/// </summary>
		public OrderTicket[] Split(int height, int headerHeight, int itemHeight)
		{
			_layoutedCache.Clear();
            var rows = (height - headerHeight) / (itemHeight + 2);

			if (rows <= 0)
			{
				return new OrderTicket[0];
			}

			_layoutedCache.AddRange(_displayed.GetRange(0, rows));

			var list = new List<OrderTicket>();
			var offset = rows;
			while (offset < _displayed.Count)
			{
				list.Add(new OrderTicket(_order, _settings, _displayed.GetRange(offset, System.Math.Min(rows, _displayed.Count - offset))));
				offset += rows;
			}

			// Remembered so Collapse can hand them back.
			_overlaysCache.AddRange(list);
			return list.ToArray();
		}

		/// <summary>
		/// Restores every row to this ticket and returns the tickets Split produced so the caller
		/// can drop them; when nothing was split it returns an empty array without changing
		/// anything.
		/// </summary>
		public OrderTicket[] Collapse()
		{
			var result = _overlaysCache.ToArray();
			if (result.Length == 0 && _layoutedCache.Count == _displayed.Count)
			{
				return result;
			}

			_layoutedCache.Clear();
			_layoutedCache.AddRange(_displayed);
			_overlaysCache.Clear();
			return result;
		}
	}
	#endregion
}
