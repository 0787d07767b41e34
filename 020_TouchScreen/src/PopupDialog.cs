/*
 * Draws a modal overlay on top of a parent layout: a translucent full-area backdrop, a rounded
 * panel, two groups that each have a caption, a value label and a slider, and a confirm button.
 * Moving a slider writes its current value into the value label of that group. Pressing confirm
 * hides the popup. The Visible setter toggles the first group and the button, and queues a redraw.
 * Layout is recalculated lazily during OnDraw and scaled from a 1024x768 reference in landscape or
 * a 768x1024 reference in portrait.
 */
using System;

using Cairo;

using Warehouse.Business.Geometry;
using Warehouse.TouchScreen.Kiosk;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Themes;

sealed class PopupDialog : LayoutDialogBase
{
	readonly KioskSettings settings;
	readonly Color bgColor;
	readonly double bgAlpha;
	readonly RoundedBackground panel;
	readonly RoundedMessage lblInput1, lblOutput1;
	readonly Slider slider1;
	readonly RoundedMessage lblInput2, lblOutput2;
	readonly Slider slider2;
	readonly CustomDrawButton btnConfirm;
	/// <summary>
	/// The setter's own state; it is also what OnDraw checks before drawing anything.
	/// </summary>
	bool visible;

	public PopupDialog( LayoutBase parent, KioskSettings settings, Color bgColor, double bgAlpha ) : base( parent )
	{
		this.settings = settings;
		this.bgColor = bgColor;
		this.bgAlpha = bgAlpha;
		
		var theme = settings.GetMessageTheme();
		panel = new RoundedBackground( this ) { Color = theme.PanelBgColor };

		btnConfirm = new CustomDrawButton( this ) { Theme = ButtonThemeMainAction.Instance }.OnPressed( b =>
		{
			Visible = false;
		} );

		lblInput1 = new RoundedMessage( this ) { Type = RoundedMessage.MessageType.TextOnly, Theme = theme, HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Left };
		lblOutput1 = new RoundedMessage( this ) { Type = RoundedMessage.MessageType.TextOnly, Theme = theme };
		slider1 = new Slider( this ) { Theme = ButtonThemeImageButton.Instance }.OnCurrentValueChanged( s =>
		{
			lblOutput1.Text = s.CurrentValue.ToString();
		} );

		lblInput2 = new RoundedMessage( this ) { Type = RoundedMessage.MessageType.TextOnly, Theme = theme, HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Left };
		lblOutput2 = new RoundedMessage( this ) { Type = RoundedMessage.MessageType.TextOnly, Theme = theme };
		slider2 = new Slider( this ) { Theme = ButtonThemeImageButton.Instance }.OnCurrentValueChanged( s =>
		{
			lblOutput2.Text = s.CurrentValue.ToString();
		} );
	}

	public override bool Visible
	{
		get => visible;
		set
		{
			// Setting the current value again is a no-op, so the auto-press restart and the
			// visibility callback fire only on real changes.
			if( visible == value )
				return;

			visible = value;
			OnVisibilityChanged( value );
			
			if( value )
			{
				// Showing the popup turns slider 1 back on with its labels, unless SetMessagesVisible
				// hid that group (the labels keep its state), and queues a layout pass.
				SetMessagesVisible( lblInput1.Visible );
				btnConfirm.Visible = true;
				btnConfirm.RestartAutoPress();

				// The panel is fully opaque in dark mode and slightly see-through (0.95)
				// otherwise.
				panel.Alpha = settings.Mode == ScreenMode.Dark ? 1.0 : 0.95;
			}
			else
			{
				// Only slider 1 is hidden here, so lblInput1.Visible still records whether group 1
				// should come back on the next show.
				slider1.Visible = false;
				btnConfirm.Visible = false;
			}
			
			QueueDrawIdle();
		}
	}

	public void SetButtonText( string text )
	{
		btnConfirm.Text = text;
	}

	public string GetTitleText()
	{
		return lblInput1.Text;
	}

	public void SetTitleText( string newText )
	{
		lblInput1.Text = newText;
	}

	/// <summary>
	/// Controls the first caption, value and slider group, despite the parameter's name. Visibility
	/// of slider1 decides whether the layout reserves space for that group.
	/// </summary>
	public void SetMessagesVisible( bool showSecondGroup )
	{
		lblInput1.Visible = showSecondGroup;
		lblOutput1.Visible = showSecondGroup;
		slider1.Visible = showSecondGroup;
		
		QueueRecalculateWindowSizes( false );
	}

	public Slider GetValueSlider()
	{
		return slider1;
	}

	public string GetSubtitleText()
	{
		return lblInput2.Text;
	}

	public void SetSubtitleText( string newText )
	{
		lblInput2.Text = newText;
	}

	public Slider GetSubSlider()
	{
		return slider2;
	}

	protected override void RecalculateWindowSizes( CustomDrawContext ctx )
	{
		// The request flag is cleared first, so one layout pass serves every draw until the next
		// request.
		recalculateWindowSizesRequested = false;

		if( Allocation.IsPortrait )
			RecalculateLayoutPortrait();
		else
			RecalculateLayoutLandscape();
	}

