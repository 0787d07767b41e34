/*
 * A width and height adjuster laid out as two rows, each with a decrease button, a bold translated
 * label and an increase button. The decrease buttons use a right-arrow image and the increase
 * buttons a left-arrow image. Each button raises its event once on press, then starts a
 * System.Threading.Timer that repeats after 500 ms and every 40 ms. Each tick is moved onto the
 * GTK main loop through GLib.Timeout.Add. Releasing the button disposes the timer and clears its
 * field. An empty event box in a fourth column takes up leftover space, so the controls keep their
 * natural size.
 */
using System;
using System.Threading;
using GLib;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;

namespace Warehouse.Widgets
{
    [System.ComponentModel.ToolboxItem(false)]
    public class PanelResize : Table
    {
        #region Events
        public event EventHandler WidthUp;
        public event EventHandler WidthDown;
        public event EventHandler HeightUp;
        public event EventHandler HeightDown;
        #endregion

        #region Members
        /// <summary>
        /// Each timer exists only between its button's press and release; null means no repeat is
        /// running.
        /// </summary>
        private Timer upWidthTimer;
        private Timer downWidthTimer;
        private Timer upHeightTimer;
        private Timer downHeightTimer;

        private readonly Button widthDownButton = new Button();
        private readonly Button widthUpButton = new Button();
        private readonly Button heightDownButton = new Button();
        private readonly Button heightUpButton = new Button();
        private readonly EventBox eventbox = new EventBox();
        #endregion

        #region Construction
        public PanelResize()
            : base(2, 3, false)
        {
            // Two pixels between the button, label and button columns.
            ColumnSpacing = 2;

            // Add width up/down buttons
            Attach(widthDownButton, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            widthDownButton.Show();
            var widthHelper = FormHelper.LoadImage("arrow_right.png");
            widthDownButton.Add(widthHelper);
            widthHelper.Show();
            widthDownButton.Pressed += OnWidthDown;
            // Width-up and the height buttons use the same release pattern; width-up does it
            // inline.
            widthDownButton.Released += OnWidthReleased;
            var widthLabel = new Label
            {
                Markup = new PangoStyle { Bold = true }.GetMarkup(Translator.GetString("Breedte"))
            };
            Attach(widthLabel, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            widthLabel.Show();
            Attach(widthUpButton, 2, 3, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            widthUpButton.Show();
            var widthUpHelper = FormHelper.LoadImage("arrow_left.png");
            widthUpButton.Add(widthUpHelper);
            widthUpHelper.Show();
            widthUpButton.Pressed += OnWidthUp;
            widthUpButton.Released += (a, b) =>
            {
                if (upWidthTimer != null)
                {
                    upWidthTimer.Dispose();
                    upWidthTimer = null;
                }
            };

            // Add height up/down buttons
            Attach(heightDownButton, 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            heightDownButton.Show();
            var heightHelper = FormHelper.LoadImage("arrow_right.png");
            heightDownButton.Add(heightHelper);
            heightHelper.Show();
            heightDownButton.Pressed += OnHeightDown;
            heightDownButton.Released += OnHeightDownReleased;
            var heightLabel = new Label
            {
                Markup = new PangoStyle { Bold = true }.GetMarkup(Translator.GetString("Hoogte"))
            };
            Attach(heightLabel, 1, 2, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            heightLabel.Show();
            Attach(heightUpButton, 2, 3, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            heightUpButton.Show();
            var heightUpHelper = FormHelper.LoadImage("arrow_left.png");
            heightUpButton.Add(heightUpHelper);
            heightUpHelper.Show();
            heightUpButton.Pressed += OnHeightUp;
            heightUpButton.Released += OnHeightUpReleased;

            // Column 3 is past the three columns given to the base constructor. This event box is
            // the only cell that expands both ways, so extra space goes here instead of to the
            // buttons.
            Attach(eventbox, 3, 4, 0, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 0);
            eventbox.Show();
        }
        #endregion

        #region Event handlers
        private void OnWidthReleased(object sender, EventArgs e)
        {
            if (downWidthTimer != null)
            {
                downWidthTimer.Dispose();
                downWidthTimer = null;
            }
        }
        private void OnWidthDown(object sender, EventArgs e)
        {
            WidthDownPressed();
            // The first tick comes 500 ms after the press, then every 40 ms until OnWidthReleased
            // disposes the timer.
            downWidthTimer = new Timer(o => GLib.Timeout.Add(0, WidthDownPressed), null, 500, 40);
        }
        /// <summary>
        /// Returns false so the zero-delay GLib timeout runs once per tick and is then removed.
        /// </summary>
        private bool WidthDownPressed()
        {
            if (WidthDown != null)
                WidthDown(this, EventArgs.Empty);
            return false;
        }
        private void OnWidthUp(object sender, EventArgs e)
        {
            WidthUpPressed();
            upWidthTimer = new Timer(o => GLib.Timeout.Add(0, WidthUpPressed), null, 500, 40);
        }
        private bool WidthUpPressed()
        {
            if (WidthUp != null)
                WidthUp(this, EventArgs.Empty);
            return false;
        }

        private void OnHeightDownReleased(object sender, EventArgs e)
        {
            if (downHeightTimer != null)
            {
                downHeightTimer.Dispose();
                downHeightTimer = null;
            }
        }
        private void OnHeightDown(object sender, EventArgs e)
        {
            OnHeightDownPressed();
            // The same press and repeat scheme as the width buttons, with the OnHeightDownReleased
            // handler above ending it.
            downHeightTimer = new Timer(o => GLib.Timeout.Add(0, OnHeightDownPressed), null, 500, 40);
        }
        private bool OnHeightDownPressed()
        {
            if (HeightDown != null)
                HeightDown(this, EventArgs.Empty);
            return false;
        }

        private void OnHeightUpReleased(object sender, EventArgs e)
        {
            if (upHeightTimer != null)
            {
                upHeightTimer.Dispose();
                upHeightTimer = null;
            }
        }
        private void OnHeightUp(object sender, EventArgs e)
        {
            OnHeightUpPressed();
            upHeightTimer = new Timer(o => GLib.Timeout.Add(0, OnHeightUpPressed), null, 500, 40);
        }

        /// <summary>
        /// Raises HeightUp on the GTK main loop when called through GLib.Timeout.Add; false stops
        /// that timeout from repeating.
        /// </summary>
        private bool OnHeightUpPressed()
        {
            if (HeightUp != null)
                HeightUp(this, EventArgs.Empty);
            return false;
        }
        #endregion
    }
}
