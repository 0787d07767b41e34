/*
 * Builds a grid of arrow buttons that raise Left, Right, Up and Down once on press and then keep
 * repeating while the button is held. Each press raises its event at once and starts a
 * System.Threading.Timer that first fires after 500 ms and then every 40 ms. Each tick runs on a
 * pool thread and hands the notify method to the GTK main loop through GLib.Timeout.Add. The
 * matching Released handler disposes that timer and clears its field, which ends the repeats. The
 * constructor flags choose which button pairs exist. Holding a button for about one second gives
 * one immediate event plus ticks at 500, 540 … 980 ms, about 14 events.
 */
using System;
using System.Threading;
using GLib;
using Gtk;
using Warehouse.Presentation;

namespace Warehouse.Widgets
{
    [System.ComponentModel.ToolboxItem(true)]
    public class PanelMove : Table
    {
        #region Events
        public event EventHandler Left;
        public event EventHandler Right;
        public event EventHandler Up;
        public event EventHandler Down;
        #endregion

        #region Members
        /// <summary>
        /// One timer per direction, non-null only while its button is held; the Released handlers
        /// null them out.
        /// </summary>
        private Timer movingLeftTimer;
        private Timer movingRightTimer;
        private Timer movingUpTimer;
        private Timer movingDownTimer;
        #endregion

        #region Construction
        /// <summary>
        /// The table is 2 rows by 3 columns. Left and right fill columns 0 and 2 across both rows,
        /// and up and down share column 1, one row each.
        /// </summary>
        public PanelMove(bool allowVertical, bool allowHorizontal)
            : base(2, 3, false)
        {
            // Add horizontal buttons
            if (allowHorizontal)
            {
                // Add left button
                var leftButton = new Button();
                leftButton.Add(FormHelper.LoadImage("arrow_left.png"));
                leftButton.Pressed += OnLeft;
                leftButton.Released += (a, b) =>
                {
                    if (movingLeftTimer != null)
                    {
                        movingLeftTimer.Dispose();
                        movingLeftTimer = null;
                    }
                };
                // Fill horizontally, and expand and fill vertically, so the side buttons stretch
                // to the full height of both rows.
                Attach(leftButton, 0, 1, 0, 2, AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 0);
                // Add right button
                var rightButton = new Button();
                rightButton.Add(FormHelper.LoadImage("arrow_right.png"));
                rightButton.Pressed += OnRight;
                rightButton.Released += (a, b) =>
                {
                    if (movingRightTimer != null)
                    {
                        movingRightTimer.Dispose();
                        movingRightTimer = null;
                    }
                };
                Attach(rightButton, 2, 3, 0, 2, AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 0);
            }
            // Add vertical buttons
            if (allowVertical)
            {
                // Add up button
                var upButtonAlignment = new Alignment(0.5f, 0.5f, 1f, 1f)
                {
                    LeftPadding = (uint) (allowHorizontal ? 0 : 16),
                    RightPadding = (uint)(allowHorizontal ? 0 : 16)
                };
                upButtonAlignment.Add(FormHelper.LoadImage("arrow_up.png"));
                var upButton = new Button();
                upButton.Add(upButtonAlignment);
                upButton.Pressed += OnUp;
                upButton.Released += (a, b) =>
                {
                    if (movingUpTimer != null)
                    {
                        movingUpTimer.Dispose();
                        movingUpTimer = null;
                    }
                };
                Attach(upButton, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 0);
                // Add down button
                var downButtonAlignment = new Alignment(0.5f, 0.5f, 1f, 1f)
                {
                    LeftPadding = (uint)(allowHorizontal ? 0 : 16),
                    RightPadding = (uint)(allowHorizontal ? 0 : 16)
                };
                downButtonAlignment.Add(FormHelper.LoadImage("arrow_down.png"));
                var downButton = new Button();
                downButton.Add(downButtonAlignment);
                // Same pattern as OnLeft, written inline; OnDown returns bool so it can also be
                // the GLib timeout callback.
                downButton.Pressed += (a, b) =>
                {
                    OnDown();
                    // GLib.Timeout.Add moves each tick onto the GTK main loop, so Down handlers
                    // run on the UI thread and not on the timer's pool thread.
                    movingDownTimer = new Timer(o => GLib.Timeout.Add(0, OnDown), null, 500, 40);
                };
                downButton.Released += (a, b) =>
                {
                    if (movingDownTimer != null)
                    {
                        movingDownTimer.Dispose();
                        movingDownTimer = null;
                    }
                };
                Attach(downButton, 1, 2, 1, 2, AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 0);
            }
            // Displays all the buttons, alignments and images created above in one call.
            ShowAll();
        }
        #endregion

        #region Event handlers
        private void OnLeft(object sender, EventArgs e)
        {
            NotifyLeft();
            movingLeftTimer = new Timer(o => GLib.Timeout.Add(0, NotifyLeft), null, 500, 40);
        }
        /// <summary>
        /// Returning false removes the GLib timeout source after this one run, so each timer tick
        /// raises exactly one event.
        /// </summary>
        private bool NotifyLeft()
        {
            if (Left != null)
                Left(this, EventArgs.Empty);
            return false;
        }

        private void OnRight(object sender, EventArgs e)
        {
            NotifyRight();
            movingRightTimer = new Timer(o => GLib.Timeout.Add(0, NotifyRight), null, 500, 40);
        }
        private bool NotifyRight()
        {
            if (Right != null)
                Right(this, EventArgs.Empty);
            return false;
        }

        private void OnUp(object sender, EventArgs e)
        {
            NotifyUp();
            movingUpTimer = new Timer(o => GLib.Timeout.Add(0, NotifyUp), null, 500, 40);
        }
        private bool NotifyUp()
        {
            if (Up != null)
                Up(this, EventArgs.Empty);
            return false;
        }

        private bool OnDown()
        {
            if (Down != null)
                Down(this, EventArgs.Empty);
            return false;
        }
        #endregion
    }
}
