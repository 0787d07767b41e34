/*
 * Draws a tile with a square image above a word-wrapped caption, and forwards button presses and
 * releases to subscribed handlers. The image is the cached logo, a full-size version loaded once
 * when the logo is smaller than the square, or a default resource. It is cover-scaled into a
 * rounded square, and the scaled copy is kept between draws. Press, release and motion events flip
 * a pressed flag that starts a colour transition. While that transition lasts, OnDraw keeps
 * queueing redraws, and the colour getters clear it once it ends. Handler lists are updated with
 * compare-and-swap loops.
 */
using System;
using System.Threading;
using Cairo;
using Gdk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Widgets.CustomDraw;
using Gtk;
using Color = Cairo.Color;

internal sealed class BookingTile : CustomDrawable
{
	private static readonly Color imageBackgroundColor = new Color(0x11 / 255d, 0x11 / 255d, 0x11 / 255d);
	private static readonly Color normalBackgroundColor = new Color(0x26 / 255d, 0x26 / 255d, 0x26 / 255d);
	private static readonly Color pressedBackgroundColor = new Color(0x00 / 255d, 0xD5 / 255d, 0x4B / 255d);
	private static readonly Color normalTextColor = new Color(0xFE / 255d, 0xFE / 255d, 0xFE / 255d);
	private static readonly Color pressedTextColor = new Color(0xF5 / 255d, 0xF5 / 255d, 0xF5 / 255d);
	/// <summary>
	/// Used when neither a logo nor a full image is available.
	/// </summary>
	private static readonly Pixbuf defaultImage = Pixbuf.LoadFromResource(StringResolver.ResolveString(-1291022500));

	private readonly PangoTextSizeMeasurementCache textSizeCache = new PangoTextSizeMeasurementCache();
	private readonly long userImageId;
	private readonly UserPagedLayoutDialog owner;
	private readonly string caption;
	private readonly Pixbuf logo;
	/// <summary>
	/// The from-colours hold the target colours at the moment the pressed state changed;
	/// transitionEnd is null when no transition is running.
	/// </summary>
	private Color? fromBackgroundColor;
	private Color? fromTextColor;
	private DateTime? transitionEnd;
	private bool pressed;
	/// <summary>
	/// Loaded on the first draw where the logo is smaller than the square in both dimensions, then
	/// reused.
	/// </summary>
	private Pixbuf fullImage;
	/// <summary>
	/// Size and factor of the cached scaledImage; it is rebuilt when either differs from the
	/// current draw.
	/// </summary>
	private SizeD scaledSize;
	private double scaledFactor;
	private Pixbuf scaledImage;
	private ButtonPressEventHandler buttonPressHandlers;
	private ButtonReleaseEventHandler buttonReleaseHandlers;

	public BookingTile(UserPagedLayoutDialog entity, string name, long logoImageId) : base(entity, true)
	{
		this.userImageId = logoImageId;
		this.owner = entity;
		this.caption = name;
		var userImage = UserImage.Cache.Get(logoImageId, 0, true);
		// A missing cache entry leaves logo null, so OnDraw paints a gradient derived from the
		// image id behind the default image.
		if (userImage != null)
			this.logo = userImage.Data.LoadGtkImage().Pixbuf;
	}

	public long GetUserImageId()
		=> this.userImageId;

	public void AddPressHandler(ButtonPressEventHandler value)
	{
		ButtonPressEventHandler tmp;
		ButtonPressEventHandler txt = this.buttonPressHandlers;
		do {
			tmp = txt;
			// Combine builds a new list from the snapshot. CompareExchange stores it only if the
			// field still holds that snapshot; otherwise the loop retries with the value it found,
			// so concurrent changes are not lost.
			ButtonPressEventHandler rhs = (ButtonPressEventHandler)Delegate.Combine(tmp, value);
			txt = Interlocked.CompareExchange(ref this.buttonPressHandlers, rhs, tmp );
		} while ( txt != tmp);
	}

	public void RemovePressHandler(ButtonPressEventHandler value)
	{
		ButtonPressEventHandler tmp;
		ButtonPressEventHandler txt = this.buttonPressHandlers;
		do {
			tmp = txt;
			// Same loop with Delegate.Remove; a handler that is not in the list leaves it
			// unchanged.
			ButtonPressEventHandler rhs = (ButtonPressEventHandler)Delegate.Remove(tmp, value);
			txt = Interlocked.CompareExchange(ref this.buttonPressHandlers, rhs, tmp );
		} while ( txt != tmp);
	}

