/*
 * Renders a restaurant order as a custom-drawn button that shows the location name as its main
 * huge bold text and the formatted order total in a band along the bottom edge. The constructor
 * loads the order details and caches the sum text. GetMinimalSize widens the button so that the
 * sum fits. OnDraw reserves the bottom band through ContentMargins before the base draw, and then
 * paints the sum centred in that band.
 */
using System;
using System.Linq;

using Cairo;

using Gdk;

using Pango;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Widgets.CustomDraw;

sealed class RestaurantOrderButton : CustomDrawButton
{
	readonly PangoTextSizeMeasurementCache textSizeCache = new PangoTextSizeMeasurementCache();
	readonly string sumText;
	readonly RestaurantOrder order;
	
	public RestaurantOrderButton( object parent, RestaurantOrder order ) : base( parent )
	{
		// LoadDetails is called on the order before it is stored, and the fields below read its
		// properties and totals.
		if( order == null )
			throw new ArgumentNullException( nameof( order ) );
		
		order.LoadDetails();
		this.order = order;
		
		// Any property with the key NotePaymentPrinted switches the background to the
		// printed-payment-note colour.
		if( order.Properties.Any( p => p.Key == "NotePaymentPrinted" ) )
			bgColor = LocationButton.PaymentNotePrinted;
		
		var location = Location.Cache.GetById( order.LocationId );
		// An unknown location id gives an empty caption instead of throwing.
		Markup = new PangoStyle { Bold = true, Size = PangoStyle.TextSize.Huge, Text = location?.Name ?? string.Empty };
		sumText = Currency.ToString( order.TotalPlusVAT, PriceType.Sale );
		
		TextFitType = PangoTextSizeMeasurementCache.TextFitType.Truncate;
		YContentFill = 50.0;
		XContentFill = 100.0;
	}

	public RestaurantOrder GetOrder() => order;

	public override SizeI GetMinimalSize( CustomDrawContext ctx, double? width = null )
	{
		// Recomputes only while visible and when nothing is cached or the requested width differs.
		// Otherwise the cached minimalSize is returned.
		if( Visible && ( minimalSize == SizeI.Empty || minimalSizeWidth != width ) )
		{
			var baseSize = base.GetMinimalSize( ctx, width );
			if( !string.IsNullOrWhiteSpace( sumText ) )
			{
				var otherSizeStyle = new PangoStyle { Text = sumText, Bold = true };
				var otherSize = textSizeCache.MeasureMarkup( ctx.Layout, otherSizeStyle, null );

				// The sum is measured without a width limit, and the horizontal content margins
				// are added so that the bold total fits between them. When it is wider, this
				// widened size is stored in minimalSize.
				otherSize.Width += (int)( ContentMargins.Left + ContentMargins.Right );
				if( baseSize.Width < otherSize.Width )
				{
					baseSize.Width = otherSize.Width;
					minimalSize = baseSize;
				}
			}
			return baseSize;
		}
		
		return minimalSize;
	}

	public override void OnDraw( CustomDrawContext ctx )
	{
		var bounds = Allocation;
		
		// The bottom band grows with height and is capped at 32. A height of 100 gives 90 * 10 /
		// 31 = 29 in integer arithmetic, and 120 gives 35, capped to 32.
		var bottomContent = Math.Min( (int)( bounds.Height - 10.0 ) * 10 / 31, 32 );
		MarginsD margins = ContentMargins;
		// The margin is set before base.OnDraw so that the location text stays above the band,
		// plus 5.
		margins.Bottom = 5 + bottomContent;
		ContentMargins = margins;
		
		base.OnDraw( ctx );
		
		if( !Visible )
			return;
		
		if( string.IsNullOrWhiteSpace( sumText ) )
			return;

		var style = new PangoStyle {Text = sumText, Bold = true};
		var maxSumWidth = (int)( bounds.Width - 10.0);
		var otherSize = textSizeCache.MeasureMarkup( ctx.Layout, style, maxSumWidth );
		// A sum that is wider than the button minus 10 gets a fixed width and is ellipsized;
		// otherwise its natural width is kept.
		var sumWidth = string.IsNullOrWhiteSpace( style.Text ) || otherSize.Width <= maxSumWidth ? (int?)null : maxSumWidth;

		var x = bounds.X + ( bounds.Width - ( sumWidth ?? otherSize.Width ) ) / 2;
		// Centres the text vertically within the bottom band, then lifts it by 5 to match the
		// margin.
		var y = bounds.Y + ( bounds.Height - bottomContent + ( bottomContent - otherSize.Height ) / 2 ) - 5.0;

		// Both branches set Ellipsize and Width on the shared ctx.Layout, so no earlier setting
		// carries over into this draw.
		if( sumWidth.HasValue )
		{
			ctx.Layout.Ellipsize = EllipsizeMode.End;
			ctx.Layout.Width = (int)( sumWidth.Value * Pango.Scale.PangoScale );
		}
		else
		{
			ctx.Layout.Ellipsize = EllipsizeMode.None;
			ctx.Layout.Width = -1;
		}

		ctx.Layout.Alignment = Pango.Alignment.Center;
		ctx.Layout.SetMarkup( style );

		ctx.SetColor( GetFadedFgColor() );
		ctx.MoveTo( x, y );
		ctx.ShowLayout();
	}
}
