/*
 * Draws a customer-facing display on its own canvas. The layers are a background colour, an
 * optional background pixbuf, up to three configured images, and a semi-transparent frame that
 * holds a heading, the sale lines, the totals and a rounded message box. The constructor
 * subscribes to five device-manager display events and Dispose unsubscribes the same five. The
 * handlers only change texts and Visible flags. OnSizeAllocated recomputes every rectangle, using
 * a portrait layout when the widget is taller than wide and a landscape layout otherwise. OnDraw
 * paints the pieces in a fixed back-to-front order, using the _has* flags that layout set. Usage
 * events are reported to the feedback provider.
 */
using System;
using System.Text;
using Cairo;
using Gtk;
using PointD = Warehouse.Business.Geometry.PointD;
using Gdk;
using System.Runtime.CompilerServices;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Widgets;
using Warehouse.Widgets.CustomDraw;

internal sealed class CustomerDisplayWidget: LayoutBase
{
	private readonly Cairo.Color _background;
	private readonly Pixbuf _centralImage;
	private readonly ResizeableImage _upperImage;
	private readonly ResizeableImage _lowerImageLeft;
	private readonly ResizeableImage _lowerImageRight;
	private readonly RoundedBackground _internalFrame;
	private readonly TextMessage _message;
	private readonly OrderListView _saleList;
	private readonly TextMessage _primaryTotal;
	private readonly TextMessage _secondaryTotal;
	private readonly RoundedMessage _closureMessage;
	/// <summary>
	/// Top-left corner of the background pixbuf. It is worked out in OnSizeAllocated and can be
	/// negative, which crops the image.
	/// </summary>
	private PointD _centralImagePosition;
	/// <summary>
	/// Each _has* flag is set by the layout methods and read by OnDraw; an image is painted only
	/// when the last layout found room for it.
	/// </summary>
	private bool _hasCentralImage;
	private bool _hasUpperImage;
	private bool _hasLowerImageLeft;
	private bool _hasLowerImageRight;
	/// <summary>
	/// This is the size of the last allocation that was laid out, so an allocation of the same size
	/// skips relayout even if its position changed.
	/// </summary>
	private int _lastWidth;
	private int _lastHeight;

	public CustomerDisplayWidget(): base(false)
	{
		var config = ClientScreenConfig.Addin;
		_background = config.GetBackgroundColor();
		_centralImage = config.GetBackgroundImage();
		_upperImage = config.GetUpperImage(this);
		// The field named _lowerImageLeft holds the configured central image, and _lowerImageRight
		// holds the configured lower image.
		_lowerImageLeft = config.GetCentralImage(this);
		_lowerImageRight = config.GetLowerImage(this);
		_internalFrame = new RoundedBackground(this)
		{
			Alpha = .8
		};
		_message = new TextMessage(this)
		{
			Visible = false,
			Foreground = Colors.Honeydew,
			HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Center,
			Text = Translator.GetString("Sales"),
			Markup =
			{
				Bold = true
			}
		};
		_saleList = new OrderListView(this, config.FontSize);
		_primaryTotal = new TextMessage(this)
		{
			Visible = false,
			Foreground = Colors.Honeydew,
			HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Right,
			Text = Translator.GetString("Total") +"] " + Currency.ToString(0, PriceType.Sale, null),
			Markup =
			{
				Bold = true
			}
		};
		_secondaryTotal = new TextMessage(this)
		{
			Visible = false,
			Foreground = Colors.Honeydew,
			HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Right,
			Text = Currency.ToString(0, PriceType.Sale),
			Markup =
			{
				Bold = true
			}
		};
		_closureMessage = new RoundedMessage(this)
		{
			Visible = false
		};

		var device = BusinessDomain.DeviceManager;
		device.ClientDisplayShowRegisterClosed += _registerClosed;
		device.ClientDisplayShowWelcomeMessage += _welcomeMessage;
		device.ClientDisplayShowSaleDetail += _saleDetail;
		device.ClientDisplayShowTotal += _total;
		device.ClientDisplayShowPayment += _payment;
		// A saved logged-in user starts the display on the welcome message. No user, or an unsaved
		// one, starts it on the register-closed message.
		if (BusinessDomain.LoggedInUser?.IsSaved == true)
		{
			_welcomeMessage(this, EventArgs.Empty);
		}
		else
		{
			_registerClosed(this, EventArgs.Empty);
		}
		BusinessDomain.FeedbackProvider.TrackEvent("CustomerDisplay", config.LightMode == Warehouse.AdvancedOperations.ClientScreen.ClientScreenLightMode.Light? "Light": "Dark", null);
		// Each non-default background or image setting is reported as its own feedback event. This
		// is in addition to the light/dark event sent for every display.
		if (config.BackgroundColor != CustomizableImageState.Default || config.BackgroundImage != CustomizableImageState.Default)
		{
			BusinessDomain.FeedbackProvider.TrackEvent("CustomerDisplay", "Custom background", null);
		}
		if (config.UpperImage != CustomizableImageState.None)
		{
			BusinessDomain.FeedbackProvider.TrackEvent("CustomerDisplay", config.UpperImage == CustomizableImageState.Custom? "Custom upper image": "Upper image", null);
		}
		if (config.CentralImage != CustomizableImageState.Default)
		{
			BusinessDomain.FeedbackProvider.TrackEvent("CustomerDisplay", config.CentralImage == CustomizableImageState.Custom? "Custom central image": "No central image", null);
		}
		if (config.LowerImage != CustomizableImageState.Default)
		{
			BusinessDomain.FeedbackProvider.TrackEvent("CustomerDisplay", config.LowerImage == CustomizableImageState.Custom? "Custom lower image": "No lower image", null);
		}
	}

