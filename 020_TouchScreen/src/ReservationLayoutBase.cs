/*
 * Base layout for kiosk reservation screens that positions a background camera image, up to three
 * image buttons (close, info, select) and a rounded main panel whenever its size changes. Wide
 * allocations put the buttons in a left column and the panel on the right. Portrait allocations
 * put the info button on top, the select and close buttons along the bottom, and the panel in
 * between. The computed panel rectangle is passed to the subclass through OnWideLayoutArranged or
 * OnNarrowLayoutArranged. The visibility flags set during allocation decide what OnDraw paints.
 */
using Cairo;
using Gdk;

using Warehouse.Business.Geometry;
using Warehouse.Widgets.CustomDraw;
using PointD = Warehouse.Business.Geometry.PointD;
using Color = Cairo.Color;
using Rectangle = Gdk.Rectangle;

abstract class ReservationLayoutBase : LayoutBase
{
	private readonly Color bgcolor;
	private readonly Pixbuf pixbuf;
	private readonly ResizeableImage imgClose;
	private readonly ResizeableImage imgInfoButton;
	private readonly ResizeableImage imgSelectButton;
	private readonly RoundedBackground mainPanel;
	/// <summary>
	/// Each flag is set in OnSizeAllocated or ArrangePortrait and checked in OnDraw, so an element
	/// is drawn only after a layout has placed it.
	/// </summary>
	private bool imageVisible = false;
	private bool cancelButtonVisible = false;
	private bool selectButtonVisible = false;
	private bool infoButtonVisible = false;

    private PointD imagePosition = new PointD();
	/// <summary>
	/// The last laid-out size, used to skip recomputing when the allocation has not changed.
	/// </summary>
	private int oldWidth = 0;
	private int oldHeight = 0;

	protected abstract void OnWideLayoutArranged(Rectangle allocation, RectangleD mainPanelAllocation);
	protected abstract void OnNarrowLayoutArranged(Rectangle allocation, RectangleD mainPanelAllocation);
	protected abstract void OnDrawOverlay(CustomDrawContext cr);
	
	protected ReservationLayoutBase(KioskSettings context, bool embedded)
	    :base(embedded)
	{
		this.bgcolor = context.GetPanelBgColor();
		this.pixbuf = context.GetCameraImage();

		imgClose = context.GetCancelImage(this);
		imgInfoButton = context.GetInfoButtonImage(this);
		imgSelectButton = context.GetSelectButtonImage(this);

		mainPanel = new RoundedBackground(this) { Color = context.GetMessageTheme().PanelBgColor };
	}

	public Color GetBackgroundColor()
	{
		return bgcolor;
	}
	
	protected RoundedBackground GetPanelBackground()
	{
		return mainPanel;
	}

	protected override void OnSizeRequested(ref Gtk.Requisition size)
	{
		base.OnSizeRequested(ref size);
		mainPanel.OnSizeRequested(ref size);
	}

	protected override void OnSizeAllocated(Rectangle allocation)
	{
		base.OnSizeAllocated(allocation);
		var rect = allocation;

		// Allocations under 100 pixels in either direction leave the previous layout and flags
		// untouched.
		if(rect.Width < 100 || rect.Height < 100)
			return;

		if(rect.Width == oldWidth && rect.Height == oldHeight)
			return;

		oldWidth = rect.Width;
		oldHeight = rect.Height;
		
		if(pixbuf != null)
		{
			// The image is centred only when it is larger than the allocation in both directions,
			// which gives negative offsets that crop it evenly. For example, an 800x600 allocation
			// with a 1024x768 image gives X=-112 and Y=-84. Otherwise the image is pinned to the
			// bottom-left corner.
			if(rect.Width < pixbuf.Width && rect.Height < pixbuf.Height)
			{
			    imagePosition.X = (rect.Width - pixbuf.Width) / 2;
			    imagePosition.Y = (rect.Height - pixbuf.Height) / 2;
			}
			else
			{
			    imagePosition.X = 0;
			    imagePosition.Y = rect.Height - pixbuf.Height;
			}
			imageVisible = true;
		}

		// Portrait orientation
		if(rect.Width < rect.Height)
		{
			ArrangePortrait(rect);
			return;
		}

		// Landscape orientation

		int btnWidth = rect.Width * 45 / 1024;
		int btnStart = rect.Height * 80 / 768;

        int left_width = rect.Width / 2 + btnWidth;

        if(imgInfoButton != null)
		{
			// The info button fills the height between the 92-pixel close strip at the top and the
			// 92-pixel select strip at the bottom, inset 30 pixels on both sides.
			int height = rect.Height - 92 - 92;
			if(left_width - 60 > 10 && height > 10)
			{
				imgInfoButton.Allocation = new RectangleD(30, (rect.Height - height) / 2, left_width - 60, height);
			    infoButtonVisible = true;
			}
			else
			    infoButtonVisible = false;
		}

		if(imgSelectButton != null)
		{
			if(left_width - 60 > 10 && rect.Height > 92 + 92)
			{
				imgSelectButton.Allocation = new RectangleD(30, rect.Height - 92, left_width - 60, 92);
			    selectButtonVisible = true;
			}
            else
                selectButtonVisible = false;
		}

		if(imgClose != null)
		{
			if(left_width - 60 > 10 && rect.Height > 92 + 92)
			{
				imgClose.Allocation = new RectangleD(30, 0, left_width - 60, 92);
			    cancelButtonVisible = true;
			}
			else
			    cancelButtonVisible = false;
		}

		// The panel starts at the end of the button column and leaves a right margin of btnWidth.
		// At 1280 wide it spans x=696 with width 528, ending at 1224.
		var panelRect = new RectangleD(rect.X + left_width, rect.Y + btnStart, rect.Width / 2 - (2 * btnWidth), rect.Height - (2 * btnStart));
		mainPanel.Allocation = panelRect;
		OnWideLayoutArranged(rect, panelRect);
	}

