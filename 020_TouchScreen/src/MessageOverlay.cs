/*
 * Draws a message panel over its parent layout: a 0.9-alpha fill over the whole allocation, a
 * rounded background, a title message and two stacked buttons. Setting Visible to true shows the
 * buttons, restarts their auto-press and sets the panel alpha from the kiosk screen mode; setting
 * it false hides them. The primary button hides the overlay and raises confirmed, while the
 * secondary hides it and raises cancelled; handlers are attached through the Add and Remove
 * methods. OnDraw recomputes the layout when requested, choosing portrait or landscape proportions
 * of the allocation.
 */
using System;
using Cairo;
using Warehouse.Business.Geometry;
using Warehouse.TouchScreen;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Themes;

/// <summary>
/// Class for drawing a translucent round panel
/// </summary>
internal sealed class MessageOverlay : LayoutDialogBase
{
	private readonly KioskSettings kiosk;
	private readonly RoundedBackground background;
	private readonly RoundedMessage message;
	private readonly CustomDrawButton goToReportsButton;
	private readonly CustomDrawButton closeButton;
	private readonly Color backgroundColor;
	/// <summary>
	/// Backing field for Visible; OnDraw returns at once while it is false.
	/// </summary>
	private bool visible;

	/// <summary>
	/// Kept private and reachable only through AddConfirmed and RemoveConfirmed, as cancelled is
	/// through its own pair.
	/// </summary>
	private event EventHandler confirmed;

	private event EventHandler cancelled;

	public MessageOverlay(LayoutBase parent, KioskSettings kiosk, Color backgroundColor, int goToReportsButtonTranslationId = -1, int closeButtonTranslationId = -1)
		: base(parent)
	{
		this.kiosk = kiosk;
		this.backgroundColor = backgroundColor;

		var messageTheme = kiosk.GetMessageTheme();

		background = new RoundedBackground(this)
		{
			Color = messageTheme.PanelBgColor
		};

		message = new RoundedMessage(this)
		{
			Type = RoundedMessage.MessageType.TITLE,
			Theme = messageTheme
		};

		goToReportsButton = new CustomDrawButton(this, null, null, goToReportsButtonTranslationId, true)
		{
			Theme = ButtonThemeMainAction.Instance,
		}.OnPressed(OnGoToReportsPressed);

		closeButton = new CustomDrawButton(this, null, null, closeButtonTranslationId, true)
		{
			Theme = kiosk.GetSubActionButtonTheme(),
		}.OnPressed(_ =>
		{
			Visible = false;
			cancelled?.Invoke(this, EventArgs.Empty);
		});
	}

	#region Public methods

	public override bool Visible
	{
		get => visible;
		set
		{
			// Assigning the current value returns here, so auto-press is not restarted and no
			// redraw is queued.
			if (visible == value)
				return;

			visible = value;
			message.Visible = value;
			OnVisibilityChanged(value);

			if (value)
			{
				goToReportsButton.Visible = true;
				closeButton.Visible = true;
				goToReportsButton.RestartAutoPress();
				closeButton.RestartAutoPress();
				// Dark mode draws the panel fully opaque; any other mode uses 0.8 alpha.
				background.Alpha = kiosk.Mode == Warehouse.TouchScreen.Kiosk.ScreenMode.Dark ? 1 : 0.8;
			}
			else
			{
				goToReportsButton.Visible = false;
				closeButton.Visible = false;
			}

			QueueDrawIdle();
		}
	}

	public void SetMessageText(string text)
	{
		message.Text = text;
	}

	public void SetPrimaryButtonText(string text)
	{
		goToReportsButton.Text = text;
	}

	public void SetSecondaryButtonText(string text)
	{
		closeButton.Text = text;
	}

	public void AddConfirmed(EventHandler handler)
	{
		confirmed += handler;
	}

	public void RemoveConfirmed(EventHandler handler)
	{
		confirmed -= handler;
	}

	public void AddCancelled(EventHandler handler)
	{
		cancelled += handler;
	}

	public void RemoveCancelled(EventHandler handler)
	{
		cancelled -= handler;
	}

	#endregion

	#region Overriden methods

	protected override void RecalculateWindowSizes(CustomDrawContext context)
	{
		// The flag is cleared first so OnDraw skips recalculation until another request sets it.
		recalculateWindowSizesRequested = false;

		if (Allocation.IsPortrait)
		{
			AjustWindowToPortrait();
			return;
		}

		AjustWindowToLandscape();
	}

	private void AjustWindowToLandscape()
	{
		var allocation = Allocation;

		var dialog = allocation;
		// Margins scale from a 1024x768 reference: at exactly that size the inflate amounts are
		// -(256+45) = -301 horizontally and -80 vertically.
		dialog.Inflate(-allocation.Width / 4 - allocation.Width * 45 / 1024, -allocation.Height * 80 / 768);

		background.Allocation = dialog;

		dialog.Inflate(-allocation.Width * 28 / 1024, -allocation.Height * 22 / 768);

		// Buttons are cut from the bottom: the primary button lowest, a 10-pixel gap, the
		// secondary above it, another gap, and what remains goes to the message; each button is
		// 72/768 of the height, 72 at 768.
		goToReportsButton.Allocation = dialog.CutFromBottom(allocation.Height * 72 / 768);
		dialog.CutFromBottom(10);

		closeButton.Allocation = dialog.CutFromBottom(allocation.Height * 72 / 768);
		dialog.CutFromBottom(10);

		message.Allocation = dialog;
	}

	private void AjustWindowToPortrait()
	{
		var allocation = Allocation;
		var dialog = allocation;

		// Portrait uses a 768x1024 reference: at that size the width inflate is -165, the top
		// margin 213 and the bottom margin 137, so the panel is 1024-350 = 674 high.
		dialog.Inflate(-allocation.Width * 165 / 768, 0);
		var topMargin = (allocation.Height * 213 / 1024);
		var bottomMargin = (allocation.Height * 137 / 1024);
		dialog.Y += topMargin;
		dialog.Height -= topMargin + bottomMargin;

		background.Allocation = dialog;

		dialog.Inflate(-allocation.Width * 28 / 768, -allocation.Height * 22 / 1024);

		goToReportsButton.Allocation = dialog.CutFromBottom(allocation.Height * 72 / 1024);
		dialog.CutFromBottom(10);

		closeButton.Allocation = dialog.CutFromBottom(allocation.Height * 72 / 1024);
		dialog.CutFromBottom(10);

		message.Allocation = dialog;
	}

	public override void OnDraw(CustomDrawContext context)
	{
		if (!visible)
			return;

		if (recalculateWindowSizesRequested)
			RecalculateWindowSizes(context);

		// The full-allocation fill uses the constructor's color at 0.9 alpha, independent of the
		// panel alpha set in Visible.
		context.SetSourceRGBA(backgroundColor.R, backgroundColor.G, backgroundColor.B, 0.9);
		context.Rectangle(Allocation.X, Allocation.Y, Allocation.Width, Allocation.Height);
		context.Fill();

		// Drawn back to front: background, message, then both buttons.
		background.OnDraw(context);
		message.OnDraw(context);
		goToReportsButton.OnDraw(context);
		closeButton.OnDraw(context);
	}

	private void OnGoToReportsPressed(CustomDrawButton sender)
	{
		// Hides before raising confirmed, so handlers see the overlay already hidden.
		this.Visible = false;
		confirmed?.Invoke(this, EventArgs.Empty);
	}

	#endregion
}