	protected override void OnSizeRequested(ref Requisition requisition)
	{
		base.OnSizeRequested(ref requisition);
		// The frame can raise the requested size beyond what the base layout asks for.
		_internalFrame.OnSizeRequested(ref requisition);
	}

	protected override void OnSizeAllocated(Gdk.Rectangle allocation)
	{
		base.OnSizeAllocated(allocation);
		var rect = allocation;
		// Allocations under 100 pixels in either direction are ignored, so the previous layout
		// stays in place.
		if (rect.Width < 100 || rect.Height < 100)
		{
			return;
		}
		if (rect.Width == _lastWidth && rect.Height == _lastHeight)
		{
			return;
		}
		_lastWidth = rect.Width;
		_lastHeight = rect.Height;
		if (_centralImage != null)
		{
			// If the pixbuf is larger than the widget in both directions, it is centred and
			// cropped evenly. For example, an 800x600 widget with a 1024x768 image gives (-112,
			// -84). Otherwise the image is anchored to the bottom-left corner.
			if (rect.Width < _centralImage.Width && rect.Height < _centralImage.Height)
			{
				_centralImagePosition.X = (rect.Width - _centralImage.Width) / 2;
				_centralImagePosition.Y = (rect.Height - _centralImage.Height) / 2;
			}
			else
			{
				_centralImagePosition.X = 0.0;
				_centralImagePosition.Y = rect.Height - _centralImage.Height;
			}
			_hasCentralImage = true;
		}
		// Portrait gets the stacked layout; square or landscape puts the frame in the right half.
		if (rect.Width < rect.Height)
		{
			_allocateMobileDisplay(rect);
		}
		else
		{
			_allocateLandscapeDisplay(rect);
		}
	}

