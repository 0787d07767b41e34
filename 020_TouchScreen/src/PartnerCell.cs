/*
 * Draws a partner in a list view cell, taking it from a bound OrderRow or from a bound Partner.
 * Render puts city, address and telephone lines at the bottom of the cell. It then draws the name
 * in large bold at the top-left, shrinking it and finally truncating it with "..." so that it fits
 * above those lines. MeasureCellHeight sizes a row for one large bold line and one normal bold
 * line.
 */
using System;

using Cairo;
using Gtk;

using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Business;
using Warehouse.Data.Model;
using Warehouse.Data;

using Warehouse.Business.Entities;
using System.Text;
using System.Linq;
using Warehouse.Business.Operations;

sealed class PartnerCell : Cell
{
	public PartnerCell() : base(null)
	{
		this.comparer = new BasicComparer();
	}

	public override string PropertyName
	{
		get { return base.PropertyName;}
		// The setter ignores assignments, so PropertyName keeps the base value.
		set { }
	}
	private readonly int margin = 4;

	/// <summary>
	/// Measures placeholder text once in large bold and once in normal bold, then adds 12; lines of
	/// 20 and 15 pixels give 47.
	/// </summary>
	public int MeasureCellHeight(Pango.Layout layout)
	{
		PangoStyle style;

		style = new PangoStyle { Size = PangoStyle.TextSize.Large, Bold = true };
		layout.SetMarkup(style.GetMarkup("dummy"));
		
		Int32 width, normalHeight, detailHeight;
		layout.GetPixelSize(out width, out normalHeight);
		style.Size = PangoStyle.TextSize.Normal;
		style.Bold = true;
		layout.SetMarkup(style.GetMarkup("dummy"));
		layout.GetPixelSize(out width, out detailHeight);
		
		return normalHeight + detailHeight + 12;
	}

	public override void Render(CellContext ctx, StateType state, CellPosition position)
	{
		Partner partner = (boundObject as OrderRow)?.GetPartner() ?? boundObject as Partner;

		if (partner == null) return;
		
		Cairo.Color color = ctx.Theme.Colors.GetWidgetColor((ctx.TextAsForeground) ? GtkColorClass.Foreground : GtkColorClass.Text, state);
		Single normalX, normalY;

		//Set up text
		normalX = 4;
		// Pango widths are in Pango units, so pixels are multiplied by PangoScale; a 200-pixel
		// cell leaves 192 pixels after the 4-pixel indent and the margin.
		ctx.Layout.Width = (int)((ctx.Area.Width - normalX - margin) * Pango.Scale.PangoScale);
		ctx.Layout.FontDescription.Weight = Pango.Weight.Normal;
		
		color.A = ctx.Sensitive ? 1 : 0.3;
		ctx.Context.SetSourceRGBA(color.R, color.G, color.B, color.A);

		PangoStyle detailStyle = (PangoStyle)parentColumn.ParentListView.QueryCellStyle(state, position).Clone();
		detailStyle.Size = PangoStyle.TextSize.Normal;
		detailStyle.Bold = true;
		
		//Draw detail text & get their actual height
		int normalWidth = ctx.Layout.Width;
		// -1 removes the width limit, so detail lines are measured without wrapping; the wrapped
		// width is restored afterwards.
		ctx.Layout.Width = -1;

		StringBuilder builder = new StringBuilder();
		if (!String.IsNullOrWhiteSpace(partner.City)) builder.Append(Translator.GetString("City") + ": " + partner.City);
		if (!String.IsNullOrWhiteSpace(partner.Address))
		{
			if (builder.Length > 0) builder.Append(Environment.NewLine);
			builder.Append(Translator.GetString("Address") + ": " + partner.Address);
		}

		if (!String.IsNullOrWhiteSpace(partner.Telephone))
		{
			if (builder.Length > 0) builder.Append(Environment.NewLine);
			builder.Append(Translator.GetString("Telephone") + ": " + partner.Telephone);
		}

		int actualHeight = 0, maxHeight, normalHeight, w;
		if (builder.Length > 0)
		{
			ctx.Layout.SetMarkup(detailStyle.GetMarkup(builder.ToString()));
			ctx.Layout.GetPixelSize(out w, out actualHeight);
		}
		ctx.Layout.Width = normalWidth;

		// Details are bottom-aligned: in an 80-pixel cell with 30 pixels of details they start at
		// y = 46; with no details, actualHeight stays 0.
		normalY = ctx.Area.Height - actualHeight - margin;
		if (builder.Length > 0)
		{
			ctx.Context.MoveTo(normalX, normalY);
			PangoCairoHelper.ShowLayout(ctx.Context, ctx.Layout);
		}
		
		//Available text Y is smaller
		detailStyle.Size = PangoStyle.TextSize.Large;
		detailStyle.Bold = true;

		ctx.Layout.Wrap = Pango.WrapMode.WordChar;

		//Draft text
		string text = partner.Name;
		ctx.Layout.SetMarkup(detailStyle.GetMarkup(text));
		ctx.Layout.GetPixelSize(out w, out normalHeight);

		// The name must end two margins above the details; continuing the example, 46 - 8 = 38
		// pixels.
		maxHeight = (int)normalY - margin * 2;
		// Shrinking only happens when the name wraps; a single-line name stays large even if it is
		// taller than maxHeight.
		if (ctx.Layout.LineCount > 1)
		{
			while(normalHeight > maxHeight)
			{
				if(detailStyle.Size > PangoStyle.TextSize.Small)
				{
					detailStyle.Size = (PangoStyle.TextSize)((int)detailStyle.Size - 1);
					ctx.Layout.SetMarkup(detailStyle.GetMarkup(text));
					ctx.Layout.GetPixelSize(out w, out normalHeight);
				}
				else
				{
					// At the smallest size, a binary search over prefix lengths finds the longest
					// prefix plus "..." that fits: a fit moves i past h, an overflow moves j below
					// h.
					Int32 i, j, h;
					String curString;
					String bestString;
					i = 0;
					j = text.Length;
					bestString = String.Empty;
					Int32 bestHeight = normalHeight;
					while(i < j)
					{
						h = (j + i)/2;
						curString = text.Substring(0, h) + "...";
						ctx.Layout.SetMarkup(detailStyle.GetMarkup(curString));
						ctx.Layout.GetPixelSize(out w, out normalHeight);

						if(normalHeight <= maxHeight)
						{
							i = h + 1;
							bestString = curString;
							bestHeight = normalHeight;
						}
						else
						{
							j = h - 1;
						}
					}
					// If no prefix fits, the limit grows by one pixel and the outer loop searches
					// again until one does.
					if(bestString == String.Empty) maxHeight++;
					normalHeight = bestHeight;
					ctx.Layout.SetMarkup(detailStyle.GetMarkup(bestString));
				}
			}
		}

		//Draw text & get their actual height
		ctx.Context.MoveTo(normalX, normalX);
		PangoCairoHelper.ShowLayout(ctx.Context, ctx.Layout);
	}
}
