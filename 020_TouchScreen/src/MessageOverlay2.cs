/*
 * Draws a full-window message overlay: a translucent fill in the given colour, a rounded panel
 * coloured by message type, the wrapped message text and an optional OK button. It hides either
 * when the button is pressed or, when an auto-hide time above zero is set, after that many seconds
 * through the debounce helper; both paths set Visible to false and then invoke the hidden
 * handlers. Positions are recomputed on the next draw whenever recalculateWindowSizesRequested is
 * set, scaled from a 1024×768 landscape or 768×1024 portrait reference. Set the message type
 * before the button and handlers, because changing the type clears both.
 */
using Cairo;
using System;
using System.Collections.Generic;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Widgets.CustomDraw;

internal sealed class MessageOverlay2 : LayoutDialogBase
{
	private readonly Color backgroundColor;
	private readonly RoundedBackground background;
	private readonly RoundedMessage message;
	private readonly CustomDrawButton okButton;

	private GtkDebounceHelper debounce;
	private bool wasDrawn;
	private EventHandler OkButtonPressedHandler;
	private bool visible;

	/// <summary>
	/// Auto-hide time in seconds; zero or less, including this initial value, disables auto-hide.
	/// </summary>
	private int closeDelaySeconds = -1;

	public MessageOverlay2(LayoutBase args, KioskSettings theme, Color backgroundColor)
		: base(args)
	{
		this.backgroundColor = backgroundColor;

		// Auto-hide action, with the same steps as pressing OK, so the hidden handlers run
		// whichever way the overlay closes.
		this.debounce = new GtkDebounceHelper(() =>
		{
			this.Visible = false;
			this.OkButtonPressedHandler?.Invoke(this, EventArgs.Empty);
		}, 500.0);

		this.background = new RoundedBackground(args);
		this.message = new RoundedMessage(args);

		this.okButton = new CustomDrawButton(this, null, null, -1, true)
		{
			Theme = theme.GetSubActionButtonTheme(),
			Visible = false
		}.OnPressed(this.OkButtonPressed);

		this.SetMessageType(RoundedMessage.MessageType.Ok);

		this.EnableCloseDelay();
	}

	public void AddHiddenHandler(EventHandler handler)
	{
		// Lock-free add: the handler is combined onto a snapshot, and the result is published only
		// if the field still holds that snapshot; if another thread changed it in between,
		// CompareExchange returns the newer value and the loop retries with it.
		EventHandler lastHandler = this.OkButtonPressedHandler;
		EventHandler updatedHandler;
		do
		{
			updatedHandler = lastHandler;
			EventHandler nextHandler = (EventHandler)Delegate.Combine(updatedHandler, handler);
			lastHandler = Interlocked.CompareExchange(ref this.OkButtonPressedHandler, nextHandler, updatedHandler);
		}
		while (lastHandler != updatedHandler);
	}

	public void RemoveHiddenHandler(EventHandler handler)
	{
		// Same retry loop as AddHiddenHandler, using Delegate.Remove instead of Delegate.Combine.
		EventHandler lastHandler = this.OkButtonPressedHandler;
		EventHandler updatedHandler;
		do
		{
			updatedHandler = lastHandler;
			EventHandler nextHandler = (EventHandler)Delegate.Remove(updatedHandler, handler);
			lastHandler = Interlocked.CompareExchange(ref this.OkButtonPressedHandler, nextHandler, updatedHandler);
		}
		while (lastHandler != updatedHandler);
	}

	public override bool Visible
	{
		get => this.visible;
		set
		{
			// Setting the current value again does nothing, so showing an overlay that is already
			// visible does not restart the auto-hide timer.
			if (this.visible == value)
				return;

			this.visible = value;

			this.background.Visible = value;
			this.message.Visible = value;

			this.OnVisibilityChanged(value);

			if (value)
				this.EnableCloseDelay();
			else
			{
				// Stopping the timer on hide keeps a pending auto-hide from invoking the handlers
				// a second time after an OK press has already closed the overlay.
				this.debounce.Stop();
				this.wasDrawn = false;
			}

			this.QueueDrawIdle();
		}
	}

	public void SetMessageText(string text)
	{
		if (text != null)
			text = Str.Wrap(text, 40, 100, true);

		// The comparison happens after wrapping, so setting the same text again causes no redraw;
		// null is stored unwrapped.
		if (this.message.Text == text)
			return;

		this.message.Text = text;

		this.QueueDrawIdle();
	}

	public RoundedMessage.MessageType GetMessageType()
		=> this.message.Type;

