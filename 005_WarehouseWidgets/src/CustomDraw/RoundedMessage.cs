/*
 * Draws a rounded status box whose colors, text style and optional icon or animation depend on a
 * MessageType. Property setters store a value and request a redraw, and OnDraw does all the
 * painting. It fills and outlines the box unless the type is TextOnly, fits the text into the box
 * minus a 10-pixel margin, and centers it vertically with the chosen horizontal alignment. The
 * space left below the text holds the Stop icon or the running animation. The animator is started
 * from OnDraw and stopped when Type changes and when the widget is disposed.
 */
using System;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Widgets.CustomDraw.Animations;
using Warehouse.Widgets.CustomDraw.Images;
using Warehouse.Widgets.CustomDraw.Themes;

namespace Warehouse.Widgets.CustomDraw
{
    public class RoundedMessage : CustomDrawable
    {
        /// <summary>
        /// Normal text and hint text are measured through separate cache instances; the hint cache
        /// is configured with MinExactSize 10 and MaxExactSize 14.
        /// </summary>
        private readonly PangoTextSizeMeasurementCache measurementCache = new PangoTextSizeMeasurementCache();
        private readonly PangoTextSizeMeasurementCache hintMeasurementCache = new PangoTextSizeMeasurementCache
        {
            MinExactSize = 10,
            MaxExactSize = 14
        };
        private string text;
        private MessageType type = MessageType.Information;
        private PangoStyle markup;
        private HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center;
        private MessageTheme theme = MessageLightTheme.Instance;
        private readonly Animator animator;

        public RoundedMessage(object parent)
            : base(parent, true)
        {
            // The animator is given QueueDraw as its callback; its frames are painted by
            // RunAnimation at the end of OnDraw.
            animator = new Animator(QueueDraw);
        }

        public string Text
        {
            get { return text; }
            set
            {
                // Equal values return early, so nothing is redrawn when nothing changed; the other
                // setters follow the same pattern.
                if (text == value)
                    return;
                text = value;
                QueueDrawIdle();
            }
        }

        public PangoStyle Markup
        {
            get { return markup; }
            set
            {
                if (markup == value)
                    return;
                markup = value;
                QueueDrawIdle();
            }
        }

        public MessageType Type
        {
            get { return type; }
            set
            {
                if (type == value)
                    return;
                // The running animation is stopped before the switch, so the previous type's
                // animation does not keep playing; the next OnDraw starts the one for the new
                // type, if it has one.
                animator.ShutdownAnimation();
                type = value;
                QueueDrawIdle();
            }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return horizontalAlignment; }
            set
            {
                if (horizontalAlignment == value)
                    return;
                horizontalAlignment = value;
                QueueDrawIdle();
            }
        }

        public virtual MessageTheme Theme
        {
            get { return theme; }
            set
            {
                if (theme == null)
                    throw new ArgumentNullException(nameof(theme));
                theme = value;
            }
        }

