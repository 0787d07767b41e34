/*
 * Draws a horizontal track with a filled portion and a 30-pixel knob, and lets the user drag the
 * knob to pick an integer between MinValue and MaxValue. CurrentValue clamps every assignment into
 * the range and raises CurrentValueChanged only on a real change; the range setters pull the value
 * back inside when the range shrinks past it. The mouse handlers map the pointer x to a value
 * through MoveMouse and toggle a pressed state. On release, GetCurrentColor blends the color back
 * over 150 ms, and OnDraw keeps requeuing itself until the blend ends. Input is ignored until the
 * slider has been drawn once since it last became visible.
 */
using System;
using Gtk;
using Warehouse.Component;
using Warehouse.Widgets.CustomDraw.Themes;

namespace Warehouse.Widgets.CustomDraw
{
    public class Slider : CustomDrawable
    {
        public Slider(object parent)
            : base(parent, true)
        {
        }

        public event EventHandler CurrentValueChanged;

        /// <summary>
        /// Start color and end time of the running color blend; a null end time means no blend is
        /// active.
        /// </summary>
        private ColorD? tansitionStartColor;
        private DateTime? tansitionEnd;

        public ColorD BgColor
        {
            // Explicit colors override the theme only while the slider is sensitive; an
            // insensitive slider always uses the theme's disabled colors.
            get { return Sensitive ? bgColor ?? theme.BgColor : theme.DisabledBgColor; }
            set { bgColor = value; }
        }

        public ColorD FgColor
        {
            get { return Sensitive ? fgColor ?? theme.FgColor : theme.DisabledFgColor; }
            set { fgColor = value; }
        }

        public ColorD PressedFgColor
        {
            get { return pressedFgColor ?? theme.PressedFgColor; }
            set { pressedFgColor = value; }
        }
        
        private bool pressed;

        private ColorD? bgColor;
        private ColorD? fgColor;
        private ColorD? pressedFgColor;

        private ButtonTheme theme = ButtonTheme.Default;

        public ButtonTheme Theme
        {
            get { return theme; }
            set
            {
                if (theme == null)
                    throw new ArgumentNullException(nameof(theme));
                theme = value;
            }
        }

        private int currentValue;
        private int minValue;
        private int maxValue;

