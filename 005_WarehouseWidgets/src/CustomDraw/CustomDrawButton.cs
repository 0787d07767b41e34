using System;
using Cairo;
using Gdk;
using GLib;
using Gtk;
using Pango;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets.CustomDraw.Themes;
using Alignment = Pango.Alignment;
using Color = Warehouse.Component.ColorD;
using Point = Gdk.Point;
using Rectangle = Warehouse.Business.Geometry.RectangleD;
using Size = Warehouse.Business.Geometry.SizeI;
using Timeout = GLib.Timeout;
using PointD = Warehouse.Business.Geometry.PointD;

namespace Warehouse.Widgets.CustomDraw
{
    /// <summary>
    /// Button (Shows text) widget base.
    /// </summary>
    public class CustomDrawButton : CustomDrawable
    {
        #region Constants
        /// <summary>
        /// Gets the time for fading.
        /// </summary>
        public const int FADE_TIME = 150;
        /// <summary>
        /// The corners radius.
        /// </summary>
        public const int CORNERS_RADIUS = 10;
        /// <summary>
        /// The text background x offset.
        /// </summary>
        public const int TEXT_BACKGROUND_X_OFFSET = 3;
        /// <summary>
        /// The text background y offset.
        /// </summary>
        public const int TEXT_BACKGROUND_Y_OFFSET = 1;
        /// <summary>
        /// Corners radius value to use when drawing text background.
        /// </summary>
        public const int TEXT_BACKGROUND_CORNERS_RADIUS = 3;
        /// <summary>
        /// Stil content background alpha.
        /// </summary>
        public const double TEXT_BACKGROUND_ALPHA = 0.3;
        #endregion

        #region Fields
        /// <summary>
        /// Seconds after which the button is pressed automatically.
        /// </summary>
        private readonly int autopressAfter;
        /// <summary>
        /// Seconds remaining until the automatic press.
        /// </summary>
        private uint intervalTimeoutId;
        /// <summary>
        /// If this is <c>true</c> then a repeater is attached.
        /// </summary>
        private bool intervalRunning;
        /// <summary>
        /// The original text value.
        /// </summary>
        private string originalText;
        /// <summary>
        /// The theme of the button.
        /// </summary>
        protected ButtonTheme theme = ButtonTheme.Default;

        #region Geometry

        /// <summary>
        /// Content offset.
        /// </summary>
        private MarginsD contentMargins = new MarginsD(5, 5, 5, 5);

        /// <summary>
        /// Gets or sets the text fitting mode.
        /// </summary>
        private PangoTextSizeMeasurementCache.TextFitType textFitType = PangoTextSizeMeasurementCache.TextFitType.Exact;

        /// <summary>
        /// Text size meassurement cache.
        /// </summary>
        protected readonly PangoTextSizeMeasurementCache textSizeCache = new PangoTextSizeMeasurementCache();

        /// <summary>
        /// Align text.
        /// </summary>
        private Alignment textAlignment = Alignment.Center;

        /// <summary>
        /// The corners around which should be rounded.
        /// </summary>
        private CairoCorners corners = CairoCorners.All;
        #endregion

        #region Background background
        /// <summary>
        /// True when markup is visible.
        /// </summary>
        protected bool markupVisible = true;
        /// <summary>
        /// Contains old background color while fading.
        /// </summary>
        protected Color? oldBgColor;
        /// <summary>
        /// Contains old foreground color while fading.
        /// </summary>
        protected Color? oldFgColor;
        /// <summary>
        /// End date of Fading.
        /// </summary>
        protected DateTime? fadeEnd;
        /// <summary>
        /// True if the button is currently pressed.
        /// </summary>
        protected bool isButtonPressed = false;
        /// <summary>
        /// Contains the button press position.
        /// </summary>
        protected Point buttonPressPosition;
        /// <summary>
        /// True when the button has been displayed once.
        /// </summary>
        protected bool displayed;
        /// <summary>
        /// The text content.
        /// </summary>
        protected string text;
        /// <summary>
        /// Markup text style.
        /// </summary>
        protected PangoStyle markup;
        /// <summary>
        /// Disabled pixbuf for the <see cref="resource"/>
        /// </summary>
        protected Pixbuf disabledResource;
        /// <summary>
        /// Pixbuf resource.
        /// </summary>
        protected Pixbuf resource;
        /// <summary>
        /// Resource drawer in a <see cref="CustomDrawResource"/>
        /// </summary>
        private ICustomDrawImageResource customDrawResource;
        /// <summary>
        /// Contains the button's background color.
        /// </summary>
        protected Color? bgColor;