        public override void OnDraw(CustomDrawContext context)
        {
            if (Visible == false)
                return;
            PangoStyle displayMarkup;

            var bg = theme.GetBgColor(type);
            context.SetColor(bg);

            var fg = theme.GetFgColor(type);

            // For Hint, Markup is ignored and the plain Text is always drawn in italics.
            displayMarkup = markup;
            if (type == MessageType.Hint)
            {
                displayMarkup = new PangoStyle { Text = text, Italic = true };
            }

            var alloc = Allocation;
            // TextOnly draws no box, only the text over whatever lies behind the widget.
            if (type != MessageType.TextOnly)
            {
                context.RoundedRectangle(alloc.X, alloc.Y, alloc.Width, alloc.Height, 10,
                                         CairoCorners.TopLeft | CairoCorners.TopRight | CairoCorners.BottomLeft | CairoCorners.BottomRight, false);
                context.Fill();
                context.LineWidth = 1;
                // The outline uses a darker shade of the background and is inset by half a pixel
                // and shrunk by one, which keeps the 1-pixel stroke inside the filled area.
                context.SetColor(bg.ColorShade(0.7));
                context.RoundedRectangle(alloc.X + 0.5, alloc.Y + 0.5, alloc.Width - 1, alloc.Height - 1, 10,
                                         CairoCorners.TopLeft | CairoCorners.TopRight | CairoCorners.BottomLeft | CairoCorners.BottomRight, false);
                context.Stroke();
            }

            // Sizing works on a clone, so the stored Markup is not changed by the fitting step;
            // when there is no markup at all, the plain Text is drawn bold.
            var finalMarkup = displayMarkup?.Clone() as PangoStyle ?? new PangoStyle { Text = text, Bold = true };

            // The fit area is the box minus 10 pixels on every side, so for a 300 by 120 box the
            // text must fit in 280 by 100.
            var textSize = (type == MessageType.Hint ? hintMeasurementCache : measurementCache).FitExactSizeMarkup(context.Layout, finalMarkup,
                (int)(alloc.Width - 20), (int)(alloc.Height - 20));

            context.Layout.Ellipsize = Pango.EllipsizeMode.None;
            context.Layout.Alignment = Pango.Alignment.Center;
            // Pango layout widths are in Pango units, hence the scale factor; setting the width to
            // the measured width lets Center alignment act within the text block itself.
            context.Layout.Width = (int)(textSize.Width * Pango.Scale.PangoScale);
            context.Layout.SetMarkup((string)finalMarkup);

            // Cutting half the free height off the top leaves alloc.Y at the text's top edge; for
            // a height of 120 and a text height of 40 the top moves down by 40.
            alloc.CutFromTop((alloc.Height - textSize.Height) / 2);
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Left: context.MoveTo(alloc.X + 10, alloc.Y); break;
                case HorizontalAlignment.Right: context.MoveTo(alloc.X + alloc.Width - 10 - textSize.Width, alloc.Y); break;
                default: context.MoveTo(alloc.X + (alloc.Width - textSize.Width) / 2d, alloc.Y); break;
            }
            context.SetColor(fg);
            context.ShowLayout();

            // fire up an animation.
            switch (type)
            {
                // Stop shows a static error icon instead of an animation. Types without a case
                // here start nothing, and any earlier animation was already shut down by the Type
                // setter.
                case MessageType.Stop:
                    RenderIconRounded(context.Context, textSize.Height, ImageResources.Error);
                    animator.ShutdownAnimation();
                    break;
                case MessageType.CardPayment:
                    animator.StartAnimation(AnimationResources.CardPaymentBlue);
                    break;
                case MessageType.CashPayment:
                    animator.StartAnimation(AnimationResources.CashPaymentBlue);
                    break;
                case MessageType.Printing:
                    animator.StartAnimation(AnimationResources.PrintingBlue);
                    break;
                case MessageType.Completed:
                    animator.StartAnimation(AnimationResources.CompletedGreen);
                    break;
            }
            // With the text passed, alloc is trimmed to the band between the text's bottom and a
            // 10-pixel bottom margin, and the animation is drawn there.
            alloc.CutFromTop(textSize.Height);
            alloc.CutFromBottom(10);
            animator.RunAnimation(context.Context, alloc);
        }

        private void RenderIconRounded(Cairo.Context cr, int textHeight, Gdk.Pixbuf img)
        {
            // The icon is centered horizontally and centered in the space below the text, then
            // lifted by the 10-pixel margin. For a height of 200, a text height of 40 and an icon
            // 32 high, the space below is (200 - 40) / 2 = 80, so the top is Y + 200 - 10 - (80 -
            // 32) / 2 - 32 = Y + 134.
            Gdk.CairoHelper.SetSourcePixbuf(cr, img,
                Allocation.X + ((Allocation.Width - img.Width) / 2),
                Allocation.Y + Allocation.Height - 10
                - ((((Allocation.Height - textHeight) / 2) - img.Height) / 2) - img.Height
                );
            cr.Paint();
        }

        /// <summary>
        /// Each alias has the same numeric value as its target, so Warning draws exactly like Stop
        /// and Ok like Completed in every switch and comparison.
        /// </summary>
        public enum MessageType
        {
            Stop,
            Welcome,
            Information,
            Printing,
            TextOnly,
            CardPayment,
            CashPayment,
            Completed,
            Hint,
            // Other names of the kinds above, under which the touch screen shows its messages.
            Notification = Information,
            WhiteOrange = Information,
            Warning = Stop,
            Hand = Hint,
            Info = Information,
            Message = Information,
            Ok = Completed,
            TITLE = TextOnly,
            Custom = TextOnly
        }

        public override void Dispose()
        {
            // Stops the animation before the base disposes the widget.
            animator.ShutdownAnimation();
            base.Dispose();
        }

    }
}
