/*
 * Base class for elements drawn inside either a LayoutBase or a CustomDrawableContainer, which
 * both act as the parent. The constructor subscribes the element to the parent's pointer, button,
 * unrealize and hide events and may add it to the parent's Drawables list; Dispose undoes both.
 * Redraw, resize and cursor requests are passed up to whichever parent is set, so only one of the
 * two parent fields is ever non-null. Subclasses implement OnDraw and override the empty event
 * hooks. Layout data is held in Allocation, a lazily computed events rectangle and minimal size
 * values, with a flag marking that sizes must be recalculated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Gdk;
using GLib;
using Gtk;
using Warehouse.Business.Geometry;
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw
{
    public abstract class CustomDrawable : IDisposable
    {
        protected readonly LayoutBase parentLayoutBase;
        protected readonly CustomDrawableContainer parentContainer;

        /// <summary>
        /// Starts true so a size recalculation is pending from construction; Allocation changes and
        /// QueueRecalculateWindowSizes set it again.
        /// </summary>
        protected bool recalculateWindowSizesRequested = true;

        private bool visible = true;
        private bool sensitive = true;

        private static readonly Dictionary<Type, ColorD> debugColorTable = new Dictionary<Type, ColorD>();

        RectangleD allocation;
        RectangleD eventsAllocation;
        RectangleD originalAllocation;
        int minimalWidth;
        int minimalHeight;
        protected SizeI minimalSize = SizeI.Empty;
        object tag;
        protected double? minimalSizeWidth;
        PackingOptions packing = new PackingOptions();

        /// <summary>
        /// A LayoutBase parent is tried first, then a CustomDrawableContainer; a null parent throws
        /// ArgumentNullException and any other type throws ArgumentException.
        /// </summary>
        protected CustomDrawable(object parent, bool addToParent = true)
        {
            this.parentLayoutBase = parent as LayoutBase;
            if (parentLayoutBase != null)
            {
                this.parentLayoutBase.MotionNotifyEvent += OnMotionNotifyEvent;
                this.parentLayoutBase.ButtonPressEvent += OnButtonPressEvent;
                this.parentLayoutBase.ButtonReleaseEvent += OnButtonReleaseEvent;
                this.parentLayoutBase.Unrealized += OnUnrealized;
                this.parentLayoutBase.Hidden += OnHidden;
                if (addToParent)
                {
                    // Of LayoutBase parents, only an EmptyLayout gets the element added to
                    // Drawables; other layouts still deliver events to it.
                    var emptyLayout = parent as EmptyLayout;
                    if (emptyLayout != null)
                    {
                        emptyLayout.Drawables.Add(this);
                        emptyLayout.QueueRecalculateWindowSizes();
                    }
                }
            }
            else
            {
                this.parentContainer = parent as CustomDrawableContainer;
                if (parentContainer != null)
                {
                    this.parentContainer.MotionNotifyEvent += OnMotionNotifyEvent;
                    this.parentContainer.ButtonPressEvent += OnButtonPressEvent;
                    this.parentContainer.ButtonReleaseEvent += OnButtonReleaseEvent;
                    this.parentContainer.Unrealized += OnUnrealized;
                    this.parentContainer.Hidden += OnHidden;
                    if (addToParent)
                    {
                        parentContainer.Drawables.Add(this);
                        parentContainer.QueueRecalculateWindowSizes();
                    }
                }
                else if (parent == null)
                {
                    throw new ArgumentNullException("parent");
                }
                else
                {
                    throw new ArgumentException("parent must be LayoutBase or CustomDrawableContainer.");
                }
            }
        }

        public virtual bool Visible
        {
            get { return this.visible; }
            set
            {
                if (this.visible == value)
                    return;
                this.visible = value;
                // The parent is told about the change before the redraw is queued, so it can
                // recalculate sizes first.
                OnVisibilityChanged(visible);
                QueueDrawIdle();
            }
        }

        public virtual bool Sensitive
        {
            get { return this.sensitive; }
            set
            {
                if (this.sensitive == value)
                    return;
                this.sensitive = value;
                QueueDrawIdle();
            }
        }

        /// <summary>
        /// True when the parent is a container, since a null DialogVisible is not true, or when the
        /// parent layout shows no dialog.
        /// </summary>
        protected virtual bool EventsAllowed => parentLayoutBase?.DialogVisible != true;

        public RectangleD Allocation
        {
            get { return this.allocation; }
            set
            {
                // Setting an equal rectangle does nothing, so no recalculation is queued.
                if (this.allocation == value)
                    return;

                allocation = value;
                // Empty marks the events rectangle as stale, so EventsAllocation rebuilds it on
                // the next read.
                eventsAllocation = RectangleD.Empty;
                QueueRecalculateWindowSizes();
            }
        }

        public RectangleD EventsAllocation
        {
            get
            {
                // Converts the allocation into coordinates relative to the top LayoutBase: an
                // allocation at (120, 50) inside a top layout at (100, 20) gives (20, 30). Without
                // a top layout the allocation is used unchanged.
                if (this.eventsAllocation == RectangleD.Empty)
                {
                    this.eventsAllocation = this.allocation;
                    var allocation = this.TopLayoutBase?.Allocation;
                    if (allocation != null)
                        this.eventsAllocation.Offset(-allocation.Value.X, -allocation.Value.Y);
                }

                return this.eventsAllocation;
            }
        }

        /// <summary>
        /// Первоначальные размеры. Не изменяются при контроле совпадения новых и старых.
        /// </summary>
        public RectangleD OriginalAllocation
        {
            get
            {
                // The first read after the value is Empty copies the current allocation; later
                // Allocation changes do not touch it until it is set or cleared again.
                if (originalAllocation == RectangleD.Empty)
                    originalAllocation = allocation;

                return originalAllocation;
            }
            set { originalAllocation = value; }
        }

        public int MinimalWidth
        {
            get { return minimalWidth; }
            set { minimalWidth = value; }
        }

        public int MinimalHeight
        {
            get { return minimalHeight; }
            set { minimalHeight = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public PackingOptions Packing
        {
            get { return packing; }
            set { packing = value; }
        }

        public CustomDrawableContainer ParentContainer => parentContainer;

        /// <summary>
        /// A container supplies its own top layout, so the lookup climbs through any depth of
        /// nested containers.
        /// </summary>
        public LayoutBase TopLayoutBase => parentLayoutBase ?? parentContainer?.TopLayoutBase;

        public Widget TopWidget => parentLayoutBase?.GetTopWidget() ?? parentContainer?.TopWidget;

        public abstract void OnDraw(CustomDrawContext context);

        /// <summary>
        /// The given width is kept in minimalSizeWidth for subclasses; the base result ignores it
        /// and only applies the MinimalWidth and MinimalHeight floors.
        /// </summary>
        public virtual SizeI GetMinimalSize(CustomDrawContext context, double? width = null)
        {
            this.minimalSizeWidth = width;
            return GetEnsuredMinimalSize();
        }

        /// <summary>
        /// Always marks this element; the parent is marked only when asked, a container taking
        /// priority and a LayoutBase counting only if it is an EmptyLayout.
        /// </summary>
        protected void QueueRecalculateWindowSizes(bool recalculateParentToo = false)
        {
            recalculateWindowSizesRequested = true;
            if (!recalculateParentToo)
                return;

            if (parentContainer != null)
            {
                parentContainer.QueueRecalculateWindowSizes();
                return;
            }

            var emptyLayout = parentLayoutBase as EmptyLayout;
            if (emptyLayout != null)
            {
                emptyLayout.QueueRecalculateWindowSizes();
            }
        }

        protected virtual void RecalculateWindowSizes(CustomDrawContext context)
        {
        }

        /// <summary>
        /// Calls to this method are removed from non-DEBUG builds by the Conditional attribute.
        /// </summary>
        [Conditional("DEBUG")]
        protected void DrawDesignBorders(CustomDrawContext context)
        {
        }

        protected virtual void OnVisibilityChanged(bool visible)
        {
            var emptyLayout = parentLayoutBase as EmptyLayout;
            if (emptyLayout != null)
            {
                emptyLayout.QueueResizeIdle();
                emptyLayout.QueueRecalculateWindowSizes();
            }
            else if (parentContainer != null)
            {
                parentContainer.QueueRecalculateWindowSizes();
            }
        }

        /// <summary>
        /// ConnectBefore makes GTK# run these handlers before the signal's default handler.
        /// </summary>
        [ConnectBefore]
        protected virtual void OnHidden(object sender, EventArgs e)
        {
        }

        [ConnectBefore]
        protected virtual void OnUnrealized(object sender, EventArgs e)
        {
        }

        protected virtual void OnButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
        }

        protected virtual void OnButtonPressEvent(object o, ButtonPressEventArgs args)
        {
        }

        protected virtual void OnMotionNotifyEvent(object o, MotionNotifyEventArgs args)
        {
        }

        protected void QueueDrawIdle()
        {
            if (parentLayoutBase != null)
            {
                parentLayoutBase.QueueDrawIdle();
            }
            else
            {
                parentContainer?.QueueDrawIdle();
            }
        }

        /// <summary>
        /// The callback returns false, so the GLib timeout fires once and then removes itself.
        /// </summary>
        protected void QueueDrawIdle(int msDelay)
        {
            GLib.Timeout.Add((uint) msDelay, () =>
            {
                QueueDrawIdle();
                return false;
            });
        }

        protected void QueueDraw()
        {
            if (parentLayoutBase != null)
            {
                parentLayoutBase.QueueDraw();
            }
            else
            {
                parentContainer?.QueueDraw();
            }
        }

        /// <summary>
        /// A LayoutBase parent has its GdkWindow cursor set directly; a container passes the
        /// request on to its own parent.
        /// </summary>
        protected void SetCursor(Cursor cursor)
        {
            if (parentLayoutBase != null)
            {
                parentLayoutBase.GdkWindow.Cursor = cursor;
            }
            else if (parentContainer != null)
            {
                parentContainer.SetCursor(cursor);
            }
        }

        /// <summary>
        /// Raises the cached minimalSize to the MinimalWidth and MinimalHeight floors and stores
        /// the result; a floor of 0 or less leaves that side as it is. For example 80x20 with
        /// MinimalWidth 100 and MinimalHeight 0 becomes 100x20.
        /// </summary>
        protected SizeI GetEnsuredMinimalSize()
        {
            if (MinimalWidth > 0 && MinimalWidth > minimalSize.Width)
            {
                minimalSize.Width = MinimalWidth;
            }

            if (MinimalHeight > 0 && MinimalHeight > minimalSize.Height)
            {
                minimalSize.Height = MinimalHeight;
            }

            return minimalSize;
        }

        /// <summary>
        /// Unsubscribes the same five handlers the constructor added and removes the element from
        /// the parent's Drawables, so the parent stops sending events to it or listing it.
        /// </summary>
        public virtual void Dispose()
        {
            if (parentLayoutBase != null)
            {
                parentLayoutBase.MotionNotifyEvent -= OnMotionNotifyEvent;
                parentLayoutBase.ButtonPressEvent -= OnButtonPressEvent;
                parentLayoutBase.ButtonReleaseEvent -= OnButtonReleaseEvent;
                parentLayoutBase.Unrealized -= OnUnrealized;
                parentLayoutBase.Hidden -= OnHidden;
                var emptyLayout = parentLayoutBase as EmptyLayout;
                if (emptyLayout != null)
                {
                    emptyLayout.Drawables.Remove(this);
                }
            }

            if (parentContainer != null)
            {
                parentContainer.MotionNotifyEvent -= OnMotionNotifyEvent;
                parentContainer.ButtonPressEvent -= OnButtonPressEvent;
                parentContainer.ButtonReleaseEvent -= OnButtonReleaseEvent;
                parentContainer.Unrealized -= OnUnrealized;
                parentContainer.Hidden -= OnHidden;
                parentContainer.Drawables.Remove(this);
            }
        }
    }
}