	public void AddReleaseHandler(ButtonReleaseEventHandler value)
	{
		ButtonReleaseEventHandler tmp;
		ButtonReleaseEventHandler txt = this.buttonReleaseHandlers;
		do {
			tmp = txt;
			ButtonReleaseEventHandler rhs  = (ButtonReleaseEventHandler)Delegate.Combine(tmp, value);
			txt = Interlocked.CompareExchange(ref this.buttonReleaseHandlers, rhs, tmp);
		} while ( txt != tmp);
	}

	public void RemoveReleaseHandler(ButtonReleaseEventHandler value)
	{
		ButtonReleaseEventHandler tmp;
		ButtonReleaseEventHandler txt = this.buttonReleaseHandlers;
		do {
			tmp = txt;
			ButtonReleaseEventHandler rhs  = (ButtonReleaseEventHandler)Delegate.Remove(tmp, value);
			txt = Interlocked.CompareExchange(ref this.buttonReleaseHandlers, rhs, tmp);
		} while ( txt != tmp);
	}

	public override void OnDraw(CustomDrawContext ctx)
	{
		if(!Visible)
			return;

		var area = Allocation;

		ctx.SetColor(GetBackgroundColor());
		// The background extends 5 pixels past the allocation on every side.
		ctx.Rectangle(area.X - 5, area.Y - 5, area.Width + 10, area.Height + 10);
		ctx.Fill();

		// The image square is as tall as the allocation is wide; the caption gets the height left
		// below it.
		var imageRect = new RectangleD { X = area.X, Y = area.Y, Width = area.Width, Height = area.Width };
		if (logo != null)
			ctx.SetColor(imageBackgroundColor);
		else
			GradientPainter.DrawGradientByDigitSum(ctx.Context, imageRect, this.userImageId);
		ctx.RoundedRectangle(imageRect.X, imageRect.Y, imageRect.Width, imageRect.Height, 25, CairoCorners.All, false);
		// FillPreserve keeps the rounded path so Clip confines the image to the rounded corners.
		ctx.FillPreserve();
		ctx.Clip();

		Pixbuf pixbuf = logo;
		if (logo != null && logo.Width < imageRect.Width && logo.Height < imageRect.Height)
		{
			if (fullImage == null)
			{
				var image = UserImage.Cache.Get(userImageId, 0, false);
				fullImage = image == null ? logo : image.Data.LoadGtkImage().Pixbuf;
			}
			pixbuf = fullImage;
		}
		if (pixbuf == null)
			pixbuf = defaultImage;

		var px = imageRect;
		// An image narrower than the square is first centred at its natural size, so small images
		// are never enlarged.
		if (px.Width > pixbuf.Width)
		{
			px.X += (px.Width - pixbuf.Width) / 2;
			px.Y += (px.Height - pixbuf.Height) / 2;
			px.Width = pixbuf.Width;
			px.Height = pixbuf.Height;
		}
		// This is cover scaling. For a 200 square and a 400x300 image, width is 200*400/300 ≈
		// 266.7, which exceeds 200. So scale becomes 200/300 ≈ 0.667, px shifts left by ≈33.3 and
		// widens to ≈266.7, and the clip hides the overflow.
		var width = px.Height * pixbuf.Width / pixbuf.Height;
		double scale;
		if (width > px.Width)
		{
			scale = px.Height / pixbuf.Height;
			px.X -= (width - px.Width) / 2;
			px.Width += width - px.Width;
		}
		else
		{
			var height = px.Width * pixbuf.Height / pixbuf.Width;
			scale = px.Width / pixbuf.Width;
			px.Y -= (height - px.Height) / 2;
			px.Height += height - px.Height;
		}

		// At scale 1 the pixbuf is painted directly and the cached scaled copy is not touched.
		if (Number.IsEqualTo(scale, 1))
		{
			ctx.SetSourcePixbuf(pixbuf, px.X, px.Y);
			ctx.Paint();
		}
		else
		{
			if (scaledSize != px.Size || !Number.IsEqualTo(scaledFactor, scale) || this.scaledImage == null)
			{
				// The previous scaled copy is disposed before it is replaced.
				this.scaledImage?.Dispose();
				scaledSize = px.Size;
				scaledFactor = scale;
				this.scaledImage = new Pixbuf(Colorspace.Rgb, true, 8, (int)px.Width, (int)px.Height);
				pixbuf.Scale(scaledImage, 0, 0, scaledImage.Width, scaledImage.Height, 0, 0, scale, scale, InterpType.Hyper);
			}
			ctx.SetSourcePixbuf(scaledImage, px.X, px.Y);
			ctx.Paint();
		}

		// The clip is reset before drawing the caption so the text is not cut to the image's
		// rounded square.
		ctx.ResetClip();

		ctx.Layout.Ellipsize = Pango.EllipsizeMode.None;
		ctx.Layout.Alignment = Pango.Alignment.Center;
		ctx.Layout.Width = (int) (area.Width * Pango.Scale.PangoScale);
		ctx.Layout.Wrap = Pango.WrapMode.Word;
		var maxHeight = (int) (area.Height - imageRect.Height - 2);
		var style = new PangoStyle { Text = caption };
		// The returned size is used only to centre the caption vertically within the remaining
		// height.
		var size = this.textSizeCache.FitExactSizeMarkup(ctx.Layout, style, (int)area.Width, maxHeight, Pango.EllipsizeMode.None);
		ctx.Layout.SetMarkup((string) style);

		ctx.SetColor(GetTextColor());
		ctx.MoveTo(area.X, area.Y + imageRect.Height + 2 + (maxHeight - size.Height) / 2);
		ctx.ShowLayout();

		// While a transition is active, each draw queues the next one, so the colours animate
		// until the getters clear transitionEnd.
		if (transitionEnd != null)
			this.QueueDrawIdle();
	}

