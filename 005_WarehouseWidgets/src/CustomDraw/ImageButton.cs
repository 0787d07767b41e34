using System;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Widgets.CustomDraw.Themes;
using MouseButton = Warehouse.Component.MouseButton;


namespace Warehouse.Widgets.CustomDraw
{
	/// <summary>
	/// Defines a clickable button containing an image.
	/// </summary>
	public class ImageButton : CustomDrawable
	{
		/// <summary>
		/// Backs the image used when the button is sensitive.
		/// </summary>
		private readonly Gdk.Pixbuf image;
		/// <summary>
		/// Backs the image used when the button is not sensitive.
		/// </summary>
		private readonly Gdk.Pixbuf disabledImage;
		/// <summary>
		/// Backs the position of the image into the button.
		/// </summary>
		private readonly WidgetPosition imagePosition;
		/// <summary>
		/// Backs the corners of the button.
		/// </summary>
		private readonly CairoCorners corners;
		/// <summary>
		/// Backs the corner radius of the button.
		/// </summary>
		private readonly double cornersRadius;
		/// <summary>
		/// Backs the animation pressing initial color of the button.
		/// </summary>
		private ColorD? pressingAnimationInitialColor;
		/// <summary>
		/// Backs the animation pressing limit time of the button.
		/// </summary>
		private DateTime? pressingLimitTime;
		/// <summary>
		/// Backs whether the button is perceived as pressed.
		/// </summary>
		private bool isPressed;
		/// <summary>
		/// Backs whether motion notify events are enabled.
		/// </summary>
		private bool motionNotifyEventEnabled;
		/// <summary>
		/// Backs the handler associated to the <see cref="Pressed"/> event.
		/// </summary>
		private EventHandler pressedHandler;
		/// <summary>
		/// Backs the color of the button when disabled.
		/// </summary>
		private readonly ColorD? disabledColor;
		/// <summary>
		/// Backs the color of the button when enabled.
		/// </summary>
		private ColorD? color;
		/// <summary>
		/// Backs the color of the button when pressed.
		/// </summary>
		private ColorD? pressedColor = ButtonTheme.BaseGreen;
		/// <summary>
		/// Backs the theme of the button.
		/// </summary>
		private ButtonTheme buttonTheme = ButtonTheme.Default;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageButton"/> class.
		/// </summary>
		/// <param name="parent">The parent of the button.</param>
		/// <param name="image">The pixbuf containing the image of the button.</param>
		/// <param name="disabledImage">The pixbuf containing the image of the button, when disabled.</param>
		/// <param name="imagePosition">The position of the image into the button.</param>
		/// <param name="corners">The corners of the button.</param>
		/// <param name="cornersRadius">The corner radius of the button.</param>
		/// <param name="bgColor">The color of the button.</param>
		/// <param name="disabledBgColor">The color of the button when disabled.</param>
		public ImageButton(object parent, Gdk.Pixbuf image, Gdk.Pixbuf disabledImage, WidgetPosition imagePosition, CairoCorners corners, double cornersRadius, ColorD? bgColor = null, ColorD? disabledBgColor = null) :
			base(parent, true)
		{
			this.image = image;
			this.disabledImage = disabledImage;
			this.imagePosition = imagePosition;
			this.corners = corners;
			this.cornersRadius = cornersRadius;
			this.color = bgColor;
			this.disabledColor = disabledBgColor;
		}

		/// <summary>
		/// Triggered when the button is pressed.
		/// </summary>
		public event EventHandler Pressed
		{
			add
			{
				// Lock-free subscribe: retry until CompareExchange finds the field unchanged, so a
				// handler added concurrently by another thread is not lost.
				EventHandler oldHandler, handler = pressedHandler;
				do
				{
					oldHandler = handler;
					var newHandler = (EventHandler) Delegate.Combine(oldHandler, value);
					handler = System.Threading.Interlocked.CompareExchange(ref pressedHandler, newHandler, oldHandler);
				} while (handler != oldHandler);
			}
			remove
			{
				EventHandler oldHandler, handler = pressedHandler;
				do
				{
					oldHandler = handler;
					// Delegate.Remove yields null once the last handler is removed, which is why
					// the handler is later invoked with a null check.
					var newHandler = (EventHandler) Delegate.Remove(oldHandler, value);
					handler = System.Threading.Interlocked.CompareExchange(ref pressedHandler, newHandler, oldHandler);
				} while (handler != oldHandler);
			}
		}