	public void SetMessageType(RoundedMessage.MessageType type)
	{
		if (this.message.Type == type)
			return;

		// Changing the type also hides the button and drops every hidden handler.
		this.message.Type = type;
		this.background.Color = this.message.Theme.GetBgColor(type);
		this.SetButtonVisible(false);
		this.OkButtonPressedHandler = null;

		this.QueueDrawIdle();
	}

	public void SetAutoHideSeconds(int seconds)
	{
		if (this.closeDelaySeconds == seconds)
			return;

		this.closeDelaySeconds = seconds;

		// A visible overlay restarts its timer with the new length; a hidden one picks up the new
		// length the next time it is shown.
		if (this.visible)
			this.EnableCloseDelay();
	}

	public void SetButtonVisible(bool enabled)
	{
		this.okButton.Visible = enabled;
		// The button takes space from the message area, so the layout must be recalculated on the
		// next draw.
		this.recalculateWindowSizesRequested = true;
	}

	public void SetButtonText(string text)
		=> this.okButton.Text = text;

	protected override void RecalculateWindowSizes(CustomDrawContext context)
	{
		// The flag is cleared first, so only a later change needs to set it again.
		this.recalculateWindowSizesRequested = false;

		if (this.Allocation.IsPortrait)
			this.RecalculateWindowPortraitSizes();
		else
			this.RecalculateWindowLandscapeSizes();
	}

	private void RecalculateWindowLandscapeSizes()
	{
		RectangleD windowBounds = this.Allocation;

		RectangleD bgBounds = windowBounds;

		// At 1024×768 the amounts are -(128 + 45) = -173 horizontally and -80 vertically; other
		// window sizes scale in proportion.
		bgBounds.Inflate(
			-windowBounds.Width / 8 - (windowBounds.Width * 45.0 / 1024.0),
			-(windowBounds.Height * 80 / 768.0));
		this.background.Allocation = bgBounds;

		if (this.okButton.Visible)
		{
			bgBounds.Inflate(
				-(windowBounds.Width * 28 / 1024.0),
				-(windowBounds.Height * 22 / 768.0));
			// At height 768 the button strip is 72 high. The next call's result is not used; that
			// call only removes a 10-unit gap between the message and the button.
			this.okButton.Allocation = bgBounds.CutFromBottom(windowBounds.Height * 72 / 768.0);
			bgBounds.CutFromBottom(10);
		}

		this.message.Allocation = bgBounds;
	}

	private void RecalculateWindowPortraitSizes()
	{
		RectangleD windowBounds = this.Allocation;
		RectangleD bgBounds = windowBounds;

		// At 768×1024 this gives -65 horizontally; the panel then starts 213 below the top and
		// ends 137 above the bottom, which leaves a height of 674.
		bgBounds.Inflate(-(windowBounds.Width * 65 / 768.0), 0);

		double topMargin = (windowBounds.Height * 213 / 1024.0);
		double bottomMargin = (windowBounds.Height * 137 / 1024.0);

		bgBounds.Y += topMargin;
		bgBounds.Height -= topMargin + bottomMargin;

		this.background.Allocation = bgBounds;

		if (this.okButton.Visible == true)
		{
			bgBounds.Inflate(
				-(windowBounds.Width * 28 / 768.0),
				-(windowBounds.Height * 22 / 1024.0));
			this.okButton.Allocation = bgBounds.CutFromBottom(windowBounds.Height * 72 / 1024.0);
			bgBounds.CutFromBottom(10);
		}

		this.message.Allocation = bgBounds;
	}

	public override void OnDraw(CustomDrawContext context)
	{
		if (this.visible == false)
			return;

		if (this.recalculateWindowSizesRequested)
			this.RecalculateWindowSizes(context);

		// Dims the whole allocation at 90% opacity before the panel, the text and the button are
		// painted over it, in that order.
		context.SetSourceRGBA(this.backgroundColor.R, this.backgroundColor.G, this.backgroundColor.B, 0.9);
		context.Rectangle(this.Allocation.X, this.Allocation.Y, this.Allocation.Width, this.Allocation.Height);
		context.Fill();

		this.background.OnDraw(context);
		this.message.OnDraw(context);
		this.okButton.OnDraw(context);

		this.wasDrawn = true;
	}

	private void EnableCloseDelay()
	{
		if (this.closeDelaySeconds <= 0)
			return;

		this.debounce.SetNextWait(1000 * this.closeDelaySeconds);
		this.debounce.Signal();
	}

	public override void Dispose()
	{
		this.debounce.Dispose();
		this.debounce = null;
		base.Dispose();
	}

	private void OkButtonPressed(CustomDrawButton button)
	{
		// Hiding first also stops the auto-hide timer, so the handlers run once per close.
		this.Visible = false;
		this.OkButtonPressedHandler?.Invoke(this, EventArgs.Empty);
	}
}
