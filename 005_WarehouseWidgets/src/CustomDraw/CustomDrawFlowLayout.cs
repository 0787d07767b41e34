/*
 * Shows a set of positioned buttons on a scrollable panel whose size comes from a settings entity,
 * and lets the user drag them to move or resize them. Each entity's pressed, released and
 * property-changed events feed this layout. A press records the entity and pointer start point,
 * motion snaps the new position or size to a grid, and a small release movement counts as a click.
 * Position changes mark the layout dirty until SaveSettings commits every settings object.
 */
namespace Warehouse.Widgets.CustomDraw
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using Business;
    using Business.Entities;
    using Business.Geometry;
    using Component;
    using GLib;
    using Gdk;
    using Gtk;
    using Presentation;

    /// <summary>
    ///     A widget that can display/edit a flow layout of buttons.
    /// </summary>
    public class CustomDrawFlowLayout<T, TEnt> : CustomDrawScrollView
        where T : CustomDrawButton, ICustomDrawLayoutEntity<TEnt>
        where TEnt : EntityBase<TEnt>, new()
    {
        /// <summary>
        /// Entities the layout manages; each one is also added to Drawables so the base view paints
        /// it.
        /// </summary>
        readonly List<T> entities = new List<T>();
        DragMode entityDragMode;
        PressMode entityPressMode;
        Pixbuf backgroundImage;
        ButtonPressEventHandler entityButtonPressed;
        EventHandler buttonReleased;
        /// <summary>
        /// Stored and exposed through AllowLayoutScroll but not read elsewhere in this class.
        /// </summary>
        bool allowLayoutScroll = false;
        TEnt panelSettings;
        
        bool isDirty;
        Cursor regularCursor;
        EventHandler isDirtyChanged;
        /// <summary>
        /// Grid step in pixels for dragged positions and sizes; SnapSize divides by it.
        /// </summary>
        int movementSnap = 10;

        /// <summary>
        /// Screen pointer position when the drag started; motion deltas are measured from it.
        /// </summary>
        Point dragPos;
        Point entityPos;
        Size entitySize;
        /// <summary>
        /// Entity being dragged, set on press when a drag mode is active and cleared on release of
        /// the layout.
        /// </summary>
        T workingEntity;

        /// <summary>
        /// One Fleur cursor shared by all instances, shown while dragging.
        /// </summary>
        static readonly Cursor currentCursor = new Cursor(CursorType.Fleur);

        public CustomDrawFlowLayout(object parent, TEnt layoutSettings)
            : base(parent)
        {
            // Assigning settings calls SetSize with the current size, so with no entities nothing
            // moves but the minimum virtual size is set and IsDirty becomes true.
            PanelSettings = layoutSettings;
            AllowHScroll = true;
        }

        #region events
        public event ButtonPressEventHandler EntityButtonPressed
        {
            add { entityButtonPressed += value; }
            remove { entityButtonPressed -= value; }
        }

        public event EventHandler ButtonReleased
        {
            add { buttonReleased += value; }
            remove { buttonReleased -= value; }
        }
        #endregion

        #region public properties

        public bool AllowLayoutScroll
        {
            get { return allowLayoutScroll; }
            set { allowLayoutScroll = value; }
        }

        public List<T> Entities
        {
            get { return entities; }
        }

        public TEnt PanelSettings
        {
            get { return panelSettings; }
            set
            {
                panelSettings = value;
                if (value != null)
                {
                    // Width and Height must both have values here or Value throws.
                    SetSize(panelSettings.Width.Value, panelSettings.Height.Value);
                }
            }
        }

        public int Width
        {
            // Falls back to 1 when the settings have no width, so the resize bound in
            // OnMotionNotifyEvent stays defined.
            get { return panelSettings.Width ?? 1; }
        }

        public int Height
        {
            get { return panelSettings.Height ?? 1; }
        }

        /// <summary>
        ///     Whether or not changes have been made to the layout but not yet saved.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                // Raises IsDirtyChanged only on a real change, so repeated marks do not spam
                // listeners.
                if (isDirty == value)
                    return;
                isDirty = value;
                if (isDirtyChanged != null)
                    isDirtyChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Cursor to use when no entity is being dragged.
        /// </summary>
        public Cursor RegularCursor
        {
            set
            {
                regularCursor = value;
                // If the window does not exist yet the cursor is only stored and applied on a
                // later release or motion.
                Gdk.Window window = TopWidget?.GdkWindow;
                if (window != null)
                    window.Cursor = value;
            }
        }

        public int MovementSnap
        {
            get { return movementSnap; }
            set { movementSnap = value; }
        }

        public event EventHandler IsDirtyChanged
        {
            add { isDirtyChanged += value; }
            remove { isDirtyChanged -= value; }
        }
        #endregion

        #region overrides
        protected override void RecalculateWindowSizes(CustomDrawContext context)
        {
            // Clears the base class request flag first so another request during this pass is not
            // lost.
            recalculateWindowSizesRequested = false;
            RectangleD vArea = Allocation;
            if (vArea == RectangleD.Empty)
                return;

            foreach (T entity in entities)
            {
                // Entity coordinates are relative to the panel, so they are offset by the layout's
                // own allocation origin.
                entity.Allocation = new RectangleD
                {
                    X = vArea.X + entity.X,
                    Y = vArea.Y + entity.Y,
                    Width = entity.Width,
                    Height = entity.Height
                };
            }
        }

        public override void OnDraw(CustomDrawContext context)
        {
            if (!Visible)
                return;

            if (backgroundImage != null)
            {
                var vArea = Allocation;
                // Clips to the layout area; the pixbuf is placed at the context origin, not at the
                // allocation corner.
                context.Rectangle(vArea);
                context.Clip();
                context.SetSourcePixbuf(backgroundImage, 0, 0);
                context.Paint();
                context.ResetClip();
            }

            base.OnDraw(context);
        }
        #endregion

        #region public methods
        public void SetSize(int w, int h)
        {
            // Shrinking: shift every button left and up by the largest overflow past the new edge.
            // Example: w 300, a button at X 250 with width 80 overflows by 30; if the smallest X
            // is 50, all buttons move 30 left.
            if ((panelSettings.Width > w) || (panelSettings.Height > h))
            {
                int negX = 0;
                int negY = 0;
                int minX = Int32.MaxValue;
                int minY = Int32.MaxValue;
                foreach (var entity in entities)
                {
                    var bs = entity.ButtonSettings;
                    if ((bs.X + bs.Width) > w)
                    {
                        negX = Math.Max(negX, (bs.X.Value + bs.Width.Value) - w);
                    }
                    if ((bs.Y + bs.Height) > h)
                    {
                        negY = Math.Max(negY, (bs.Y.Value + bs.Height.Value) - h);
                    }
                    minX = Math.Min(minX, (bs.X.Value));
                    minY = Math.Min(minY, (bs.Y.Value));

                }
                // If the needed shift is larger than the smallest coordinate some button would go
                // negative, so the resize is refused and nothing changes.
                if ((negX > minX) || (negY > minY))
                    return;

                if ((negX > 0) || (negY > 0))
                {
                    // move all buttons back so that they fit in the smaller size
                    foreach (var entity in entities)
                    {
                        MoveEntity(entity, (entity.ButtonSettings.X - negX).Value, (entity.ButtonSettings.Y - negY).Value);
                    }
                }
            }

            // if growing, we want to center the existing buttons
            {
                int x = 0, y = 0;
                // Growing adds half the extra space to every button. Example: width 400 to 600
                // moves each button 100 right; height still runs if only width shrank.
                if (panelSettings.Width < w)
                    x = (w - panelSettings.Width.Value) / 2;
                if (panelSettings.Height < h)
                    y = (h - panelSettings.Height.Value) / 2;

                foreach (var entity in entities)
                {
                    MoveEntity(entity, (entity.ButtonSettings.X + x).Value, (entity.ButtonSettings.Y + y).Value);
                }
            }
            panelSettings.Width = w;
            panelSettings.Height = h;

            // The new panel size becomes the scroll view's minimum virtual size.
            MinVirtualWidth = w;
            MinVirtualHeight = h;
            IsDirty = true;
        }

        public void SetBackground(Gtk.Image image)
        {
            // Frees the previous pixbuf before taking the new image's pixbuf; a null image clears
            // the background.
            backgroundImage?.Dispose();
            backgroundImage = image?.Pixbuf;
            QueueDrawIdle();
        }

        public void AddEntity(T entity, int xPos, int yPos)
        {
            // Handlers are attached on every call; only the list and Drawables are guarded against
            // duplicates.
            entity.Pressed += OnButtonPress;
            entity.Released += OnButtonRelease;
            entity.PropertyChanged += OnPropertyChanged;
            entity.ButtonSettings.X = xPos;
            entity.ButtonSettings.Y = yPos;
            // The current press mode is applied to new entities.
            entity.SetPressMode(entityPressMode);
            if (!entities.Contains(entity))
                entities.Add(entity);
            if (!Drawables.Contains(entity))
                Drawables.Add(entity);
            QueueRecalculateWindowSizes(false);
            QueueDrawIdle();
        }

        public void RemoveEntity(T entity)
        {
            // Detaches the handlers attached in AddEntity so the removed entity no longer drives
            // this layout.
            Drawables.Remove(entity);
            entities.Remove(entity);
            entity.Pressed -= OnButtonPress;
            entity.Released -= OnButtonRelease;
            entity.PropertyChanged -= OnPropertyChanged;
            QueueDrawIdle();
        }

        public void MoveEntity(T entity, int xPos, int yPos)
        {
            // Entities not added through AddEntity are ignored.
            if (!entities.Contains(entity))
                return;

            entity.ButtonSettings.X = xPos;
            entity.ButtonSettings.Y = yPos;
            // The settings must derive from XmlEntityBase<TEnt>, otherwise the cast throws. If the
            // assignment left them not dirty, nothing is marked or redrawn.
            if (!((XmlEntityBase<TEnt>) (object) entity.ButtonSettings).IsDirty)
                return;
            IsDirty = true;
            QueueRecalculateWindowSizes(false);
            QueueDrawIdle();
        }

        public void SetActionImage(Assembly imgAsm, string imgResource)
        {
            foreach (var entity in entities)
            {
                // A separate image is loaded for each entity; a null assembly or empty resource
                // name clears the image.
                Gtk.Image img = null;
                if (imgAsm != null && !string.IsNullOrEmpty(imgResource))
                {
                    img = ComponentHelper.LoadImage(imgAsm, imgResource);
                }
                entity.SetActionImage(img);
            }
            QueueDrawIdle();
        }

        public void SetEntityImage(Assembly imgAsm, string imgResource)
        {
            foreach (var entity in entities)
            {
                Gtk.Image img = null;
                if (imgAsm != null && !string.IsNullOrEmpty(imgResource))
                {
                    img = ComponentHelper.LoadImage(imgAsm, imgResource);
                }
                entity.SetEntityImage(img);
            }
            QueueDrawIdle();
        }

        /// <summary>
        /// Applied to current entities only; AddEntity does not set the drag mode on later
        /// entities.
        /// </summary>
        public void SetEntityDragMode(DragMode value)
        {
            if (entityDragMode == value)
                return;

            entityDragMode = value;
            foreach (var entity in entities)
                entity.SetDragMode(value);
        }

        public void SetEntityPressMode(PressMode value)
        {
            if (entityPressMode == value)
                return;
            entityPressMode = value;
            foreach (var entity in entities)
                entity.SetPressMode(value);
        }

        public void SaveSettings()
        {
            // Commits each button's settings and then the panel's before clearing IsDirty.
            foreach (var entity in entities)
                ((XmlEntityBase<TEnt>) (object) entity.ButtonSettings).CommitChanges();
            ((XmlEntityBase<TEnt>) (object) panelSettings).CommitChanges();
            IsDirty = false;
        }
        #endregion

        #region overrides

        protected override void OnButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            base.OnButtonReleaseEvent(o, args);
            // Ends any drag and restores the regular cursor, even if no drag was active.
            workingEntity = null;
            TopWidget.GdkWindow.Cursor = regularCursor;
        }

        protected override void OnMotionNotifyEvent(object o, MotionNotifyEventArgs args)
        {
            // Uses screen pointer coordinates, matching dragPos recorded on press.
            Display.Default.GetPointer(out int currentX, out int currentY);
            int diffX = currentX - dragPos.X;
            int diffY = currentY - dragPos.Y;
            // Only acts while the primary button is held; otherwise it just restores the cursor.
            if ((args.Event.State & ModifierType.Button1Mask) == ModifierType.Button1Mask)
            {
                if (workingEntity != null)
                {
                    switch (entityDragMode)
                    {
                        case DragMode.Move:
                            {
                                // The new position stays in 0 to panel size minus entity size.
                                // Example: start X 40, pointer moved 27, snap 10 gives 67, which
                                // snaps to 70.
                                int nextX = SnapSize(entityPos.X + diffX, 0, (int) (panelSettings.Width.Value - workingEntity.Allocation.Width), movementSnap);
                                int nextY = SnapSize(entityPos.Y + diffY, 0, (int) (panelSettings.Height.Value - workingEntity.Allocation.Height), movementSnap);
                                MoveEntity(workingEntity, nextX, nextY);
                            }
                            break;
                        case DragMode.Resize:
                            // Width stays between 10 and the space left to the panel's right edge,
                            // snapped to the grid.
                            workingEntity.AbsoluteWidth = SnapSize(entitySize.Width + diffX, 10, Width - workingEntity.X, movementSnap);
                            workingEntity.AbsoluteHeight = SnapSize(entitySize.Height + diffY, 10, Height - workingEntity.Y, movementSnap);
                            break;
                    }
                }
                else
                {
                    // With no entity being dragged, the motion is handled by the base view.
                    base.OnMotionNotifyEvent(o, args);
                }
            }
            else
            {
                TopWidget.GdkWindow.Cursor = regularCursor;
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Rounds value to the nearer snap step in range. Example: value 37, snap 10, range 0 to
        /// 200: min 30, max 40, remainder 7 exceeds 5, so 40; value 34 gives 30. When maximum caps
        /// the step, diff shrinks and the result is the cap.
        /// </summary>
        static int SnapSize(int value, int minimum, int maximum, int snap)
        {
            int frac = (value / snap) * snap;
            int min = Math.Max(frac, minimum);
            int max = Math.Min(min + snap, maximum);
            int diff = max - min;
            int remainder = value % snap;
            if (diff / 2 < remainder)
                return max;
            // Ties and remainders at or below half the step round down.
            return min;
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Handles an entity's press: with a drag mode it records the start state, shows the move
        /// cursor and marks the event handled before forwarding.
        /// </summary>
        void OnButtonPress(object o, ButtonPressEventArgs args)
        {
            if (entityDragMode != DragMode.None)
            {
                workingEntity = (T) o;
                entityPos = new Point(workingEntity.X, workingEntity.Y);
                entitySize = new Size(workingEntity.AbsoluteWidth, workingEntity.AbsoluteHeight);
                Display.Default.GetPointer(out int x, out int y);
                dragPos = new Point(x, y);
                TopWidget.GdkWindow.Cursor = currentCursor;
                args.RetVal = true;
            }

            try
            {
                if (entityButtonPressed != null)
                    entityButtonPressed(o, args);
            }
            catch (Exception e)
            {
                // Exceptions from subscribers are swallowed only when reported as a lost database
                // connection; others are rethrown.
                if (!PresentationDomain.ShowDatabaseConnectionLostMessage(e))
                {
                    throw;
                }
            }
        }

        void OnButtonRelease(object o, ButtonReleaseEventArgs args)
        {
            if (entityDragMode != DragMode.None)
            {
                Display.Default.GetPointer(out int x, out int y);
                // Movement under 2 pixels on both axes counts as a click, so the entity's action
                // runs instead of a drag.
                if (Math.Abs(dragPos.X - x) < 2 && Math.Abs(dragPos.Y - y) < 2)
                {
                    workingEntity?.OnActionPressed(new ButtonPressEventArgs());
                }
                TopWidget.GdkWindow.Cursor = regularCursor;
                args.RetVal = true;
            }

            try
            {
                if (buttonReleased != null)
                    buttonReleased(o, args);
            }
            catch (Exception e)
            {
                if (!PresentationDomain.ShowDatabaseConnectionLostMessage(e))
                {
                    throw;
                }
            }
        }

        void OnPropertyChanged(object o, PropertyChangedEventArgs args)
        {
            // Any property change on an entity marks the whole layout as unsaved.
            IsDirty = true;
        }
        #endregion
    }
}