		/// <summary>
		/// Sets the base color of the button.
		/// </summary>
		public ColorD BgColor { get => Sensitive ? color.GetValueOrDefault(buttonTheme.BgColor) : disabledColor.GetValueOrDefault(buttonTheme.DisabledBgColor); set => color = value; }

		/// <summary>
		/// Sets the color of the button when pressed.
		/// </summary>
		public ColorD PressedBgColor { get => pressedColor.GetValueOrDefault(buttonTheme.PressedBgColor); set => pressedColor = value; }

		/// <summary>
		/// Gets the theme of the button.
		/// </summary>
		public ButtonTheme Theme { get => buttonTheme; set { if (buttonTheme == null) throw new ArgumentNullException(StringResources.NullThemeArgumentExceptionMessage); buttonTheme = value; } }

		/// <summary>
		/// Called when the button is drawn.
		/// </summary>
		/// <param name="context">The context used to draw the button.</param>
		public override void OnDraw(CustomDrawContext context)
		{
			if (!Visible)
				return;
			var allocation = Allocation;
			context.SetColor(GetRealColor());
			context.RoundedRectangle(allocation.X, allocation.Y, allocation.Width, allocation.Height, cornersRadius, corners);
			context.Fill();
			var position = new Cairo.PointD { X = allocation.X, Y = allocation.Y };
			// A disabled button falls back to the normal image when no disabled image was given.
			var image = Sensitive ? this.image : disabledImage ?? this.image;
			switch (imagePosition)
			{
				case WidgetPosition.Left:
					// The horizontal inset equals the vertical margin, so the image sits in a
					// square at the left edge. For example, height 40 and a 24-pixel image give an
					// offset of 8,8.
					position.X += (allocation.Height - image.Height) / 2;
					position.Y += (allocation.Height - image.Height) / 2;
					break;
				case WidgetPosition.Right:
					// This mirrors the left case: the same square margin is measured from the
					// right edge.
					position.X += allocation.Width - ((allocation.Height - image.Height) / 2) - image.Width;
					position.Y += (allocation.Height - image.Height) / 2;
					break;
				case WidgetPosition.Top:
					position.X += (allocation.Width - image.Width) / 2;
					position.Y += (allocation.Width - image.Width) / 2;
					break;
				case WidgetPosition.Bottom:
					position.X += (allocation.Width - image.Width) / 2;
					position.Y += allocation.Height - ((allocation.Width - image.Width) / 2) - image.Height;
					break;
				default:
					position.X += (allocation.Width - image.Width) / 2;
					position.Y += (allocation.Height - image.Height) / 2;
					break;
			}
			context.SetSourcePixbuf(image, position.X, position.Y);
			context.Paint();
			// While a press animation is running, another idle redraw is queued so the colour
			// keeps stepping until the limit time passes.
			if (pressingLimitTime.HasValue)
				QueueDrawIdle();
			// Press and release are handled only after a first draw, so clicks on a button that
			// has not been painted since it was shown are ignored.
			motionNotifyEventEnabled = true;
		}

		/// <summary>
		/// Gets a color that focus changes gradually.
		/// </summary>
		/// <returns>The color to use.</returns>
		private ColorD GetRealColor()
		{
			var now = DateTime.Now;
			// The animation ends itself once its limit time is reached.
			if (pressingLimitTime.HasValue && pressingLimitTime <= now)
				pressingLimitTime = null;
			if (!pressingLimitTime.HasValue || !pressingAnimationInitialColor.HasValue)
				return GetRealColorAux();
			// The ratio falls from 1 toward 0 over 150 ms. With 75 ms left it is 0.5, an even mix
			// of the start and target colours. A press sets the limit to now, so the pressed
			// colour appears at once and only the release fades.
			var ratio = (pressingLimitTime.Value - now).TotalMilliseconds / 150;
			var finalColor = GetRealColorAux();
			var initialColor = pressingAnimationInitialColor.Value;
			return new ColorD(initialColor.R * ratio + finalColor.R * (1 - ratio), initialColor.G * ratio + finalColor.G * (1 - ratio), initialColor.B * ratio + finalColor.B * (1 - ratio));
		}