	private void _allocateLandscapeDisplay(Gdk.Rectangle allocation)
	{
		var config = ClientScreenConfig.Addin;
		int W = allocation.Width / 2; //set in second half
		// All proportions are scaled from a 1024x768 design. At 1024x768 from the origin, W is
		// 512, so the frame is at X 557 and Y 20, with width 422 and height 728.
		var frameAllocation = new RectangleD(
			allocation.X + Math.Min(45, allocation.Width * 45 / 1024) + W,
			allocation.Y + allocation.Height * 20 / 768,
			W - 2 * Math.Min(45, allocation.Width * 45 / 1024),
			allocation.Height - 2 * (allocation.Height * 20 / 768));
		// The frame is capped at 500 wide and centred in the right half. At 1920x1080, W is 960
		// and the width would be 870, so the frame becomes X 1190 with width 500.
		if (frameAllocation.Width > 500)
		{
			frameAllocation = new RectangleD(allocation.X + W + (W - 500) / 2, frameAllocation.Y, 500, frameAllocation.Height);
		}
		_internalFrame.Allocation = frameAllocation;
		int sideIndent = Math.Min(20, allocation.Width * 20 / 1024);
		int vBlockSpacing = allocation.Height * 10 / 768;
		double y = frameAllocation.Y + vBlockSpacing;
		int messageHeight = allocation.Height * 40 / 768;
		_message.Allocation = new RectangleD(
			frameAllocation.X + sideIndent,
			y,
			frameAllocation.Width - 2 * sideIndent,
			messageHeight);
		// The heading sits at the top of the frame. The totals are anchored at the bottom, and the
		// sale list fills the space between them.
		y += messageHeight + vBlockSpacing;
		int totalsHeight = allocation.Height * 80 / 768;
		int secondaryTotalsHeight = BusinessDomain.AppConfiguration.ShowOperationTotalsInSecondaryCurrencyToo? totalsHeight: 0;
		int bottomMargins = totalsHeight + secondaryTotalsHeight;
		// For a 728-high frame at Y 20 with both totals shown, the primary total starts at 20 +
		// 728 - 160 - 10 = 578. The list runs from Y 80 with height 728 - 40 - 160 - 40 = 488, so
		// it ends 10 above the totals.
		double pY = frameAllocation.Y + frameAllocation.Height - bottomMargins - vBlockSpacing;
		_primaryTotal.Allocation = new RectangleD(
			frameAllocation.X + sideIndent,
			pY,
			frameAllocation.Width - 2 * sideIndent,
			totalsHeight);
		if (BusinessDomain.AppConfiguration.ShowOperationTotalsInSecondaryCurrencyToo)
		{
			double sY = pY + totalsHeight;
			_secondaryTotal.Allocation = new RectangleD(
				frameAllocation.X + sideIndent,
				sY,
				frameAllocation.Width - 2 * sideIndent,
				secondaryTotalsHeight);
		}
		_saleList.Allocation = new RectangleD(
			frameAllocation.X + sideIndent,
			y,
			frameAllocation.Width - 2 * sideIndent,
			frameAllocation.Height - messageHeight - bottomMargins - 4 * vBlockSpacing);
		_closureMessage.Allocation = frameAllocation;
		// This is the space left of the frame, which the side images share. Each image is inset by
		// 30 on both sides and is drawn only if more than 10 pixels wide remain.
		int externalFrameWidth = (int)frameAllocation.X - allocation.X;
		if (_lowerImageLeft != null)
		{
			// The central image takes the height between two 92-pixel bands. At a height of 768 it
			// gets 584 pixels, starting at Y 92.
			int availableHeight = allocation.Height - 92 - 92;
			if (externalFrameWidth - 60 > 10 && availableHeight > 10)
			{
				_lowerImageLeft.Allocation = new RectangleD(
					30,
					(allocation.Height - availableHeight) / 2,
					externalFrameWidth - 60,
					availableHeight);
				_hasLowerImageLeft = true;
			}
			else
			{
				_hasLowerImageLeft = false;
			}
		}
		if (_lowerImageRight!= null)
		{
			// The lower image takes the bottom 92-pixel band and the upper image takes the top
			// band. Both need a height above 184 so the two bands fit.
			if (externalFrameWidth - 60 > 10 && allocation.Height > 184)
			{
				_lowerImageRight.Allocation = new RectangleD(
					30,
					allocation.Height - 92,
					externalFrameWidth - 60,
					92);
				_hasLowerImageRight = true;
			}
			else
			{
				_hasLowerImageRight = false;
			}
		}
		if (_upperImage != null)
		{
			if (externalFrameWidth - 60 > 10 && allocation.Height > 184)
			{
				_upperImage.Allocation = new RectangleD(
					30,
					0,
					externalFrameWidth - 60,
					92);
				_hasUpperImage = true;
			}
			else
			{
				_hasUpperImage = false;
			}
		}
	}

