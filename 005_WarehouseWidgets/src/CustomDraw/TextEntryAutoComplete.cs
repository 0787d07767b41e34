/*
 * Base for popup windows that show suggestions below a TextEntry and take keys from it. Setting
 * Entry subscribes to the entry's key, focus-in and focus-out events. Keys go to the subclass's
 * HandleKeyPress, focus-in shows the popup when the text is long enough, and focus-out hides it
 * through a 200 ms debouncer. ManualShow opens the popup from a button and signals a second
 * debouncer; while that one runs, a focus-out does not schedule a hide. A static set tracks shown
 * popups, so global Return and Escape handling can reach one of them.
 */
using System.Collections.Generic;
using Gdk;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Key = Gdk.Key;

namespace Warehouse.Widgets.CustomDraw
{
    public abstract class TextEntryAutoComplete : Gtk.Window
    {
        protected bool displayed;
        protected bool forceDisplay;
        /// <summary>
        /// -1 means no row is selected; OnHide resets both row indexes to this value.
        /// </summary>
        protected int selectedRow = -1;
        protected int selectedSubRow = -1;
        protected int minimalSearchLength = 2;
        protected bool inSubGrid;

        protected abstract bool HandleKeyPress(Key evnt, bool fromEntry);
        /// <summary>
        /// Shared by all instances: OnShow adds to it, and OnHide and Dispose remove from it.
        /// </summary>
        protected static readonly HashSet<TextEntryAutoComplete> visibleAutoCompletes = new HashSet<TextEntryAutoComplete>();

        public static bool HasVisibleAutoCompletes => visibleAutoCompletes.Count > 0;

        protected TextEntryAutoComplete()
            : base(Gtk.WindowType.Popup)
        {
            hideDebounceHelper = new GtkDebounceHelper(HideWhenNotRunning, 200);
            onHideDebounce = new GtkDebounceHelper(StopOnHideDebounce, 200);
            Name = "Window";
            BorderWidth = 0;
            AppPaintable = true;
            Events |= EventMask.ButtonPressMask | EventMask.PointerMotionMask;
            // With a single registered window the popup stays non-modal and has no parent;
            // otherwise it is modal and transient for the top window.
            if (ComponentHelper.Windows.Count == 1)
                return;
            Modal = true;
            TransientFor = ComponentHelper.TopWindow;
        }

        public int MinimalSearchLength
        {
            get { return minimalSearchLength; }
            set { minimalSearchLength = value; }
        }

        protected override bool OnKeyPressEvent(EventKey evnt)
        {
            // Keys typed into the popup itself pass fromEntry as false; keys forwarded from the
            // entry pass true.
            return HandleKeyPress(evnt.Key, false);
        }

        protected TextEntry entry;

        public TextEntry Entry
        {
            get { return entry; }
            set
            {
                // Handlers are removed from the old entry before the new one is attached, so a
                // replaced entry no longer drives this popup.
                if (entry != null)
                {
                    entry.KeyPressEvent -= HandleEntryKeyPress;
                    entry.FocusInEvent -= HandleEntryFocusIn;
                    entry.FocusOutEvent -= HandleEntryFocusOut;
                }
                entry = value;
                if (entry != null)
                {
                    entry.KeyPressEvent += HandleEntryKeyPress;
                    entry.FocusInEvent += HandleEntryFocusIn;
                    entry.FocusOutEvent += HandleEntryFocusOut;
                }
            }
        }

        private void HandleEntryKeyPress(object o, KeyPressEventArgs args)
        {
            if (HandleKeyPress(args.Event.Key, true))
                args.RetVal = true;
        }

        private void HandleEntryFocusIn(object o, System.EventArgs args)
        {
            // Below minimalSearchLength characters, focusing the entry shows nothing.
            if (entry.Text.Length >= minimalSearchLength)
            {
                PositionWindow();
                OnShow();
            }
        }

        private void HandleEntryFocusOut(object o, System.EventArgs args)
        {
            // While onHideDebounce reports running after a ManualShow, a focus-out does not
            // schedule a hide.
            if (!onHideDebounce.IsRunning)
                hideDebounceHelper.Signal();
        }

        #region Manual Show/Hide

        Button manualShowButton;
        public Button ManualShowButton
        {
            get { return manualShowButton; }
            set
            {
                if (manualShowButton != null)
                {
                    manualShowButton.Clicked -= HandleManualButtonClicked;
                }

                manualShowButton = value;

                if (manualShowButton != null)
                {
                    manualShowButton.Clicked += HandleManualButtonClicked;
                }
            }
        }

        private void HandleManualButtonClicked(object o, System.EventArgs args)
        {
            ManualShow();
        }

        public static void OnReturnPressed()
        {
            // HashSet order is unspecified, so with several popups shown any one of them may get
            // the key; with none, Current stays null and nothing is called.
            var enumerator = visibleAutoCompletes.GetEnumerator();
            enumerator.MoveNext();
            enumerator.Current?.HandleKeyPress(Key.Return, false);
        }

        public static void OnEscapePressed()
        {
            var enumerator = visibleAutoCompletes.GetEnumerator();
            enumerator.MoveNext();
            enumerator.Current?.HandleKeyPress(Key.Escape, false);
        }

        protected void PositionWindow()
        {
            var alloc = entry.Allocation;
            // The entry's allocation is relative to its top layout's window; adding that window's
            // screen origin places the popup at the entry's bottom-left corner on screen.
            entry.TopLayoutBase.GdkWindow.GetOrigin(out var x, out var y);
            Move((int)alloc.X + x, (int)alloc.Bottom + y);
        }

        protected void OnShow()
        {
            Show();
            visibleAutoCompletes.Add(this);
            QueueDraw();
            // Squares the entry's bottom corners, so the field joins the popup below it.
            if (entry != null)
                entry.BgCorners = CairoCorners.TopLeft | CairoCorners.TopRight;
        }

        protected void OnHide()
        {
            Hide();
            // Clears the selection, so the next show starts with no row chosen.
            selectedRow = -1;
            inSubGrid = false;
            selectedSubRow = -1;
            displayed = false;
            visibleAutoCompletes.Remove(this);
            if (entry != null)
                entry.BgCorners = CairoCorners.TopLeft | CairoCorners.TopRight | CairoCorners.BottomLeft | CairoCorners.BottomRight;
        }

        protected void ManualShow()
        {
            // Starts the guard debouncer and cancels any pending hide, so the focus-out caused by
            // clicking the button doesn't close the popup just opened.
            onHideDebounce.Signal();
            hideDebounceHelper.Stop();
            PositionWindow();
            forceDisplay = true;
            OnShow();
        }

        protected void ManualHide()
        {
            forceDisplay = false;
            OnHide();
        }

        #endregion
        #region Hide Debouncer

        public override void Dispose()
        {
            // Removal from the static set keeps OnReturnPressed and OnEscapePressed from reaching
            // a disposed popup.
            visibleAutoCompletes.Remove(this);
            hideDebounceHelper.Dispose();
            hideDebounceHelper = null;
            onHideDebounce.Dispose();
            onHideDebounce = null;
            base.Dispose();
        }

        DebounceHelper hideDebounceHelper;
        DebounceHelper onHideDebounce;
        private void HideWhenNotRunning()
        {
            // A scheduled hide is skipped if a manual show is still within its guard period.
            if (!onHideDebounce.IsRunning)
                OnHide();
        }
        private void StopOnHideDebounce()
        {
            // When the guard debouncer fires, it also cancels any hide still pending.
            hideDebounceHelper.Stop();
        }

        #endregion
    }
}
