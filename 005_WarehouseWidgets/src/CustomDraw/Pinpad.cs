/*
 * Draws a numeric keypad as a grid of custom-drawn buttons and types digits into an attached
 * TextEntry. The constructor lays out a three-column grid: digits in rows 0 to 2, then clear, 0
 * and backspace in row 3, then the positive button spanning row 4. When negative text is supplied,
 * the negative button takes row 4 and the positive button moves to row 5. Every key press calls
 * RestartAutoPress on the negative button, and the clear key acts as cancel once the entry is
 * empty. RecalculateWindowSizes turns each button's Packing cell into a pixel rectangle, and
 * OnDraw runs it lazily before drawing the buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Utils;
using Warehouse.Presentation;
using Warehouse.Widgets.CustomDraw.Images;
using Warehouse.Widgets.CustomDraw.Themes;
using ButtonTheme = Warehouse.Widgets.CustomDraw.Themes.ButtonTheme;

namespace Warehouse.Widgets.CustomDraw
{
    public class Pinpad : CustomDrawableContainer
    {
        /// <summary>
        /// Every button in layout and draw order; Visible, Sensitive, layout and drawing all
        /// iterate this list, so a button not added here is neither sized nor drawn.
        /// </summary>
        private readonly List<CustomDrawButton> _buttons;

        #region Events

        /// <summary>
        /// Raised with EventArgs.Empty when the positive button is pressed.
        /// </summary>
        public event EventHandler PositivePressed;

        /// <summary>
        /// Raised by the negative button, and by the clear key when the entry is already empty and
        /// CloseDisabled is false.
        /// </summary>
        public event EventHandler NegativePressed;

        #endregion

        /// <summary>
        /// Target of the digit, clear and backspace keys; while it is null those keys change no
        /// text and only restart the negative button's countdown.
        /// </summary>
        private TextEntry _entry;

        private bool _closeDisabled;
        /// <summary>
        /// Starts true, so the pad counts as visible until it is hidden.
        /// </summary>
        private bool _visible = true;

        public Pinpad(
            object parent,
            string positiveButtonText,
            string negativeButtonText = null,
            int autoNegativeAfterSeconds = -1,
            ButtonTheme buttonTheme = null,
            ButtonTheme subActionButtonTheme = null,
            Pixbuf clearImage = null,
            Pixbuf backImage = null
        ) : base(
            parent,
            null,
            null
        )
        {
            // Created before the list so it can be appended last; Width = 3 makes it span all
            // three columns of its row.
            PositiveButton = new CustomDrawButton(
                    this,
                    positiveButtonText,
                    null,
                    -1, // за такое лучше не ставить автоактивацию
                    true
                )
                {
                    Packing = { X = 0, Y = 4, Width = 3 },
                    Theme = ButtonThemeMainAction.Instance,
                }
                .OnPressed(PositivePressedInternal);

            // Null themes fall back to the defaults, so every button gets a non-null Theme.
            if (buttonTheme == null)
            {
                buttonTheme = ButtonTheme.Default;
            }

            if (subActionButtonTheme == null)
            {
                subActionButtonTheme = ButtonThemeDarkSubAction.Instance;
            }

            _buttons = new List<CustomDrawButton>
            {
                new CustomDrawButton(this, "7", null, -1, true)
                    {
                        // Y is left at its default for the top 7-8-9 row.
                        Packing = { X = 0 },
                        Theme = buttonTheme,
                    }
                    .OnPressed(OnButton7Pressed),
                new CustomDrawButton(this, "8", null, -1, true)
                    {
                        Packing = { X = 1 },
                        Theme = buttonTheme,
                    }
                    .OnPressed(OnButton8Pressed),
                new CustomDrawButton(this, "9", null, -1, true)
                    {
                        Packing = { X = 2 },
                        Theme = buttonTheme,
                    }
                    .OnPressed(OnButton9Pressed),

                new CustomDrawButton(this, "4", null, -1, true)
                    {
                        Packing = { X = 0, Y = 1 },
                        Theme = buttonTheme,
                    }
                    .OnPressed(OnButton4Pressed),
                new CustomDrawButton(this, "5", null, -1, true)
                    {
                        Packing = { X = 1, Y = 1 },
                        Theme = buttonTheme,
                    }
                    .OnPressed(OnButton5Pressed),
                new CustomDrawButton(this, "6", null, -1, true)
                    {
                        Packing = { X = 2, Y = 1 },
                        Theme = buttonTheme,
                    }
                    .OnPressed(OnButton6Pressed),

                new CustomDrawButton(this, "1", null, -1, true)
                    {
                        Packing = { X = 0, Y = 2 },
                        Theme = buttonTheme,
                    }
                    .OnPressed(OnButton1Pressed),
                new CustomDrawButton(this, "2", null, -1, true)
                    {
                        Packing = { X = 1, Y = 2 },
                        Theme = buttonTheme,
                    }
                    .OnPressed(OnButton2Pressed),
                new CustomDrawButton(this, "3", null, -1, true)
                    {
                        Packing = { X = 2, Y = 2 },
                        Theme = buttonTheme,
                    }
                    .OnPressed(OnButton3Pressed),

                new CustomDrawButton(this, null, clearImage ?? ImageResources.Clear, -1, true)
                    {
                        Packing = { X = 0, Y = 3 },
                        Theme = subActionButtonTheme,
                    }
                    .OnPressed(OnButtonClearPressed),
                new CustomDrawButton(this, "0", null, -1, true)
                    {
                        Packing = { X = 1, Y = 3 },
                        Theme = buttonTheme,
                    }
                    .OnPressed(a => { OnButtonPressed("0"); }),
                new CustomDrawButton(this, null, backImage ?? ImageResources.Back, -1, true)
                    {
                        Packing = { X = 2, Y = 3 },
                        Theme = subActionButtonTheme,
                    }
                    .OnPressed(OnButtonBackPressed),

                PositiveButton
            };

            // Without negative text the pad ends here with five rows, and NegativeButton stays
            // null; every later use of it is null-checked.
            if (string.IsNullOrWhiteSpace(negativeButtonText))
            {
                return;
            }

            // The negative button takes row 4, so the positive one moves down to row 5, giving six
            // rows.
            PositiveButton.Packing.Y = 5;

            // autoNegativeAfterSeconds (default -1) is passed as this button's auto-press delay,
            // the one that RestartAutoPress restarts.
            NegativeButton = new CustomDrawButton(
                    this,
                    negativeButtonText,
                    null,
                    autoNegativeAfterSeconds, // Close лучше закрывать автоматически
                    true
                )
                {
                    Packing = { X = 0, Y = 4, Width = 3 },
                    Theme = subActionButtonTheme,
                }
                .OnPressed(NegativePressedInternal);

            _buttons.Add(NegativeButton);
        }

        public CustomDrawButton PositiveButton { get; }

        public CustomDrawButton NegativeButton { get; }

        public TextEntry Entry
        {
            get => _entry;
            set => _entry = value;
        }

        /// <summary>
        /// While set, hides the negative button and stops the clear key from cancelling; layout is
        /// requeued, but the row count stays six because the positive button still sits in row 5,
        /// leaving row 4 empty.
        /// </summary>
        public bool CloseDisabled
        {
            get => _closeDisabled;
            set
            {
                if (_closeDisabled == value)
                {
                    return;
                }

                _closeDisabled = value;

                if (NegativeButton != null)
                {
                    NegativeButton.Visible = !value;
                }

                QueueRecalculateWindowSizes();
            }
        }

        /// <summary>
        /// Visibility is tracked in _visible rather than in the base, and each change is pushed to
        /// every button.
        /// </summary>
        public override bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value)
                {
                    return;
                }

                _visible = value;

                // Child visibility is set after the notification; hiding also hides NegativeButton
                // explicitly, and showing restarts its countdown unless closing is disabled.
                OnVisibilityChanged(_visible);

                foreach (var button in _buttons)
                {
                    // The negative button stays hidden while CloseDisabled is set.
                    button.Visible = _visible && !(_closeDisabled && button == NegativeButton);
                }

                if (NegativeButton != null)
                {
                    if (_visible && !_closeDisabled)
                    {
                        NegativeButton.RestartAutoPress();
                    }
                    else
                    {
                        NegativeButton.Visible = false;
                    }
                }

                QueueDrawIdle();
            }
        }

        /// <summary>
        /// Sensitivity is applied to the container and copied to every button, so all keys enable
        /// or disable together.
        /// </summary>
        public override bool Sensitive
        {
            get => base.Sensitive;
            set
            {
                base.Sensitive = value;

                _buttons.ForEach(a => a.Sensitive = value);
            }
        }

        /// <summary>
        /// Clear key: when the entry has text, it empties the entry and restarts the countdown;
        /// when the entry is empty or absent, it acts as cancel and raises NegativePressed unless
        /// CloseDisabled is set.
        /// </summary>
        private void OnButtonClearPressed(CustomDrawButton b)
        {
            if (!string.IsNullOrEmpty(_entry?.Text))
            {
                _entry.Text = string.Empty;
                NegativeButton?.RestartAutoPress();
                return;
            }

            if (CloseDisabled)
            {
                return;
            }

            NegativePressed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Backspace drops the last character, e.g. "123" becomes "12"; an empty entry is left
        /// alone, but the countdown still restarts.
        /// </summary>
        private void OnButtonBackPressed(CustomDrawButton b)
        {
            if (!string.IsNullOrEmpty(_entry?.Text))
            {
                _entry.Text = _entry.Text.Substring(0, _entry.Text.Length - 1);
            }

            NegativeButton?.RestartAutoPress();
        }

        /// <summary>
        /// Appends a digit only when an entry with non-null Text is attached, e.g. "12" plus "0"
        /// gives "120"; the countdown restarts either way.
        /// </summary>
        private void OnButtonPressed(string value)
        {
            if (_entry?.Text != null)
            {
                _entry.Text += value;
            }

            NegativeButton?.RestartAutoPress();
        }

        /// <summary>
        /// Sizes a grid from the visible buttons' largest Packing X and Y, with 10-pixel gaps
        /// between cells.
        /// </summary>
        protected override void RecalculateWindowSizes(CustomDrawContext context)
        {
            // The request flag is cleared before the empty checks, so returning early still ends
            // this request.
            recalculateWindowSizesRequested = false;

            var area = Allocation;

            if (area == RectangleD.Empty)
            {
                return;
            }

            // Only visible buttons decide the grid size, so hiding every button in the last row or
            // column shrinks the grid.
            var buttons = _buttons.Where(a => a.Visible).ToList();

            if (buttons.Count == 0)
            {
                return;
            }

            var cols = buttons.Max(a => a.Packing.X) + 1;
            var rows = buttons.Max(a => a.Packing.Y) + 1;

            // Example: a width of 320 with 3 columns gives (320 - 2*10) / 3 = 100 per cell.
            var buttonWidth = (area.Width - (cols - 1) * 10) / cols;
            var buttonHeight = (area.Height - (rows - 1) * 10) / rows;

            // Every button gets a rectangle, hidden ones included. Continuing the example, X = 2
            // lands at area.X + 200 + 20 = 220, and a Width 3 span measures 3*100 + 2*10 = 320,
            // the full width.
            foreach (var button in _buttons)
            {
                button.Allocation = new RectangleD
                {
                    X = area.X
                        + button.Packing.X * buttonWidth
                        + (button.Packing.X > 0 ? button.Packing.X * 10 : 0),
                    Y = area.Y
                        + button.Packing.Y * buttonHeight
                        + (button.Packing.Y > 0 ? button.Packing.Y * 10 : 0),
                    Width = button.Packing.Width * buttonWidth + (button.Packing.Width > 1
                        ? (button.Packing.Width - 1) * 10
                        : 0),
                    Height = button.Packing.Height * buttonHeight + (button.Packing.Height > 1
                        ? (button.Packing.Height - 1) * 10
                        : 0)
                };
            }
        }

        /// <summary>
        /// Lays out on the first draw after a request, then draws the buttons in list order.
        /// </summary>
        public override void OnDraw(CustomDrawContext context)
        {
            if (!Visible)
            {
                return;
            }

            if (recalculateWindowSizesRequested)
            {
                RecalculateWindowSizes(context);
            }

            foreach (var button in _buttons)
            {
                button.OnDraw(context);
            }
        }

        /// <summary>
        /// Restarts the negative button's countdown from outside; does nothing when there is no
        /// negative button.
        /// </summary>
        public void RestartAutoClose()
        {
            NegativeButton?.RestartAutoPress();
        }

        private void PositivePressedInternal(CustomDrawButton b)
        {
            PositivePressed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The per-digit handlers all forward to OnButtonPressed; the 0 key uses an inline lambda
        /// instead.
        /// </summary>
        private void OnButton7Pressed(CustomDrawButton b)
        {
            OnButtonPressed("7");
        }

        private void OnButton8Pressed(CustomDrawButton b)
        {
            OnButtonPressed("8");
        }

        private void OnButton9Pressed(CustomDrawButton b)
        {
            OnButtonPressed("9");
        }

        private void OnButton4Pressed(CustomDrawButton b)
        {
            OnButtonPressed("4");
        }

        private void OnButton5Pressed(CustomDrawButton b)
        {
            OnButtonPressed("5");
        }

        private void OnButton6Pressed(CustomDrawButton b)
        {
            OnButtonPressed("6");
        }

        private void OnButton1Pressed(CustomDrawButton b)
        {
            OnButtonPressed("1");
        }

        private void OnButton2Pressed(CustomDrawButton b)
        {
            OnButtonPressed("2");
        }

        private void OnButton3Pressed(CustomDrawButton b)
        {
            OnButtonPressed("3");
        }

        private void NegativePressedInternal(CustomDrawButton b)
        {
            NegativePressed?.Invoke(this, EventArgs.Empty);
        }
    }
}