	private void _allocateMobileDisplay(Gdk.Rectangle allocation)
	{
		var config = ClientScreenConfig.Addin;
		// Proportions are scaled from a 768x1024 portrait design. At that size the frame starts
		// 165 from each side and 213 from the top, and leaves 137 at the bottom.
		int frameWidth = allocation.Width * 165 / 768;
		int frameTopOffset = allocation.Height * 213 / 1024;
		int bottomMargin = allocation.Height * 137 / 1024;
		int imageWidth = allocation.Width - 60;
		int imageHeight = allocation.Height * 127 / 1024;
		if (_lowerImageLeft != null)
		{
			if (imageWidth > 10 && imageHeight > 10)
			{
				// The central image is centred in the space above the frame. At a height of 1024
				// it is 127 high and sits at Y 43.
				_lowerImageLeft.Allocation = new RectangleD(
					30,
					(frameTopOffset - imageHeight) / 2,
					imageWidth,
					imageHeight);
				_hasLowerImageLeft = true;
			}
			else
			{
				_hasLowerImageLeft = false;
			}
		}
		imageHeight = allocation.Height * 87 / 1024;
		if (imageWidth > 10 && imageHeight > 10)
		{
			// When both bottom images exist, each takes half the width. At a width of 768, each is
			// 324 wide, at X 30 and X 414, and 87 high, at Y 912.
			if (_lowerImageRight != null && _upperImage != null)
			{
				imageWidth = allocation.Width / 2 - 60;
				_lowerImageRight.Allocation = new RectangleD(
					30,
					allocation.Height - bottomMargin + (bottomMargin - imageHeight) / 2,
					imageWidth,
					imageHeight);
				_hasLowerImageRight = true;
				_upperImage.Allocation = new RectangleD(
					allocation.Width / 2 + 30,
					allocation.Height - bottomMargin + (bottomMargin - imageHeight) / 2,
					imageWidth,
					imageHeight);
				_hasUpperImage = true;
			}
			else if (_lowerImageRight != null)
			{
				_lowerImageRight.Allocation = new RectangleD(
					30,
					allocation.Height - bottomMargin + (bottomMargin - imageHeight) / 2,
					imageWidth,
					imageHeight);
				_hasLowerImageRight = true;
			}
			else if (_upperImage != null)
			{
				_upperImage.Allocation = new RectangleD(
					30,
					allocation.Height - bottomMargin + (bottomMargin - imageHeight) / 2,
					imageWidth,
					imageHeight);
				_hasUpperImage = true;
			}
		}
		else
		{
			if (_lowerImageRight != null)
			{
				_hasLowerImageRight = false;
			}
			if (_upperImage != null)
			{
				_hasUpperImage = false;
			}
		}

		var frameAllocation = new RectangleD(
			allocation.X + frameWidth,
			allocation.Y + frameTopOffset,
			allocation.Width - 2 * frameWidth,
			allocation.Height - frameTopOffset - bottomMargin);
		// As in landscape, the frame is capped at 500 wide and centred across the whole width.
		if (frameAllocation.Width > 500)
		{
			frameAllocation = new RectangleD(allocation.X + (allocation.Width - 500) / 2, frameAllocation.Y, 500, frameAllocation.Height);
		}
		_internalFrame.Allocation = frameAllocation;
		int sideIndent = Math.Min(20, allocation.Width * 20 / 1024);
		int vBlockSpacing = allocation.Height * 10 / 768;
		double y = frameAllocation.Y + vBlockSpacing;
		int messageHeight = allocation.Height * 40 / 768;
		_message.Allocation = new RectangleD(
			frameAllocation.X + sideIndent,
			y,
			frameAllocation.Width - 2 * sideIndent,
			messageHeight);
		y += messageHeight + vBlockSpacing;
		int totalsHeight = allocation.Height * 80 / 768;
		int secondaryTotalsHeight = BusinessDomain.AppConfiguration.ShowOperationTotalsInSecondaryCurrencyToo? totalsHeight: 0;
		int bottomMargins = totalsHeight + secondaryTotalsHeight;
		double pY = frameAllocation.Y + frameAllocation.Height - bottomMargins - vBlockSpacing;
		_primaryTotal.Allocation = new RectangleD(
			frameAllocation.X + sideIndent,
			pY,
			frameAllocation.Width - 2 * sideIndent,
			totalsHeight);
		if (BusinessDomain.AppConfiguration.ShowOperationTotalsInSecondaryCurrencyToo)
		{
			double sY = pY + totalsHeight;
			_secondaryTotal.Allocation = new RectangleD(
				frameAllocation.X + sideIndent,
				sY,
				frameAllocation.Width - 2 * sideIndent,
				secondaryTotalsHeight);
		}
		_saleList.Allocation = new RectangleD(
			frameAllocation.X + sideIndent,
			y,
			frameAllocation.Width - 2 * sideIndent,
			frameAllocation.Height - messageHeight - bottomMargins - 4 * vBlockSpacing);
		_closureMessage.Allocation = frameAllocation;
	}

