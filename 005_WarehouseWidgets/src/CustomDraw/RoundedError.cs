/*
 * Shows an error panel: a 70%-opaque red rounded rectangle with the error icon centered, the text
 * below the icon and a close button. The panel hides itself when the button is pressed, when it is
 * left-clicked after having been drawn, or, if autoHideAfterSeconds is positive, when a
 * GtkDebounceHelper fires after being signalled on show. The button's rectangle is supplied from
 * outside through ButtonAllocation, and the button is drawn only once that is set.
 */
using Gdk;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Widgets.CustomDraw.Images;
using Warehouse.Widgets.CustomDraw.Themes;

namespace Warehouse.Widgets.CustomDraw
{
    public class RoundedError : CustomDrawable
    {
        /// <summary>
        /// Measures the markup so the label can be centered horizontally.
        /// </summary>
        private readonly PangoTextSizeMeasurementCache _textSizeMeasurementCache = new PangoTextSizeMeasurementCache();
        private readonly CustomDrawButton _button;
        private GtkDebounceHelper _debounceHelper;
        /// <summary>
        /// Set after each draw and cleared on hide, so a click closes the panel only after it has
        /// been drawn since it was last shown.
        /// </summary>
        private bool _pressedParent;
        private string _text;
        /// <summary>
        /// Visibility is kept here rather than in the base; it starts false, so the panel is hidden
        /// until shown.
        /// </summary>
        private bool _visibled;

        private readonly double cornerRadius;

        public RoundedError(object parent, int autoHideAfterSeconds = -1, double cornerRadius = 10) : base(parent, true)
        {
            this.cornerRadius = cornerRadius;
            // The close button is created with this panel's parent, not with the panel itself.
            _button = new CustomDrawButton(
                    parent,
                    Translator.GetString("ButtonClose"),
                    null,
                    -1,
                    true
                )
                {
                    Theme = ButtonThemeErrorAction.Instance
                }
                .OnPressed(ButtonOnOnPressed);

            if (autoHideAfterSeconds > 0)
            {
                // Seconds become milliseconds; with zero or a negative value no auto-hide timer
                // exists.
                _debounceHelper = new GtkDebounceHelper(OnTimeoutIntervalElapsed, autoHideAfterSeconds * 1000);
            }
        }

        public string Text
        {
            get => _text;
            set => _text = value;
        }

        public RectangleD ButtonAllocation
        {
            set => _button.Allocation = value;
        }

        public override bool Visible
        {
            get => _visibled;
            set
            {
                if (_visibled == value)
                {
                    return;
                }

                _visibled = value;
                // Keeps the close button's visibility in step with the panel.
                _button.Visible = value;

                if (!_visibled)
                {
                    _pressedParent = false;
                }
                else
                {
                    // Each show signals the debounce helper, which starts the auto-hide delay.
                    _debounceHelper?.Signal();
                }

                QueueDrawIdle();
            }
        }

        public override void OnDraw(CustomDrawContext context)
        {
            if (!_visibled)
            {
                return;
            }

            var size = Allocation;

            context.SetSourceRGBA(1, 43.0 / 255, 43.0 / 255, 0.7);
            context.RoundedRectangle(size, cornerRadius, CairoCorners.All);
            context.Fill();

            var errorImage = ImageResources.Error;

            // The same offset is used again to place the text below the icon.
            var imageTopOffset = (size.Height - errorImage.Height) / 2;

            context.SetSourcePixbuf(
                errorImage,
                size.X + (size.Width - errorImage.Width) / 2,
                size.Y + imageTopOffset
            );
            context.Paint();

            var style = new PangoStyle
            {
                Text = _text
            };

            var labelSize = _textSizeMeasurementCache.FitExactSizeMarkup(
                context.Layout,
                style,
                (int) (size.Width - 20)
            );

            context.Layout.Ellipsize = Pango.EllipsizeMode.None;
            context.Layout.Alignment = Pango.Alignment.Center;
            context.Layout.Width = -1;
            context.Layout.SetMarkup((string) style);

            context.SetSourceRGB(1, 1, 1);
            // The text top sits 10 px below the icon's bottom: with height 200 and a 64-pixel icon
            // the offset is 68, so y = Y + 200 + 10 - 68 = Y + 142 = Y + 68 + 64 + 10.
            context.MoveTo(
                size.X + (size.Width - labelSize.Width) / 2,
                size.Y + size.Height + 10 - imageTopOffset
            );
            context.ShowLayout();

            if (!_button.Allocation.IsEmpty)
            {
                _button.OnDraw(context);
            }

            // Marks the panel as drawn, which enables click-to-close.
            _pressedParent = true;
        }

        protected override void OnButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            try
            {
                // Only a single left-button press inside the panel's allocation hides it; double
                // and triple clicks arrive with other event types.
                if (_pressedParent && args.Event.Button == 1 && args.Event.Type == Gdk.EventType.ButtonPress)
                {
                    if (Allocation.Contains(args.Event.X, args.Event.Y))
                    {
                        Visible = false;

                        // Marks the event as handled.
                        args.RetVal = true;

                        QueueDrawIdle();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged instead of escaping the event handler.
                ErrorHandling.LogException(ex);
            }
        }

        private void OnTimeoutIntervalElapsed()
        {
            Visible = false;
        }

        /// <summary>
        /// Releases the auto-hide timer before the base is disposed.
        /// </summary>
        public override void Dispose()
        {
            _debounceHelper?.Dispose();
            _debounceHelper = null;

            base.Dispose();
        }

        private void ButtonOnOnPressed(CustomDrawButton b)
        {
            Visible = false;
        }
    }
}
