using System;
using Gtk;
using Warehouse.Business.Geometry;
using Warehouse.Component.WorkBook;

namespace Warehouse.Widgets.CustomDraw
{
    /// <summary>
    /// A page of a CustomDrawBook with lifecycle events. The book or its owner is expected to call
    /// the On* methods.
    /// </summary>
    public class CustomDrawBookPage : CustomDrawableContainer
    {
        private readonly string pageTitle;
        public CustomDrawBookPage(object parentDrawable, string pageTitle = null, Action<RectangleD,
            CustomDrawableContainer, CustomDrawContext> onChildrenArrange = null) : base(parentDrawable, onChildrenArrange)
        {            
            this.pageTitle = pageTitle;
        }
        public string PageTitle => pageTitle;
        private KeyPressEventHandler outerKeyPressed;
        public event KeyPressEventHandler OuterKeyPressed
        {
            add { outerKeyPressed += value; } remove { outerKeyPressed -= value; }
        }
        /// <summary>
        /// Passes on key presses that the page's outer host received.
        /// </summary>
        public void OnOuterKeyPress(object o, KeyPressEventArgs args)
        {
            outerKeyPressed?.Invoke(o, args);
        }
        /// <summary>
        /// Subclasses may veto the close through OnPageCloseRequested. PageClose is raised only
        /// when the close is not cancelled.
        /// </summary>
        public bool RequestPageClose()
        {
            var args = new WorkBookPageCloseArgs();
            OnPageCloseRequested(this, args);
            var result = !args.Canceled;
            if (result) { OnPageClose(); }
            return result;
        }
        /// <summary>
        /// Does nothing by default. Overrides set args.Canceled to keep the page open.
        /// </summary>
        protected virtual void OnPageCloseRequested(object sender, WorkBookPageCloseArgs args)
        {
        }
        private EventHandler pageClose;
        /// <summary>
        /// This event will be raised only if the 'RequestPageClose' method returns True.
        /// </summary>
        public event EventHandler PageClose
        {
            add { pageClose += value; } remove { pageClose -= value; }
        }
        protected void OnPageClose()
        {
            // Handlers receive null event args, not EventArgs.Empty.
            pageClose?.Invoke(this, null);
        }
        private EventHandler pageAdded;
        /// <summary>
        /// This event is raised when the page is added to the book.
        /// </summary>
        public event EventHandler PageAdded
        {
            add { pageAdded += value; } remove { pageAdded -= value; }
        }
        public void OnPageAdded()
        {
            pageAdded?.Invoke(this, null);
        }
        private EventHandler pageShown;
        /// <summary>
        /// This event is raised when the page is brought to the front in the book.
        /// </summary>
        public event EventHandler PageShown
        {
            add { pageShown += value; } remove { pageShown -= value; }
        }
        public void OnPageShown()
        {
            pageShown?.Invoke(this, null);
        }
        private EventHandler viewModeChanged;
        /// <summary>
        /// This event is raised when a page changes mode (view mode/edit mode etc.)
        /// </summary>
        public event EventHandler ViewModeChanged
        {
            add { viewModeChanged += value; } remove { viewModeChanged -= value; }
        }
        public void OnViewModeChanged()
        {
            viewModeChanged?.Invoke(this, null);
        }
        private CustomDrawButton tabButton;
        public CustomDrawButton TabButton
        {
            get => tabButton;
            set
            {
                tabButton = value;
                if (tabButton != null)
                {
                    // The tab button only takes the page's visibility when it is assigned. Later
                    // visibility changes are not mirrored here.
                    tabButton.Visible = Visible;
                }
            }
        }
    }
}