	private Color GetBackgroundColor()
	{
		var now = DateTime.Now;
		if (this.transitionEnd != null && (this.transitionEnd.Value <= now))
			this.transitionEnd = null;
		if (this.transitionEnd == null || (this.fromBackgroundColor == null))
			return GetTargetBackgroundColor();

		// Progress falls from 1 to 0 as the end nears. With 75 ms left, progress is 0.5 and the
		// from and target colours blend equally.
		var progress = (this.transitionEnd.Value - now).TotalMilliseconds / 150;
		var targetColor = GetTargetBackgroundColor();
		var fromColor = this.fromBackgroundColor.Value;
		return new Color(
			fromColor.R * progress + targetColor.R * (1 - progress),
			fromColor.G * progress + targetColor.G * (1 - progress),
			fromColor.B * progress + targetColor.B * (1 - progress));
	}

	private Color GetTextColor()
	{
		var now = DateTime.Now;
		if (this.transitionEnd != null && (this.transitionEnd.Value <= now))
			this.transitionEnd = null;
		if (this.transitionEnd == null || (this.fromTextColor == null))
			return GetTargetTextColor();

		var progress = (this.transitionEnd.Value - now).TotalMilliseconds / 150;
		var targetColor = GetTargetTextColor();
		var fromColor = this.fromTextColor.Value;
		return new Color(
			fromColor.R * progress + targetColor.R * (1 - progress),
			fromColor.G * progress + targetColor.G * (1 - progress),
			fromColor.B * progress + targetColor.B * (1 - progress));
	}

	private Color GetTargetBackgroundColor()
		=> !pressed ? normalBackgroundColor : pressedBackgroundColor;

	private Color GetTargetTextColor()
		=> !pressed ? normalTextColor : pressedTextColor;

	private void SetPressed(bool value)
	{
		if(pressed == value)
			return;

		this.fromBackgroundColor = GetTargetBackgroundColor();
		this.fromTextColor = GetTargetTextColor();
		// A press sets the end to now, so the getters treat the transition as already over and
		// switch at once; a release fades over 150 ms.
		transitionEnd = value ? DateTime.Now : DateTime.Now.AddMilliseconds(150);
		pressed = value;
		this.QueueDrawIdle();
	}

	protected override void OnMotionNotifyEvent(object o, MotionNotifyEventArgs args)
	{
		// Any pointer motion clears the pressed state and starts the fade back.
		SetPressed(false);
	}

	protected override void OnButtonPressEvent(object o, ButtonPressEventArgs args)
	{
		// Events outside the tile, while hidden or insensitive, or already handled (RetVal set)
		// are ignored.
		if(!EventsAllowed || !Sensitive || !Visible || args.Event.Type != EventType.ButtonPress || !EventsAllocation.Contains(args.Event.X, args.Event.Y) || args.RetVal != null)
			return;

		SetPressed(true);
		// Press handlers receive fresh empty args, not the original event.
		buttonPressHandlers?.Invoke(this, new ButtonPressEventArgs());

		args.RetVal = true;
		this.QueueDrawIdle();
	}

	protected override void OnButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
	{
		if(!EventsAllowed || !Sensitive || !Visible || args.Event.Type != EventType.ButtonRelease || !EventsAllocation.Contains(args.Event.X, args.Event.Y) || args.RetVal != null)
			return;

		// Release handlers receive the original args and run before the pressed state clears.
		this.buttonReleaseHandlers?.Invoke(this, args);
		SetPressed(false);
		args.RetVal = true;
		this.QueueDrawIdle();
	}

	public BookingTile WithClickAction(Action<BookingTile> action)
	{
		// The action fires on press, not on release.
		AddPressHandler((s, e) => action(this));
		return this;
	}
}
