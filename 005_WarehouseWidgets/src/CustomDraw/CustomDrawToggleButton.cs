/*
 * Gives a custom-drawn button an on/off state that flips on release and raises Toggled, with
 * separate background and foreground colours for each state. Colours fall back to the Theme when
 * not set. A state change saves the current colours and sets fadeEnd before the flag flips, then
 * queues a redraw. The press and release overrides work as a pair: the press records whether the
 * base class already changed the state, and the release flips the state only when it did not.
 */
using System;
using Gtk;
using Warehouse.Component;
using static Warehouse.Component.PangoStyle;
using static Warehouse.Component.PangoTextSizeMeasurementCache;

namespace Warehouse.Widgets.CustomDraw
{
    public class CustomDrawToggleButton : CustomDrawButton
    {
        private ColorD? inactiveBgColor;
        private ColorD? buttonInactiveFgColor;
        private ColorD? activeBgColor;
        private ColorD? buttonActiveFgColor;
        private bool isButtonActive;
        private bool toggleOnPress;
        private bool allowToggle = true;

        public CustomDrawToggleButton(object parent, string text = null, int x = 0, int y = 0, Gdk.Pixbuf resource = null,
            bool addToParent = true) : base(parent, text, resource, -1, addToParent)
        {
            // The x and y parameters are not used, so position comes only from layout.
            TextFitType = TextFitType.Truncate;
            this.markup = new PangoStyle { Text = text, Size = TextSize.NormalPlus };
        }

        public ColorD? InactiveBgColor
        {
            get { return inactiveBgColor ?? Theme.InactiveBgColor; }
            set { inactiveBgColor = value; }
        }

        public ColorD InactiveFgColor
        {
            get { return buttonInactiveFgColor ?? Theme.InactiveFgColor; }
            set { buttonInactiveFgColor = value; }
        }

        public ColorD? ActiveBgColor
        {
            get { return activeBgColor ?? Theme.ActiveBgColor; }
            set { activeBgColor = value; }
        }

        public ColorD ActiveFgColor
        {
            get { return buttonActiveFgColor ?? Theme.ActiveFgColor; }
            set { buttonActiveFgColor = value; }
        }


        public bool Active
        {
            get { return isButtonActive; }
            set { SetIsButtonActive(value, false); }
        }

        public bool AllowToggle
        {
            get { return allowToggle; }
            set { allowToggle = value; }
        }

        public event EventHandler Toggled;

        public override void SetChildLabelText(string text)
        {
            Markup = new PangoStyle { Text = text, Size = TextSize.NormalPlus };
        }

        /// <summary>
        /// Stores the pointer's display position only on a real change of the pressed flag, so a
        /// repeated press keeps the first position; a release resets it to Gdk.Point.Zero.
        /// </summary>
        protected override void SetIsButtonPressed(bool value)
        {
            if (this.isButtonPressed == value)
                return;

            this.isButtonPressed = value;
            if (value)
            {
                int x, y;
                Gdk.Display.Default.GetPointer(out x, out y);
                this.buttonPressPosition = new Gdk.Point(x, y);
            }
            else
            {
                this.buttonPressPosition = Gdk.Point.Zero;
            }
        }

        /// <summary>
        /// Returns the button so calls can be chained; silent true changes state and redraws
        /// without raising Toggled, which is how the Active setter works.
        /// </summary>
        public CustomDrawToggleButton SetIsButtonActive(bool value, bool silent)
        {
            if (this.isButtonActive == value)
                return this;
            // The old colours must be read before isButtonActive flips, because GetBgColor and
            // GetFgColor pick their colour from that flag.
            oldBgColor = GetBgColor();
            oldFgColor = GetFgColor();
            // Activating sets fadeEnd to now, while deactivating sets it 150 ms ahead.
            fadeEnd = value ? DateTime.Now : DateTime.Now.AddMilliseconds(150);
            this.isButtonActive = value;
            QueueDrawIdle();
            if (!silent)
                OnToggled();

            return this;
        }


        protected override Warehouse.Component.ColorD GetBgColor()
        {
            // Both nullable getters fall back to the Theme, so Value is read directly.
            return !isButtonActive ? InactiveBgColor.Value : ActiveBgColor.Value;
        }

        protected override Warehouse.Component.ColorD GetFgColor()
        {
            return isButtonActive ? ActiveFgColor : InactiveFgColor;
        }


        /// <summary>
        /// toggleOnPress is true only if the base press handling changed isButtonActive, so the
        /// next release does not flip it a second time.
        /// </summary>
        protected internal override void OnActionPressed(ButtonPressEventArgs args)
        {
            bool oldValue = this.isButtonActive;
            base.OnActionPressed(args);
            this.toggleOnPress = oldValue != isButtonActive;
        }

        protected internal override void OnActionReleased(ButtonReleaseEventArgs args, bool wasPressed)
        {
            // The base is told the press did not count both when no press came first and when the
            // press already toggled.
            if (!wasPressed || this.toggleOnPress)
            {
                base.OnActionReleased(args, false);
            }
            else
            {
                oldBgColor = this.GetBgColor();
                oldFgColor = this.GetFgColor();
                this.isButtonActive = !this.isButtonActive;
                base.OnActionReleased(args, true);
                // Toggled is raised while the new state is still set, so with AllowToggle false a
                // handler sees Active true, and the state then drops back to false: inactive,
                // release, Toggled with true, then false with a 150 ms fade.
                OnToggled();

                if (!allowToggle && isButtonActive)
                {
                    //Если нельзы инвертировать состояние - то только задиммить
                    isButtonActive = false;
                }

                fadeEnd = isButtonActive ? DateTime.Now : DateTime.Now.AddMilliseconds(150);
                QueueDrawIdle();
            }
        }


        private void OnToggled()
        {
            if (Toggled != null)
            {
                Toggled(this, new EventArgs());
            }
        }


        public override void Dispose()
        {
            base.Dispose();
            // Cleared after base disposal, which also drops handlers added through the OnToggled
            // extension.
            Toggled = null;
        }
    }

    public static class CustomDrawToggleButtonExtensions
    {
        /// <summary>
        /// Adds a typed handler and returns the button, of its own type, so it can be chained.
        /// Handlers added this way are only removed by Dispose.
        /// </summary>
        public static T OnToggled<T>(this T button, Action<CustomDrawToggleButton> action) where T : CustomDrawToggleButton
        {
            // The sender and event args are ignored; the captured button is passed in its own
            // type.
            button.Toggled += (a, b) => action(button);

            return button;
        }
    }
}