        public int CurrentValue
        {
            get { return currentValue; }
            set
            {
                // Max is applied before min, so if MinValue is above MaxValue the value ends at
                // MinValue.
                if (value > maxValue)
                    value = maxValue;
                if (value < minValue)
                    value = minValue;
                if (currentValue == value)
                    return;
                currentValue = value;
                QueueDrawIdle();
                // The event fires after currentValue is updated, so handlers read the new value.
                CurrentValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int MinValue
        {
            get { return minValue; }
            set
            {
                if (minValue == value)
                    return;
                minValue = value;
                // The assignment goes through CurrentValue, so the value is clamped and
                // CurrentValueChanged fires.
                if (currentValue < minValue)
                    CurrentValue = minValue;
                QueueDrawIdle();
            }
        }

        public int MaxValue
        {
            get { return maxValue; }
            set
            {
                if (maxValue == value)
                    return;
                maxValue = value;
                if (currentValue > maxValue)
                    CurrentValue = maxValue;
                QueueDrawIdle();
            }
        }

        public override void OnDraw(CustomDrawContext context)
        {
            if (!Visible)
                return;

            var alloc = Allocation;

            // Vertical position of the 10-pixel-high track, centered in the allocation.
            var startX = alloc.Y + (alloc.Height - 10) / 2;
            context.SetColor(BgColor);
            context.RoundedRectangle(alloc.X + 10, startX, alloc.Width - 20, 10,
                5d, CairoCorners.TopLeft | CairoCorners.TopRight | CairoCorners.BottomLeft | CairoCorners.BottomRight, false);
            context.Fill();

            // Knob offset from the left edge, scaled over Width - 30 so the 30-pixel knob stays
            // inside; an empty range puts it at 0. For a range of 0..100, a value of 50 and a
            // width of 230 it is 50 * 200 / 100 = 100.
            var tx = maxValue == minValue ? 0 : (currentValue - minValue) * (alloc.Width - 30) / (maxValue - minValue);

            context.SetColor(GetCurrentColor());
            // The fill sits 3 pixels inside the track and is tx wide, so it grows with the knob
            // position; the knob below is drawn in the same color.
            context.RoundedRectangle(alloc.X + 10 + 3, startX + 3, tx, 4,
                2d, CairoCorners.TopLeft | CairoCorners.TopRight | CairoCorners.BottomLeft | CairoCorners.BottomRight, false);
            context.Fill();

            context.RoundedRectangle(alloc.X + tx, alloc.Y, 30, alloc.Height, 10,
                CairoCorners.TopLeft | CairoCorners.TopRight | CairoCorners.BottomLeft | CairoCorners.BottomRight, false);
            context.Fill();

            // While a blend is running, another draw is queued so the color keeps changing until
            // GetCurrentColor clears the end time.
            if (tansitionEnd.HasValue)
            {
                QueueDrawIdle();
            }

            // Marks the slider as drawn; the mouse handlers ignore events until this is set.
            isDrawn = true;
        }

        private ColorD GetCurrentColor()
        {
            var now = DateTime.Now;
            // An expired blend is cleared here, which also ends the redraw loop in OnDraw.
            if (tansitionEnd != null && tansitionEnd <= now)
                tansitionEnd = null;
            if (tansitionEnd == null || tansitionStartColor == null)
                return GetColor();

            // t falls from 1 to 0 over the 150 ms blend, so the start color's weight shrinks as
            // time passes; 75 ms before the end t is 0.5, an even mix. The alpha is always 1.
            var t = (tansitionEnd.Value - now).TotalMilliseconds / 150;
            ColorD start = tansitionStartColor.Value;
            ColorD end = GetColor();
            return new ColorD(
                start.R * t + end.R * (1 - t),
                start.G * t + end.G * (1 - t),
                start.B * t + end.B * (1 - t),
                1
            );
        }

        private ColorD GetColor()
        {
            if (!pressed)
                return FgColor;
            return PressedFgColor;
        }

        private bool isDrawn;

        /// <summary>
        /// Hiding resets isDrawn, so no input is accepted until the slider is drawn again.
        /// </summary>
        protected override void OnVisibilityChanged(bool visible)
        {
            base.OnVisibilityChanged(visible);
            if (visible == false)
                isDrawn = false;
        }

        private void Transition(bool now)
        {
            if (pressed == now)
                return;
            tansitionStartColor = GetColor();
            // A press sets the end time to now, so the next draw clears the blend and the pressed
            // color shows at once; a release fades back over 150 ms.
            tansitionEnd = now ? DateTime.Now : DateTime.Now.AddMilliseconds(150);
            pressed = now;
            QueueDrawIdle();
        }

        protected override void OnMotionNotifyEvent(object o, MotionNotifyEventArgs args)
        {
            // Any motion without a press, or outside the slider, releases it, so dragging off the
            // slider ends the drag.
            if (!isDrawn || !EventsAllowed || !Sensitive || !Visible || !pressed || !EventsAllocation.Contains(args.Event.X, args.Event.Y))
            {
                Transition(false);
                return;
            }
            MoveMouse(args.Event.X);
        }

        protected override void OnButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            // Only single presses inside the slider start a drag, and the knob jumps to the
            // pointer at once.
            if (!isDrawn || !EventsAllowed || !Sensitive || !Visible || args.Event.Type != Gdk.EventType.ButtonPress || !EventsAllocation.Contains(args.Event.X, args.Event.Y))
                return;

            Transition(true);
            MoveMouse(args.Event.X);

            args.RetVal = true;
            QueueDrawIdle();
        }

        protected override void OnButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            // A release outside the slider is not handled here; the next motion event releases the
            // slider instead.
            if (!isDrawn || !EventsAllowed || !Sensitive || !Visible
                || args.Event.Type != Gdk.EventType.ButtonRelease
                || !EventsAllocation.Contains(args.Event.X, args.Event.Y))
                return;

            Transition(false);

            args.RetVal = true;
            QueueDrawIdle();
        }

        protected override void OnUnrealized(object sender, EventArgs e)
        {
            Transition(false);
        }

        private void MoveMouse(double mouseX)
        {
            var alloc = Allocation;
            double x = mouseX - alloc.X;
            var maxval = alloc.Width - 15;
            if (x < 15) x = 15; // cover circle on left: 30px diameter
            if (x > maxval) x = maxval; // cover circle on right: 30px diameter
            // x has been clamped to [15, Width - 15] and is now mapped linearly and rounded. For a
            // width of 230, a range of 0..100 and a pointer 115 pixels in, the result is 0 + 100 *
            // 100 / 200 = 50, which draws the knob at offset 100 with its center under the
            // pointer.
            CurrentValue = (int)Math.Round(minValue + (x - 15) * (maxValue - minValue) / (maxval - 15));
        }

        #region Blend-in handlers

        /// <summary>
        /// Subscribes the action and returns the same slider, so calls can be chained.
        /// </summary>
        public Slider OnCurrentValueChanged(Action<Slider> action)
        {
            CurrentValueChanged += (a, b) => action(this);
            return this;
        }

        #endregion
    }
}