		/// <summary>
		/// Gets a color depending on the current button state.
		/// </summary>
		/// <returns>The color to use.</returns>
		private ColorD GetRealColorAux()
		{
			return !isPressed ? BgColor : PressedBgColor;
		}

		/// <summary>
		/// Changes the real color of the button.
		/// </summary>
		/// <param name="pressed">Whether the button should be pressed.</param>
		private void ChangeRealColor(bool pressed)
		{
			// Nothing happens when the state is unchanged, so repeated motion events do not
			// restart the fade.
			if (isPressed == pressed)
				return;
			// The colour of the old state is captured before the flag flips and becomes the start
			// of the fade.
			pressingAnimationInitialColor = GetRealColorAux();
			pressingLimitTime = pressed ? DateTime.Now : DateTime.Now.AddMilliseconds(150);
			isPressed = pressed;
			QueueDrawIdle();
		}

		/// <summary>
		/// Called when a motion notify event happens.
		/// </summary>
		protected override void OnMotionNotifyEvent(object o, Gtk.MotionNotifyEventArgs args)
		{
			// Any pointer motion drops the pressed look.
			ChangeRealColor(false);
		}

		/// <summary>
		/// Called when a press button event happens.
		/// </summary>
		protected override void OnButtonPressEvent(object o, Gtk.ButtonPressEventArgs args)
		{
			// Only a plain single press inside the event area counts. Double and triple click
			// event types are ignored.
			if (!motionNotifyEventEnabled || !EventsAllowed || !Sensitive || !Visible || args.Event.Type != Gdk.EventType.ButtonPress || !EventsAllocation.Contains(args.Event.X, args.Event.Y))
				return;
			ChangeRealColor(true);
			// The click fires on press, not on release.
			OnClicked();
			args.RetVal = true;
			QueueDrawIdle();
		}

		/// <summary>
		/// Called when a release button event happens.
		/// </summary>
		protected override void OnButtonReleaseEvent(object o, Gtk.ButtonReleaseEventArgs args)
		{
			if (!motionNotifyEventEnabled || !EventsAllowed || !Sensitive || !Visible || args.Event.Type != Gdk.EventType.ButtonRelease || !EventsAllocation.Contains(args.Event.X, args.Event.Y))
				return;
			ChangeRealColor(false);
			args.RetVal = true;
			QueueDrawIdle();
		}

		/// <summary>
		/// Called when the visibility of the button changes.
		/// </summary>
		/// <param name="visible">The new visibility of the button.</param>
		protected override void OnVisibilityChanged(bool visible)
		{
			base.OnVisibilityChanged(visible);
			// After hiding, the button must be drawn again before it accepts presses.
			if (!visible)
				motionNotifyEventEnabled = false;
		}

		/// <summary>
		/// Called when the button is unrealized.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event arguments.</param>
		protected override void OnUnrealized(object sender, EventArgs e)
		{
			// The pressed state is cleared so the button does not reappear pressed after being
			// realized again.
			ChangeRealColor(false);
		}

		/// <summary>
		/// Called when the button is clicked.
		/// </summary>
		private void OnClicked()
		{
			// Handlers run from the idle loop, after the current event finishes, so the pressed
			// colour is queued for drawing before handler work starts.
			GLib.Idle.Add(OnPressedAsync);
		}

		/// <summary>
		/// Invokes the clicked event handler on this object.
		/// </summary>
		/// <param name="action">The pressed action of the button.</param>
		/// <returns>The button ('this').</returns>
		public ImageButton OnPressed(Action<ImageButton> action)
		{
			Pressed += (s, e) => action(this);
			return this;
		}

		/// <summary>
		/// Invokes the clicked event handler on this object. It is called when the main loop is idle.
		/// </summary>
		/// <returns> Whether the function should be called again (i.e. repeated). </returns>
		private bool OnPressedAsync()
		{
			try
			{
				pressedHandler?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				// A handler exception is logged unless it was reported as a lost database
				// connection. It never reaches the GTK event dispatch.
				if (!PresentationDomain.ShowDatabaseConnectionLostMessage(ex))
					ErrorHandling.LogException(ex, null, Data.ErrorSeverity.High);
			}
			// Returning false removes the idle source, so each click invokes the handlers once.
			return false;
		}
	}
}