	private void ArrangePortrait(Rectangle rect)
	{
		// Portrait sizes scale from a 768x1024 reference.
		int startX = rect.Width * 165 / 768;
		int startY = rect.Height * 213 / 1024;
		int bottomHeight = rect.Height * 137 / 1024;
		int btnWidth = rect.Width - 60;
		int btnHeight = rect.Height * 127 / 1024;

		if(imgInfoButton != null)
		{
			if(btnWidth > 10 && btnHeight > 10)
			{
				imgInfoButton.Allocation = new RectangleD(30, (startY - btnHeight) / 2, btnWidth, btnHeight);
				infoButtonVisible = true;
			}
			else
				infoButtonVisible = false;
		}

		// btnHeight is reused here for the shorter bottom-row buttons.
		btnHeight = rect.Height * 87 / 1024;
		if(btnWidth > 10 && btnHeight > 10)
		{
			int btnY = rect.Height - bottomHeight + (bottomHeight - btnHeight) / 2;

			// When both bottom buttons exist, they share the width in two halves, each with
			// 30-pixel side insets.
			if(imgSelectButton != null && imgClose != null)
			{
				btnWidth = rect.Width / 2 - 60;
				imgSelectButton.Allocation = new RectangleD(30, btnY, btnWidth, btnHeight);
				selectButtonVisible = true;
				imgClose.Allocation = new RectangleD(rect.Width / 2 + 30, btnY, btnWidth, btnHeight);
				cancelButtonVisible = true;
			}
			else if(imgSelectButton != null)
			{
				imgSelectButton.Allocation = new RectangleD(30, btnY, btnWidth, btnHeight);
				selectButtonVisible = true;
			}
			else if(imgClose != null)
			{
				imgClose.Allocation = new RectangleD(30, btnY, btnWidth, btnHeight);
				cancelButtonVisible = true;
			}
		}
		else
		{
			if(imgSelectButton != null)
				selectButtonVisible = false;

			if(imgClose != null)
				cancelButtonVisible = false;
		}

		var panelRect = new RectangleD(rect.X + startX, rect.Y + startY, rect.Width - (2 * startX), rect.Height - startY - bottomHeight);
		mainPanel.Allocation = panelRect;
		OnNarrowLayoutArranged(rect, panelRect);
	}

	protected override void OnDraw(CustomDrawContext cr)
	{
		cr.SetColor(bgcolor);
		var allocation = Allocation;
		allocation.Inflate(allocation.X, allocation.Y);
		cr.Rectangle(allocation.X, allocation.Y, allocation.Width, allocation.Height);
		cr.Fill();

		if(imageVisible)
		{
			cr.SetSourcePixbuf(pixbuf, imagePosition.X, imagePosition.Y);
			cr.Paint();
		}

		if(cancelButtonVisible)
			imgClose.OnDraw(cr);

		if(infoButtonVisible)
			imgInfoButton.OnDraw(cr);

		if(selectButtonVisible)
			imgSelectButton.OnDraw(cr);
		
		// The panel is painted after the buttons, then the subclass overlay. The current dialog
		// comes last so it sits on top, sized to the whole allocation.
		mainPanel.OnDraw(cr);
        OnDrawOverlay(cr);

		if(CurrentDialog != null)
		{
			CurrentDialog.SetAllocation(Allocation);
			CurrentDialog.OnDraw(cr);
		}
	}
}