	protected override void OnDraw(CustomDrawContext context)
	{
		context.SetColor(_background);
		var allocation = base.Allocation;
		// Gdk.Rectangle.Inflate grows the rectangle by the allocation's own X and Y offsets on
		// each side before the background fill.
		allocation.Inflate(allocation.X, allocation.Y);
		context.Rectangle(allocation.X, allocation.Y, allocation.Width, allocation.Height);
		context.Fill();

		if (_hasCentralImage)
		{
			context.SetSourcePixbuf(_centralImage, _centralImagePosition.X, _centralImagePosition.Y);
			context.Paint();
		}

		if (_hasUpperImage)
		{
			_upperImage.OnDraw(context);
		}

		if (_hasLowerImageLeft)
		{
			_lowerImageLeft.OnDraw(context);
		}

		if (_hasLowerImageRight)
		{
			_lowerImageRight.OnDraw(context);
		}

		// Later calls paint over earlier ones, so the frame covers any image beneath it and the
		// rounded message is drawn over the sale content.
		_internalFrame.OnDraw(context);
		_message.OnDraw(context);
		_saleList.OnDraw(context);
		_primaryTotal.OnDraw(context);
		_secondaryTotal.OnDraw(context);
		_closureMessage.OnDraw(context);
	}

	private void _registerClosed(object sender, EventArgs e)
	{
		// These two handlers apply their changes through ComponentHelper.Invoke, while the sale
		// and payment handlers set the fields directly.
		ComponentHelper.Invoke(_showRegisterClosedMessage);
		BusinessDomain.FeedbackProvider.TrackEvent("CustomerDisplay", "Closed Register", null);
	}

	private void _welcomeMessage(object sender, EventArgs e)
	{
		ComponentHelper.Invoke(_showLoggedInMessage);
		BusinessDomain.FeedbackProvider.TrackEvent("CustomerDisplay", "Show Welcome", null);
	}

	private void _saleDetail(object sender, DisplaySaleDetailEventArgs e)
	{
		var config = ClientScreenConfig.Addin;
		_message.Visible = true;
		_saleList.LoadSale(e.AllDetails, e.Detail, config.Language);
		_saleList.Visible = true;
		_primaryTotal.Text = Translator.GetString("Total") +"] " + Currency.ToString(e.Operation.TotalPlusVAT, PriceType.Sale, null);
		_primaryTotal.Visible = true;
		// The secondary total is shown only when the setting is on and the secondary currency's id
		// is not 1. It is the total divided by the exchange rate, so 120 at a rate of 2 shows 60.
		if (BusinessDomain.AppConfiguration.ShowOperationTotalsInSecondaryCurrencyToo && Currency.Secondary.Id != 1)
		{
			var amount = e.Operation.TotalPlusVAT / Currency.Secondary.ExchangeRate;
			_secondaryTotal.Text = Currency.ToString(amount, PriceType.Sale);
			_secondaryTotal.Visible = true;
		}
		else
		{
			_secondaryTotal.Visible = false;
		}
		// A new sale line clears any welcome, closed or payment message left on screen.
		_closureMessage.Visible = false;
	}