	void RecalculateLayoutLandscape()
	{
		var bounds = Allocation;
		
		var panelRect = bounds;
		// At 1024x768 the horizontal Inflate amount is -(256 + 45) = -301 and the vertical amount
		// is -80. The second Inflate then adds inner padding of 28 by 22.
		panelRect.Inflate( -bounds.Width / 4d - bounds.Width * 45d / 1024d, -( bounds.Height * 80d / 768d ) );
		panel.Allocation = panelRect;
		
		panelRect.Inflate( -( bounds.Width * 28d / 1024d ), -( bounds.Height * 22d / 768d ) );
		var buttonHeight = bounds.Height * 72d / 768d;
		// The button is cut from the bottom first, so the slider blocks fill downward from the top
		// of the remaining space, with a 10-unit gap above the button.
		btnConfirm.Allocation = panelRect.CutFromBottom( buttonHeight );
		panelRect.CutFromBottom( 10d );
		
		var itemHeight = bounds.Height * 50d / 768d;
		var rightSideMessageWidth = bounds.Width * 90d / 1024d;
		
		// When group 1 is hidden, no space is taken, and the slider 2 block moves up to the top of
		// the panel.
		if( slider1.Visible )
		{
			// Slider 1 block
			var slider1TopRect = panelRect.CutFromTop( itemHeight );
			lblOutput1.Allocation = slider1TopRect.CutFromRight( rightSideMessageWidth );
			lblInput1.Allocation = slider1TopRect;
			
			panelRect.CutFromTop( 10d );
			
			slider1.Allocation = panelRect.CutFromTop( buttonHeight );
			// An extra caption-height spacer separates the two slider blocks.
			panelRect.CutFromTop( itemHeight );
		}

		// Slider 2 block
		var slider2TopRect = panelRect.CutFromTop( itemHeight );
		lblOutput2.Allocation = slider2TopRect.CutFromRight( rightSideMessageWidth );
		lblInput2.Allocation = slider2TopRect;
		
		panelRect.CutFromTop( 10d );
		
		slider2.Allocation = panelRect.CutFromTop( buttonHeight );
	}

	void RecalculateLayoutPortrait()
	{
		var bounds = Allocation;
		
		var panelRect = bounds;
		// At 768x1024 the panel is narrowed by the -165 Inflate, moved down by 213, and shortened
		// by 213 + 137 = 350 to a height of 674.
		panelRect.Inflate( -( bounds.Width * 165d / 768d ), 0d );
		var offsetFromTop = bounds.Height * 213d / 1024d;
		var offsetFromBottom = bounds.Height * 137d / 1024d;
		panelRect.Y += offsetFromTop;
		panelRect.Height -= offsetFromTop + offsetFromBottom;
		panel.Allocation = panelRect;
		
		panelRect.Inflate( -( bounds.Width * 28d / 768d ), -( bounds.Height * 22d / 1024d ) );
		var buttonHeight = bounds.Height * 72d / 1024d;
		btnConfirm.Allocation = panelRect.CutFromBottom( buttonHeight );
		panelRect.CutFromBottom( 10d );
		
		var itemHeight = bounds.Height * 50d / 1024d;
		var rightSideMessageWidth = bounds.Width * 90d / 768d;
		
		if( slider1.Visible )
		{
			// Slider 1 block
			var slider1TopRect = panelRect.CutFromTop( itemHeight );
			lblOutput1.Allocation = slider1TopRect.CutFromRight( rightSideMessageWidth );
			lblInput1.Allocation = slider1TopRect;
			
			panelRect.CutFromTop( 10d );
			
			slider1.Allocation = panelRect.CutFromTop( buttonHeight );
			panelRect.CutFromTop( itemHeight );
		}

		// Slider 2 block
		var slider2TopRect = panelRect.CutFromTop( itemHeight );
		lblOutput2.Allocation = slider2TopRect.CutFromRight( rightSideMessageWidth );
		lblInput2.Allocation = slider2TopRect;
		
		panelRect.CutFromTop( 10d );
		
		slider2.Allocation = panelRect.CutFromTop( buttonHeight );
	}

	/// <summary>
	/// Does nothing while hidden. The backdrop is filled with bgColor at bgAlpha over the whole
	/// allocation, and the children are then painted in order, so the confirm button is drawn last,
	/// on top.
	/// </summary>
	public override void OnDraw( CustomDrawContext ctx )
	{
		if( !visible )
			return;

		if( recalculateWindowSizesRequested )
			RecalculateWindowSizes( ctx );
		
		ctx.SetSourceRGBA( bgColor.R, bgColor.G, bgColor.B, bgAlpha );
		ctx.Rectangle( Allocation.X, Allocation.Y, Allocation.Width, Allocation.Height );
		ctx.Fill();

		panel.OnDraw( ctx );
		lblInput1.OnDraw( ctx );
		lblOutput1.OnDraw( ctx );
		slider1.OnDraw( ctx );
		lblInput2.OnDraw( ctx );
		lblOutput2.OnDraw( ctx );
		slider2.OnDraw( ctx );
		btnConfirm.OnDraw( ctx );
	}

}