        /// <summary>
        /// Contains the button's background color when it is pressed.
        /// </summary>
        private Color? pressedBgColor;

        /// <summary>
        /// Contains the button's foreground color.
        /// </summary>
        private Color? fgColor;
        /// <summary>
        /// Contains the button's background color when it is pressed.
        /// </summary>
        private Color? pressedFgColor;
        /// <summary>
        /// Gets or sets the fill of the width of the image and text.
        /// </summary>
        private double? xContentFill;
        /// <summary>
        /// Gets or sets the fill of the height of the image and text.
        /// </summary>
        private double? yContentFill;
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new button.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="text">The text content.</param>
        /// <param name="resource">The pixbuf resource.</param>
        /// <param name="autoPressAfterSeconds">Seconds after which the button is pressed automatically.</param>
        /// <param name="addToParent">Whether to add the button to the parent.</param>
        public CustomDrawButton(object parent, string text = null, Pixbuf resource = null, int autoPressAfterSeconds = -1, bool addToParent = true)
            : base(parent, addToParent)
        {
            // Kept apart from text so the autopress countdown can append its suffix to text and
            // later restore the plain caption.
            originalText = text;
            this.text = text;
            this.resource = resource;
            autopressAfter = autoPressAfterSeconds;
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when button is pressed.
        /// </summary>
        public event ButtonPressEventHandler Pressed;
        /// <summary>
        /// Occurs when the button is released.
        /// </summary>
        public event ButtonReleaseEventHandler Released;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the text content.
        /// </summary>
        public string Text
        {
            // Only the pressed colour setters and content fill setters skip redraws; the setters
            // below that change layout also reset the cached minimal size.
            get { return text; }
            set
            {
                if (text == value)
                {
                    return;
                }
                originalText = value;
                text = value;
                // Clearing the cached size forces GetMinimalSize to measure again, because the new
                // caption may need a different width.
                minimalSize = SizeI.Empty;
                QueueRecalculateWindowSizes(true);
                QueueDrawIdle();
            }
        }

        /// <summary>
        /// Gets or sets the markup style of the <see cref="Text"/>. When hidden the regular label is displayed.
        /// </summary>
        /// <value>The markup.</value>
        public PangoStyle Markup
        {
            get { return markup; }
            set
            {
                if (markup == value)
                {
                    return;
                }
                markup = value;
                // The markup can change the measured size as much as the text does, so the cached
                // size is dropped here too.
                minimalSize = SizeI.Empty;
                QueueRecalculateWindowSizes(true);
                QueueDrawIdle();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display <see cref="Markup"/> or regular <see cref="Text"/>.
        /// </summary>
        /// <value><c>true</c> if markup is visible; otherwise, <c>false</c>.</value>
        public bool MarkupVisible
        {
            get { return markupVisible; }
            set
            {
                if (markupVisible == value)
                {
                    return;
                }
                markupVisible = value;
                // Switching between markup and plain text changes what gets measured, so the
                // cached size is dropped.
                minimalSize = SizeI.Empty;
                QueueRecalculateWindowSizes(true);
                QueueDrawIdle();
            }
        }

        /// <summary>
        /// Gets or sets the pixbuf resource.
        /// </summary>
        public Pixbuf Resource
        {
            get { return resource; }
            set
            {
                if (resource == value)
                {
                    return;
                }
                // The grey copy was built from the previous pixbuf, so it is cleared and OnDraw
                // rebuilds it from the new one.
                resource = value;
                disabledResource = null;
                QueueDrawIdle();
            }
        }

        /// <summary>
        /// Gets or sets the custom draw resource.
        /// </summary>
        public ICustomDrawImageResource CustomDrawResource
        {
            get { return customDrawResource; }
            set
            {
                if(customDrawResource == value)
                {
                    return;
                }
                customDrawResource = value;
                QueueDrawIdle();
            }
        }

        /// <summary>
        /// Gets or sets the background button color.
        /// </summary>
        public Color BgColor
        {
            // While insensitive the theme's disabled colour always wins, even over a custom
            // background colour.
            get { return Sensitive ? bgColor ?? theme.BgColor : theme.DisabledBgColor; }
            set { bgColor = value; }
        }

        /// <summary>
        /// Gets or sets the pressed background button color.
        /// </summary>
        public Color PressedBgColor
        {
            // Pressed colours ignore sensitivity; a button that is not sensitive cannot be pressed
            // through the handlers in this class.
            get { return pressedBgColor ?? theme.PressedBgColor; }
            set { pressedBgColor = value; }
        }

        /// <summary>
        /// Gets or sets the foreground button color.
        /// </summary>
        public Color FgColor
        {
            // As with the background, a custom foreground applies only while the button is
            // sensitive.
            get { return Sensitive ? fgColor ?? theme.FgColor : theme.DisabledFgColor; }
            set { fgColor = value; }
        }

        /// <summary>
        /// Gets or sets the pressed foreground button color.
        /// </summary>
        public Color PressedFgColor
        {
            get { return pressedFgColor ?? theme.PressedFgColor; }
            set { pressedFgColor = value; }
        }

        /// <summary>
        /// Gets or sets the fill of the width of the image and text. In percents (0.0-100.0).
        /// </summary>
        public double XContentFill
        {
            get { return xContentFill ?? theme.XContentFill; }
            set
            {
                if (xContentFill < 0 || xContentFill > 100)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                xContentFill = value;
            }
        }

        /// <summary>
        /// Gets or sets the fill of the height of the image and text. In percents (0.0-100.0).
        /// </summary>
        public double YContentFill
        {
            get { return yContentFill ?? theme.YContentFill; }
            set
            {
                if (yContentFill < 0 || yContentFill > 100)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                yContentFill = value;
            }
        }

        /// <summary>
        /// Gets or sets the button theme.
        /// </summary>
        public virtual ButtonTheme Theme
        {
            get { return theme; }
            set
            {
                if (theme == null)
                {
                    throw new ArgumentNullException(nameof(Theme));
                }
                theme = value;
            }
        }

        #region Geometry
        /// <summary>
        /// Gets or sets the content offset.
        /// </summary>
        public MarginsD ContentMargins
        {
            get { return contentMargins; }
            set { contentMargins = value; }
        }

        /// <summary>
        /// Gets or sets the text fit type.
        /// </summary>
        public PangoTextSizeMeasurementCache.TextFitType TextFitType
        {
            get { return textFitType; }
            set { textFitType = value; }
        }

        /// <summary>
        /// Minimal exact text size.
        /// </summary>
        public float MinExactTextSize
        {
            get { return textSizeCache.MinExactSize; }
            set { textSizeCache.MinExactSize = value; }
        }

        /// <summary>
        /// Maximal exact text size.
        /// </summary>
        public float MaxExactTextSize
        {
            get { return textSizeCache.MaxExactSize; }
            set { textSizeCache.MaxExactSize = value; }
        }

        /// <summary>
        /// Minimal text size.
        /// </summary>
        public PangoStyle.TextSize MinTextSize
        {
            get { return textSizeCache.MinSize; }
            set { textSizeCache.MinSize = value; }
        }

        /// <summary>
        /// Maximal text size.
        /// </summary>
        public PangoStyle.TextSize MaxTextSize
        {
            get { return textSizeCache.MaxSize; }
            set { textSizeCache.MaxSize = value; }
        }

        /// <summary>
        /// Gets or sets the text alignment.
        /// </summary>
        public Alignment TextAlignment
        {
            get { return textAlignment; }
            set { textAlignment = value; }
        }

        /// <summary>
        /// Gets or sets the button's corners around which should be rounded.
        /// </summary>
        public CairoCorners Corners
        {
            get { return corners; }
            set { corners = value; }
        }
        #endregion
        #endregion

        #region Methods

        #region Public
        /// <summary>
        /// Get's the minimum size.
        /// </summary>
        /// <returns>Minimall size.</returns>
        public override SizeI GetMinimalSize(CustomDrawContext context, double? width = null)
        {
            // If known return known minimum size
            if (!Visible || (minimalSize != SizeI.Empty && minimalSizeWidth == width))
            {
                // A hidden button returns whatever size was cached last, which may still be empty.
                return minimalSize;
            }

            // Get display text
            var tempMarkup = markupVisible ? markup : null;
            // Whitespace-only text counts as no text, so the button is sized as if it had none.
            if (tempMarkup == null && !string.IsNullOrWhiteSpace(text))
            {
                tempMarkup = new PangoStyle { Text = text };
            }

            // Measure label
            if (tempMarkup != null)
            {
                // Measuring works on a clone so the smallest font size set below does not stick to
                // the caller's markup.
                var hint = (PangoStyle)tempMarkup.Clone();

                // Resize to the minimum text size
                if (TextFitType == PangoTextSizeMeasurementCache.TextFitType.Exact)
                {
                    hint.ExactSize = textSizeCache.MinExactSize;
                }
                else if (TextFitType == PangoTextSizeMeasurementCache.TextFitType.Standard)
                {
                    hint.Size = textSizeCache.MinSize;
                }

                // The text is measured at the smallest allowed size, because it can shrink to that
                // size when space is short.
                minimalSize = textSizeCache.MeasureMarkup(context.Layout, hint);

                if (XContentFill > 0)
                {
                    // The text only gets XContentFill percent of the width, so the full width is
                    // scaled up; a 60 px text at 80 % fill needs ceil(60 * 100 / 80) = 75 px.
                    minimalSize.Width = (int)Math.Ceiling(minimalSize.Width * 100 / XContentFill);
                }
                if (YContentFill > 0)
                {
                    minimalSize.Height = (int)Math.Ceiling(minimalSize.Height * 100 / YContentFill);
                }
            }
            else
            {
                // With no text, the button still keeps at least one corner radius in each
                // direction so the rounded corners can be drawn.
                minimalSize = new SizeI(CORNERS_RADIUS, CORNERS_RADIUS);
            }

            // Add space for resource at the top
            if (resource != null)
            {
                // The picture sits above the text, so the heights add up; with no text the
                // picture's height alone is used.
                minimalSize.Height = tempMarkup != null ? minimalSize.Height + resource.Height : resource.Height;
                if (resource.Width > minimalSize.Width)
                {
                    minimalSize.Width = resource.Width;
                }
            }

            // Add content margins
            minimalSize.Width += (int)(ContentMargins.Left + ContentMargins.Right);
            // Margins are added after the fill scaling so they are never scaled.
            minimalSize.Height += (int)(ContentMargins.Top + ContentMargins.Bottom);

            // The cache holds one size per width; asking with another width measures again.
            minimalSizeWidth = width;

            return GetEnsuredMinimalSize();
        }

        /// <summary>Begins autopressing.</summary>
        public void RestartAutoPress()
        {
            // Zero or a negative value turns autopress off; the constructor default is -1.
            if (autopressAfter <= 0)
            {
                return;
            }
            // Restarting only resets the counter and the caption; a repeater that is already
            // running keeps going and picks up the new count.
            intervalTimeoutId = (uint)autopressAfter;
            text = originalText;
            QueueDrawIdle();

            // Create a new repeater
            if (intervalRunning)
            {
                return;
            }
            intervalRunning = true;

            // Ticks once a second. Returning false stops the repeater, and intervalRunning is
            // cleared on every path that stops it, so a later restart can start a new one.
            ComponentHelper.SafeRepeat(() =>
            {
                // Check if the widget is still visible
                if (!Visible)
                {
                    // Hiding the button cancels the countdown instead of pressing a button that
                    // cannot be seen.
                    intervalRunning = false;
                    return false;
                }

                // Subtract time
                if (--intervalTimeoutId > 0)
                {
                    // The remaining seconds show only in the last nine ticks; with autopressAfter
                    // = 12 the caption stays plain at 11 and 10 and reads "Caption (9)" one tick
                    // later.
                    text = intervalTimeoutId < 10 ? $"{originalText} ({intervalTimeoutId})" : originalText;
                    QueueDrawIdle();
                    return true;
                }

                // Simulate the press
                SimulatePress();
                intervalRunning = false;

                return false;
            }, 1000);
        }

        /// <summary>
        /// Sets the child image. Deprecated: Use <see cref="Resource"/> .
        /// </summary>
        /// <param name="image">Child image.</param>
        public void SetChildImage(Gtk.Image image)
        {
            Resource = image.Pixbuf;
        }

        /// <summary>
        /// Sets the child label text.Deprecated: Use <see cref="Text"/>.
        /// </summary>
        /// <param name="text">Child label text.</param>
        public virtual void SetChildLabelText(string text)
        {
            Text = text;
        }

        /// <summary>
        /// Simulates the button press.
        /// </summary>
        public bool SimulatePress()
        {
            // Check if press is allowed
            if (!displayed || !EventsAllowed || !Sensitive || !Visible)
            {
                return false;
            }

            // Action
            SetIsButtonPressed(true);
            OnActionPressed(new ButtonPressEventArgs());
            QueueDrawIdle();
            // The release callback checks the same conditions again, so the button stays pressed
            // if it was hidden or disabled during the 200 ms.
            Timeout.Add(200, SimulatePressReleaseCallback);

            return true;
        }

        /// <summary>
        /// Called on widget draw.
        /// </summary>
        public override void OnDraw(CustomDrawContext context)
        {
            if (!Visible)
            {
                return;
            }

            // Use custom draw context
            var geometry = Allocation;

            var backgroundColor = GetFadedBgColor();

            #region Draw background
            // Draw background
            context.SetColor(backgroundColor);
            // The fill uses the faded colour, so a press or release blends over FADE_TIME instead
            // of jumping.
            context.RoundedRectangle(geometry.X, geometry.Y, geometry.Width, geometry.Height,
                                        CORNERS_RADIUS, Corners);
            context.Fill();

            // Draw border
            context.LineWidth = 1;
            context.SetColor(backgroundColor.ColorShade(0.7));
            // Cairo strokes are centred on the path, so a half-pixel offset with 1 px less size
            // puts the 1 px border on whole pixels inside the allocation.
            context.RoundedRectangle(geometry.X + 0.5, geometry.Y + 0.5,
                                        geometry.Width - 1, geometry.Height - 1,
                                        CORNERS_RADIUS, Corners);
            context.Stroke();
            #endregion

            // Everything after the background is laid out inside the margins.
            geometry.Exclude(ContentMargins);

            // Get display text
            var tempMarkup = markupVisible ? markup : null;
            if (tempMarkup == null && !string.IsNullOrWhiteSpace(text))
            {
                tempMarkup = new PangoStyle { Text = text };
            }

            // Use alignment
            var alignment = TextAlignment;
            double textHeight = 0;
            var showText = !string.IsNullOrWhiteSpace(tempMarkup?.Text);
            if (showText)
            {
                var textSize = textSizeCache.MeasureMarkup(context.Layout, tempMarkup, geometry.Width * XContentFill / 100);
                // The text band is kept between one third and two thirds of the height, and
                // textHeight is the space left for the picture. At height 90, 20 px of text is
                // raised to 30, which leaves 60 for the picture.
                textHeight = geometry.Height - Math.Min(Math.Max(textSize.Height, geometry.Height / 3),
                                                        geometry.Height * 2 / 3);
            }

            #region Draw resource
            // Draw resource
            if (resource != null)
            {
                var tempResource = resource;
                // Create a grayscale disabled version
                if (!Sensitive)
                {
                    if (disabledResource == null)
                    {
                        disabledResource = new Pixbuf(Colorspace.Rgb, true, 8, resource.Width, resource.Height);
                        // The grey copy is built once and kept until Resource changes; 0.1
                        // saturation leaves almost no colour, and the last argument pixelates it.
                        resource.SaturateAndPixelate(disabledResource, 0.1f, true);
                    }
                    tempResource = disabledResource;
                }

                // Center image
                var imageArea = showText ? geometry.CutFromTop(textHeight) : geometry;
                var halfSpace = (imageArea.Height - tempResource.Height) / 2.0;

                context.SetSourcePixbuf(tempResource, imageArea.X + (imageArea.Width - tempResource.Width) / 2.0, imageArea.Y + halfSpace);
                context.Paint();

                if (showText)
                {
                    // Gives the text the empty space under the picture, so the picture and text
                    // are centred as one block instead of the text being pushed to the bottom.
                    geometry.AddToTop(imageArea.Height - halfSpace - tempResource.Height);
                }
            }
            else if (customDrawResource != null)
            {
                // Draw custom draw resource
                var area = showText ? geometry.CutFromTop(textHeight) : geometry;
                customDrawResource.OnDraw(context, area);
            }
            #endregion
            #region Draw content

            if (showText)
            {
                // The fit changes the font size on the clone, so the caller's markup keeps its own
                // size.
                var hint = (PangoStyle)tempMarkup.Clone();

                var textAllocation = textSizeCache.FitMarkup(
                                                                TextFitType, 
                                                                context.Layout,
                                                                hint,
                                                                (int)(geometry.Width * XContentFill / 100),
                                                                (int)(geometry.Height * YContentFill / 100));

                PointD textPosition;
                switch (alignment)
                {
                    case Alignment.Left:
                        // Left and right alignment keep TEXT_BACKGROUND_X_OFFSET from the edge, so
                        // the inflated text background below stays inside the content area.
                        textPosition = new PointD(geometry.X + TEXT_BACKGROUND_X_OFFSET,
                                                  geometry.Y + (geometry.Height - textAllocation.Height) / 2.0);
                        break;
                    case Alignment.Center:
                        textPosition = new PointD(geometry.X + (geometry.Width - textAllocation.Width) / 2.0,
                                                  geometry.Y + (geometry.Height - textAllocation.Height) / 2.0);
                        break;
                    case Alignment.Right:
                        textPosition = new PointD(geometry.X + (geometry.Width - textAllocation.Width - TEXT_BACKGROUND_X_OFFSET),
                                                  geometry.Y + (geometry.Height - textAllocation.Height) / 2.0);
                        break;
                    default:
                        // Any other Pango alignment, such as justify, throws here because no
                        // position is defined for it.
                        throw new ArgumentOutOfRangeException();
                }

                // Use special background
                var fgColor = GetFadedFgColor();
                // The backing patch is drawn only for a custom background colour, since theme
                // colours are taken to contrast already.
                if (this.bgColor != null)
                {
                    var bg = (Color)this.bgColor;

                    // Use background only when needed
                    if (bg.IsDark() == fgColor.IsDark())
                    {
                        // Get background color
                        var textBgColor = Sensitive
                                              ? theme.BgColor
                                              : theme.DisabledBgColor;
                        
                        textBgColor.A = TEXT_BACKGROUND_ALPHA;

                        var textBg = new Rectangle(textPosition.X,
                                                   textPosition.Y,
                                                   textAllocation.Width,
                                                   textAllocation.Height);

                        textBg.Inflate(TEXT_BACKGROUND_X_OFFSET, TEXT_BACKGROUND_Y_OFFSET);

                        context.SetColor(textBgColor);
                        context.RoundedRectangle(textBg, TEXT_BACKGROUND_CORNERS_RADIUS);
                        context.Fill();
                    }
                }

                // Draw text
                context.Layout.Alignment = TextAlignment;
                // Pango widths are in Pango units, so the pixel width is multiplied by the Pango
                // scale.
                context.Layout.Width = (int)(Pango.Scale.PangoScale * textAllocation.Width);
                context.Layout.SetMarkup(hint);
                context.MoveTo(textPosition.X, textPosition.Y);

                context.SetColor(fgColor);
                context.ShowLayout();
            }

            #endregion

            // While a fade is running each draw queues the next one, which drives the animation
            // until the fade colour getters clear fadeEnd.
            if (fadeEnd != null)
            {
                QueueDrawIdle();
            }
            // Presses are ignored until this flag is set, so the button never reacts before it has
            // been drawn. It is cleared again when the button is hidden.
            displayed = true;
        }
        #endregion

        #region Protected
        /// <summary>
        /// Gets the current background color depending on fading.
        /// </summary>
        protected Color GetFadedBgColor()
        {
            // Both fade getters read the same fadeEnd; whichever runs after it has passed clears
            // it for both.
            var now = DateTime.Now;

            // Check if fade has ended
            if (fadeEnd != null && fadeEnd.Value <= now)
            {
                fadeEnd = null;
            }

            // Check if fading is complete
            if (fadeEnd == null || oldBgColor == null)
            {
                return GetBgColor();
            }

            // Calculate fade alpha
            var alpha = (fadeEnd.Value - now).TotalMilliseconds / FADE_TIME;
            var newBgColor = GetBgColor();
            return new Color(
                oldBgColor.Value.R * alpha + newBgColor.R * (1 - alpha),
                oldBgColor.Value.G * alpha + newBgColor.G * (1 - alpha),
                oldBgColor.Value.B * alpha + newBgColor.B * (1 - alpha),
                1);
        }

        /// <summary>
        /// Gets the current foreground color depending on fading.
        /// </summary>
        protected Color GetFadedFgColor()
        {
            var now = DateTime.Now;

            // Check if fade has ended
            if (fadeEnd != null && fadeEnd.Value <= now)
            {
                fadeEnd = null;
            }

            // Check if fading is complete
            if (fadeEnd == null || oldFgColor == null)
            {
                return GetFgColor();
            }

            // Calculate fade alpha
            var alpha = (fadeEnd.Value - now).TotalMilliseconds / FADE_TIME;
            var newFgColor = GetFgColor();
            return new Color(
                oldFgColor.Value.R * alpha + newFgColor.R * (1 - alpha),
                oldFgColor.Value.G * alpha + newFgColor.G * (1 - alpha),
                oldFgColor.Value.B * alpha + newFgColor.B * (1 - alpha),
                1);
        }

        /// <summary>
        /// Gets the background color.
        /// </summary>
        /// <returns>Background color</returns>
        protected virtual Color GetBgColor()
        {
            // Use button pressed color
            return isButtonPressed ? PressedBgColor : BgColor;
        }

        /// <summary>
        /// Gets the foreground color.
        /// </summary>
        /// <returns>Foreground color.</returns>
        protected virtual Color GetFgColor()
        {
            // Use button pressed color
            return isButtonPressed ? PressedFgColor : FgColor;
        }

        /// <summary>
        /// Sets the value of <see cref="isButtonPressed"/>.
        /// </summary>
        /// <param name="value">New value.</param>
        protected virtual void SetIsButtonPressed(bool value)
        {
            if (isButtonPressed == value)
            {
                return;
            }

            oldBgColor = GetBgColor();
            oldFgColor = GetFgColor();
            // A press sets fadeEnd to now, so the pressed colour shows at once; only a release
            // fades back over FADE_TIME.
            fadeEnd = value ? DateTime.Now : DateTime.Now.AddMilliseconds(FADE_TIME);

            // The old colours are read before this flag changes, so they hold the colours from
            // before the change.
            isButtonPressed = value;
            QueueDrawIdle();

            // Ignore pointer related events on unpress
            if (!value)
            {
                return;
            }

            // Register mouse coordinates
            int x;
            int y;

            // Screen pointer coordinates are stored so the motion handler can cancel the press if
            // the pointer drifts.
            Display.Default.GetPointer(out x, out y);

            buttonPressPosition = new Point(x, y);
        }

        #region Widget event handlers
        /// <summary>Called when motion coordinates has been changed.</summary>
        protected override void OnMotionNotifyEvent(object o, MotionNotifyEventArgs args)
        {
            // Confirm mouse move
            if (!isButtonPressed)
            {
                return;
            }

            // Update current mouse position
            int x;
            int y;
            Display.Default.GetPointer(out x, out y);

            // Check if mouse coordinate change is more that 5px
            if (Math.Abs(y - buttonPressPosition.Y) > 5 ||
                Math.Abs(x - buttonPressPosition.X) > 5)
            {
                SetIsButtonPressed(false);
            }
        }

        /// <summary>Called when button press event occured.</summary>
        protected override void OnButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            // A non-null RetVal means the event was already handled elsewhere; double and triple
            // clicks are ignored because they have a different event type.
            if (!displayed || !EventsAllowed || !Sensitive || !Visible ||
                args.Event.Type != EventType.ButtonPress ||
                !EventsAllocation.Contains(args.Event.X, args.Event.Y) || args.RetVal != null)
            {
                return;
            }

            SetIsButtonPressed(true);
            OnActionPressed(args);
            // Marks the event handled so other widgets sharing it skip it.
            args.RetVal = true;
            QueueDrawIdle();
        }

        /// <summary>Called when button release event occured.</summary>
        protected override void OnButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            if (!displayed || !EventsAllowed || !Sensitive || !Visible ||
                args.Event.Type != EventType.ButtonRelease ||
                !EventsAllocation.Contains(args.Event.X, args.Event.Y) && !(isButtonPressed ) || args.RetVal != null)
            {
                return;
            }

            // Read before the state is cleared; a drag may already have cancelled the press, in
            // which case it is false.
            var wasPressed = isButtonPressed;

            SetIsButtonPressed(false);
            OnActionReleased(args, wasPressed);
            args.RetVal = true;
            QueueDrawIdle();
        }

        /// <summary>
        /// Called visibility has been changed.
        /// </summary>
        protected override void OnVisibilityChanged(bool visible)
        {
            base.OnVisibilityChanged(visible);

            // Reset displayed flag
            if (!visible)
            {
                displayed = false;
            }
        }

        /// <summary>Called when widget is hidden.</summary>
        protected override void OnHidden(object sender, EventArgs e)
        {
            // Clearing the pressed state when hidden or unrealized keeps the button from showing
            // pressed the next time it appears.
            SetIsButtonPressed(false);
        }

        /// <summary>Called when widget has been unrealized.</summary>
        protected override void OnUnrealized(object sender, EventArgs e)
        {
            SetIsButtonPressed(false);
        }
        #endregion

        /// <summary>
        /// Occurs the Button pressed events.
        /// </summary>
        protected internal virtual void OnActionPressed(ButtonPressEventArgs args)
        {
            try
            {
                // Subscribed only while the handler runs: if the handler opens a dialog or hides a
                // layout, the button is released at once. The finally block always removes all
                // three.
                DialogBase.DialogShown += DisableMouseAction;
                LayoutDialogBase.DialogShown += DisableMouseAction;
                LayoutBase.LayoutHidden += DisableMouseAction;
                OnPressed(args);
            }
            catch (Exception ex)
            {
                // A lost database connection gets its own message; every other handler error is
                // logged as a notice and not passed on.
                if (!PresentationDomain.ShowDatabaseConnectionLostMessage(ex))
                {
                    ErrorHandling.LogException(ex, severity: ErrorSeverity.Notice);
                }
            }
            finally
            {
                LayoutBase.LayoutHidden -= DisableMouseAction;
                LayoutDialogBase.DialogShown -= DisableMouseAction;
                DialogBase.DialogShown -= DisableMouseAction;
            }
           
        }

        /// <summary>
        /// Occurs the Button released events.
        /// </summary>
        protected internal virtual void OnActionReleased(ButtonReleaseEventArgs args, bool wasPressed)
        {
            try
            {
                // Same guard as on press, for dialogs opened by release handlers.
                DialogBase.DialogShown += DisableMouseAction;
                LayoutDialogBase.DialogShown += DisableMouseAction;
                LayoutBase.LayoutHidden += DisableMouseAction;
                OnReleased(args);
            }
            catch (Exception ex)
            {
                if (!PresentationDomain.ShowDatabaseConnectionLostMessage(ex))
                {
                    ErrorHandling.LogException(ex, severity: ErrorSeverity.Notice);
                }
            }
            finally
            {
                LayoutBase.LayoutHidden -= DisableMouseAction;
                LayoutDialogBase.DialogShown -= DisableMouseAction;
                DialogBase.DialogShown -= DisableMouseAction;
            }
        }

        /// <summary>
        /// Release the pressed button when a dialog is shown.
        /// </summary>
        private void DisableMouseAction(object sender, EventArgs e)
        {
            SetIsButtonPressed(false);
        }

        /// <summary>Called when <see cref="Pressed"/> is dispatched.</summary>
        protected virtual void OnPressed(ButtonPressEventArgs args)
        {
            // Notify event handlers about press event
            Pressed?.Invoke(this, args);
        }

        /// <summary>Called when <see cref="Released"/> is dispatched.</summary>
        protected virtual void OnReleased(ButtonReleaseEventArgs args)
        {
            // Notify event handlers about release event
            Released?.Invoke(this, args);
        }

        #endregion
        #endregion

        #region Interface (Internal)
        /// <summary>Finishes the button press animation.</summary>
        private bool SimulatePressReleaseCallback()
        {
            // Check if press is allowed
            if (!displayed || !EventsAllowed || !Sensitive || !Visible)
            {
                // Returning false always makes this a single-shot timer.
                return false;
            }

            // Release
            var wasPressed = isButtonPressed;

            SetIsButtonPressed(false);
            OnActionReleased(new ButtonReleaseEventArgs(), wasPressed);
            QueueDrawIdle();

            return false;
        }


        #endregion

        #region IDisposable

        ///<inheritdoc/>
        public override void Dispose()
        {
            base.Dispose();
            // Clearing Pressed drops the handler closures, which also ends a running countdown's
            // press because SimulatePress would find no handlers.
            Pressed = null;
        }
        #endregion
    }

    public static class CustomDrawButtonExtensions
    {
        /// <summary>
        /// Registers an action to run when the button is pressed.
        /// </summary>
        /// <param name="action">The action</param>
        public static T OnPressed<T>(this T button, Action<CustomDrawButton> action) where T : CustomDrawButton
        {
            // The registration returns the button, of its own type, so calls can be chained on a new button.
            button.Pressed += (o, args) => action(button);
            return button;
        }
    }
}