	private void _total(object sender, DisplayTotalEventArgs e)
	{
	}

	private void _payment(object sender, DisplayPaymentEventArgs e)
	{
		_message.Visible = false;
		_saleList.Visible = false;
		_primaryTotal.Visible = false;
		_secondaryTotal.Visible = false;
		// Change is the absolute difference between the amount received and the total. For
		// example, 50 received against 42.30 gives 7.70. When the difference is zero, the change
		// block is left out.
		double turnover = Math.Abs(e.TotalReceived - e.Total);
		string secondaryAmount = string.Empty;
		string secondaryTurnover = string.Empty;
		var secondaryCurrency = Currency.Secondary;
		if (BusinessDomain.AppConfiguration.ShowOperationTotalsInSecondaryCurrencyToo && secondaryCurrency.Id != 1)
		{
			secondaryAmount = Currency.ToString(e.TotalReceived / secondaryCurrency.ExchangeRate, PriceType.Sale);
			if (!Number.IsZero(turnover))
			{
			   secondaryTurnover = Currency.ToString(turnover / secondaryCurrency.ExchangeRate, PriceType.Sale);
			}
		}

		// Message lines in order: the received heading, the amount, the optional secondary amount,
		// then a blank line, the change heading, the change and the optional secondary change.
		var message = new StringBuilder();
		message.AppendLine(Translator.GetString("Amount received"));
		message.AppendLine(Currency.ToString(e.TotalReceived, PriceType.Sale, null));
		if (!String.IsNullOrWhiteSpace(secondaryAmount))
		{
			message.AppendLine(secondaryAmount);
		}
		if (!Number.IsZero(turnover))
		{
			message.AppendLine();
			message.AppendLine(Translator.GetString("Change"));
			message.AppendLine(Currency.ToString(turnover, PriceType.Sale, null));
			if (!String.IsNullOrWhiteSpace(secondaryTurnover))
			{
				message.AppendLine(secondaryTurnover);
			}
		}
		_closureMessage.Text = message.ToString();
		_closureMessage.Type = RoundedMessage.MessageType.CashPayment;
		_closureMessage.Visible = true;
		BusinessDomain.FeedbackProvider.TrackEvent("CustomerDisplay", "Show Payment", null);
	}

	public override void Dispose()
	{
		var device = BusinessDomain.DeviceManager;
		// These are the same five handlers the constructor added.
		device.ClientDisplayShowRegisterClosed -= _registerClosed;
		device.ClientDisplayShowWelcomeMessage -= _welcomeMessage;
		device.ClientDisplayShowSaleDetail -= _saleDetail;
		device.ClientDisplayShowTotal -= _total;
		device.ClientDisplayShowPayment -= _payment;
		base.Dispose();
	}

	private void _showRegisterClosedMessage()
	{
		// Sale content is hidden so only the rounded message is visible. A blank custom message
		// falls back to the translated default.
		_message.Visible = false;
		_saleList.Visible = false;
		_primaryTotal.Visible = false;
		_secondaryTotal.Visible = false;
		var message = ClientScreenConfig.Addin.CustomLoggedOutMessage;
		if (String.IsNullOrWhiteSpace(message))
		{
			message = Translator.GetString("logged out");
		}
		_closureMessage.Text = message;
		_closureMessage.Type = RoundedMessage.MessageType.Stop;
		_closureMessage.Visible = true;
	}
	private void _showLoggedInMessage()
	{
		// Same as the closed message, but with the welcome text and the Welcome message type.
		_message.Visible = false;
		_saleList.Visible = false;
		_primaryTotal.Visible = false;
		_secondaryTotal.Visible = false;
		var message = ClientScreenConfig.Addin.CustomWelcomeMessage;
		if (String.IsNullOrWhiteSpace(message))
		{
			message = Translator.GetString("Welcome to") + Environment.NewLine + Translator.GetString("QuickShop");
		}
		_closureMessage.Text = message;
		_closureMessage.Type = RoundedMessage.MessageType.Welcome;
		_closureMessage.Visible = true;
	}
}
