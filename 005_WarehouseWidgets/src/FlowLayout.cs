/*
 * Hosts widgets on a scrollable canvas at absolute positions. In drag mode the user can move or
 * resize them on a snap grid, and when scrolling is allowed the user can drag the empty background
 * to pan. Each widget's position is copied into its ButtonSettings and the canvas size into the
 * panel settings, so the layout and the stored values stay in step. Button-press handlers record
 * the pointer, position and size at the start of a gesture, the motion handler applies deltas from
 * those values, and release handlers clear the gesture state. Every move, resize or property
 * change sets IsDirty until SaveSettings commits the settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Gdk;
using Gtk;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation;
using Cursor = Gdk.Cursor;
using Image = Gtk.Image;

namespace Warehouse.Widgets
{
    public class FlowLayout<T, TEnt> : ScrolledWindow
        where T : Widget, ILayoutEntity<TEnt> 
        where TEnt : EntityBase<TEnt>, new ()
    {
        /// <summary>
        /// Placed first at 0,0 and stretched to fill its area; it only ever holds the panel's
        /// background image.
        /// </summary>
        private readonly Alignment background = new Alignment(0f, 0f, 1f, 1f);
        private readonly Layout layout;
        private readonly List<T> entities = new List<T>();
        /// <summary>
        /// Shown during an entity drag or a background pan; RegularCursor is restored when the
        /// gesture ends.
        /// </summary>
        private static readonly Cursor dragCursor = new Cursor(CursorType.Fleur);
        private DragMode dragMode;
        private PressMode pressMode;
        private EntityBase<TEnt> panelSettings;
        private ButtonPressEventHandler buttonPressed;
        private EventHandler buttonReleased;
        private bool allowLayoutScroll;
        private bool isDirty;
        private Gdk.Cursor regularCursor;
        private EventHandler isDirtyChanged;
        /// <summary>
        /// Screen coordinates of the pointer at the last press. Panning and entity drags both use
        /// it, so the most recent press decides the deltas.
        /// </summary>
        private Point pointerStart;
        private Point entityStartPosition;
        private Size entityStartSize;
        private Point scrollStart;
        /// <summary>
        /// Set only while a press in drag mode is active; while it is set, motion moves or resizes
        /// this entity instead of panning.
        /// </summary>
        private T draggedEntity;
        private bool isScrolling;
        private int movementSnap = 10;

        public event ButtonPressEventHandler ButtonPressed { add { buttonPressed += value; } remove { buttonPressed -= value; } }
        public event EventHandler ButtonReleased { add { buttonReleased += value; } remove { buttonReleased -= value; } }

        public FlowLayout(EntityBase<TEnt> layoutSettings)
        {
            layout = new Layout(Hadjustment, Vadjustment);
            layout.SizeAllocated += Layout_SizeAllocated;
            layout.Events |= EventMask.AllEventsMask;
            layout.MotionNotifyEvent += Layout_MotionNotifyEvent;
            layout.ButtonPressEvent += Layout_ButtonPressEvent;
            layout.ButtonReleaseEvent += Layout_ButtonReleaseEvent;
            layout.Put(background, 0, 0);
            layout.ShowAll();
            Add(layout);
            SizeAllocated += FlowLayout_SizeAllocated;
            PanelSettings = layoutSettings;
        }

        public bool AllowLayoutScroll { get { return allowLayoutScroll; } set { allowLayoutScroll = value; } }
        public List<T> Entities { get { return entities; } }
        /// <summary>
        /// SetSize runs with the new settings' own size, so nothing shifts, but the layout is sized
        /// and IsDirty becomes true. The constructor therefore always leaves the panel dirty.
        /// </summary>
        public EntityBase<TEnt> PanelSettings { get { return panelSettings; } set { panelSettings = value; if (value != null) { SetSize(value.Width.Value, value.Height.Value); } } }
        public int Width { get { return panelSettings.Width.Value; } }
        public int Height { get { return panelSettings.Height.Value; } }

        public bool IsDirty { get { return isDirty; } set { if (isDirty == value) { return; } isDirty = value; isDirtyChanged?.Invoke(this, EventArgs.Empty); } }
        public event EventHandler IsDirtyChanged { add { isDirtyChanged += value; } remove { isDirtyChanged -= value; } }
        /// <summary>
        /// While panning, the drag cursor stays in place. Before the layout is realized there is no
        /// GdkWindow, so only the value is stored.
        /// </summary>
        public Cursor RegularCursor { get { return regularCursor; } set { regularCursor = value; if (!isScrolling && layout.GdkWindow != null) { layout.GdkWindow.Cursor = regularCursor; } } }
        public int MovementSnap { get { return movementSnap; } set { movementSnap = value; } }

        #region Events

        private void Layout_SizeAllocated(object sender, SizeAllocatedArgs args)
        {
            UpdateAdjustments();
        }

        private void FlowLayout_SizeAllocated(object sender, SizeAllocatedArgs args)
        {
            UpdateAdjustments();
        }

        private void UpdateAdjustments()
        {
            // The range runs from 0 to the layout's virtual size, and the page size is the visible
            // allocation. Panning clamps against Upper minus PageSize.
            Hadjustment.SetBounds(0, layout.Width, 1, 1, Allocation.Width);
            Vadjustment.SetBounds(0, layout.Height, 1, 1, Allocation.Height);
        }

        #endregion
        
        /// <summary>
        /// When shrinking, all entities shift up or left together so the farthest one still fits.
        /// When growing, they are centred in the added space. Example: width 400 to 600 gives
        /// hShift (600-400)/2 = 100, so X 50 becomes 150.
        /// </summary>
        public void SetSize(int w, int h)
        {
            if ((panelSettings.Width > w) || (panelSettings.Height > h))
            {
                int maxWshift = 0;
                int maxHshift = 0;
                int minXvalue = int.MaxValue;
                int minYvalue = int.MaxValue;
                foreach (T entity in entities)
                {
                    EntityBase<TEnt> entitySettings = (EntityBase<TEnt>)entity.ButtonSettings;
                    // Lifted nullable comparison: a null X or Width counts as no overflow here,
                    // but the .Value reads would then throw.
                    if ((entitySettings.X + entitySettings.Width) > w)
                    {
                        int rightShift = (entitySettings.X.Value + entitySettings.Width.Value) - w;
                        maxWshift = Math.Max(maxWshift, rightShift);
                    }
                    if ((entitySettings.Y + entitySettings.Height) > h)
                    {
                        int downShift = (entitySettings.Y.Value + entitySettings.Height.Value) - h;
                        maxHshift = Math.Max(maxHshift, downShift);
                    }
                    minXvalue = Math.Min(minXvalue, entitySettings.X.Value);
                    minYvalue = Math.Min(minYvalue, entitySettings.Y.Value);
                }
                // Shifting by more than the smallest coordinate would push some entity below zero,
                // so the resize is dropped. Example: new w 300, an entity at X 250 with width 80
                // overflows by 30; if the leftmost X is 20, then 30 > 20 and the method returns
                // with the size unchanged.
                if (maxWshift > minXvalue || maxHshift > minYvalue)
                {
                    return;
                }
                if ((maxWshift > 0) || (maxHshift > 0))
                {
                    foreach (T entity in entities)
                    {
                        MoveEntity(entity, entity.ButtonSettings.X.Value - maxWshift, entity.ButtonSettings.Y.Value - maxHshift);
                    }
                }
            }
            // Runs after any shrink shift. Centring below still compares against the old panel
            // size, which is written back only at the end.
            layout.SetSize((uint)w, (uint)h);
            int hShift = 0;
            if (panelSettings.Width < w)
            {
                hShift = (w - panelSettings.Width.Value) / 2;
            }
            int vShift = 0;
            if (panelSettings.Height < h)
            {
                vShift = (h - panelSettings.Height.Value) / 2;
            }
            foreach (T entity in entities)
            {
                // ReSharper disable PossibleInvalidOperationException
                MoveEntity(entity, entity.ButtonSettings.X.Value + hShift, entity.ButtonSettings.Y.Value + vShift);
                // ReSharper restore PossibleInvalidOperationException
            }
            panelSettings.Width = w;
            panelSettings.Height = h;
            UpdateAdjustments();
            IsDirty = true;
        }

        public void SetBackground(Image image)
        {
            background.DestroyChild();
            // The old child is always destroyed first, so a blank Icon leaves the background empty
            // and the passed image unused.
            if (string.IsNullOrWhiteSpace(panelSettings.Icon))
            {
                return;
            }
            background.Add(image);
            image.Show();
        }

        public void AddEntity(T entity, int xPos, int yPos)
        {
            // Motion masks let pointer movement over an entity produce events while a drag is in
            // progress.
            entity.Events |= EventMask.PointerMotionMask;
            entity.Events |= EventMask.ButtonMotionMask;
            entity.Events |= EventMask.Button1MotionMask;
            entity.Events |= EventMask.Button2MotionMask;
            entity.Events |= EventMask.Button3MotionMask;
            entity.ButtonPressEvent += Entity_ButtonPressEvent;
            entity.ButtonReleaseEvent += Entity_ButtonReleaseEvent;
            entity.PropertyChanged += Entity_PropertyChanged;
            // The position is written to the settings before Put, so the stored and displayed
            // positions match from the start.
            entity.ButtonSettings.X = xPos;
            entity.ButtonSettings.Y = yPos;
            entity.SetPressMode(pressMode);
            layout.Put(entity, xPos, yPos);
            entities.Add(entity);
            entity.Show();
        }

        public void RemoveEntity(T entity)
        {
            layout.Remove(entity);
            entities.Remove(entity);
            // Detaching the handlers stops a removed widget from starting drags or marking this
            // panel dirty.
            entity.ButtonPressEvent -= Entity_ButtonPressEvent;
            entity.ButtonReleaseEvent -= Entity_ButtonReleaseEvent;
            entity.PropertyChanged -= Entity_PropertyChanged;
        }

        public void MoveEntity(T entity, int xPos, int yPos)
        {
            // Widgets that were never added are ignored, so SetSize and dragging cannot move
            // foreign children.
            if (!entities.Contains(entity))
            {
                return;
            }
            layout.Move(entity, xPos, yPos);
            entity.ButtonSettings.X = xPos;
            entity.ButtonSettings.Y = yPos;
            IsDirty = true;
        }

        public void SetActionImage(Assembly imgAsm, string imgResource)
        {
            foreach (T entity in entities)
            {
                // A new image is loaded for each entity, because one Gtk widget can sit in only
                // one container. A missing assembly or resource passes null.
                Image img = null;
                if (imgAsm != null && !string.IsNullOrEmpty(imgResource))
                {
                    img = imgAsm.LoadImage(imgResource);
                }
                entity.SetActionImage(img);
            }
        }

        public void SetEntityImage(Assembly imgAsm, string imgResource)
        {
            foreach (T entity in entities)
            {
                Image img = null;
                if (imgAsm != null && !string.IsNullOrEmpty(imgResource))
                {
                    img = imgAsm.LoadImage(imgResource);
                }
                entity.SetEntityImage(img);
            }
        }

        public void SetEntityDragMode(DragMode value)
        {
            // Returns early when the mode is unchanged, so entities are not notified again.
            if (dragMode == value)
            {
                return;
            }
            dragMode = value;
            foreach (T entity in entities)
            {
                entity.SetDragMode(value);
            }
        }

        public void SetEntityPressMode(PressMode value)
        {
            if (pressMode == value)
            {
                return;
            }
            pressMode = value;
            foreach (T entity in entities)
            {
                entity.SetPressMode(value);
            }
        }

        public void SaveSettings()
        {
            // The casts require the settings to be XmlEntityBase instances. Entities are committed
            // before the panel, and the flag clears only if every commit returns.
            foreach (T entity in entities)
            {
                ((XmlEntityBase<TEnt>)(object)entity.ButtonSettings).CommitChanges();
            }
            ((XmlEntityBase<TEnt>)panelSettings).CommitChanges();
            IsDirty = false;
        }

        #region Layout events

        private void Layout_ButtonPressEvent(object sender, ButtonPressEventArgs args)
        {
            // Without scrolling allowed, a background press starts no gesture and motion does
            // nothing while no entity is dragged.
            if (!allowLayoutScroll)
            {
                return;
            }
            isScrolling = true;
            // Records the scroll offset and pointer at the press; motion then pans by the
            // pointer's total travel from this point.
            scrollStart = new Point((int)Hadjustment.Value, (int)Vadjustment.Value);
            Display.Default.GetPointer(out int x, out int y);
            pointerStart = new Point(x, y);
            layout.GdkWindow.Cursor = dragCursor;
        }

        private void Layout_ButtonReleaseEvent(object sender, ButtonReleaseEventArgs args)
        {
            isScrolling = false;
            layout.GdkWindow.Cursor = regularCursor;
        }

        [GLib.ConnectBefore]
        private void Layout_MotionNotifyEvent(object sender, MotionNotifyEventArgs args)
        {
            // GetPointer gives screen coordinates, so deltas stay correct even though the dragged
            // widget moves under the pointer.
            Display.Default.GetPointer(out int x, out int y);
            int xDelta = x - pointerStart.X;
            int yDelta = y - pointerStart.Y;
            uint s = (uint)args.Event.State;
            // Gestures proceed only while the primary button is held. Otherwise the cursor is
            // reset in case a release was missed.
            if ((s & (uint)ModifierType.Button1Mask) == (uint)ModifierType.Button1Mask)
            {
                if (draggedEntity != null)
                {
                    switch (dragMode)
                    {
                        case DragMode.Move:
                            // Clamping to Width minus the entity's allocated width keeps the whole
                            // entity inside the panel.
                            int posX = Snap(entityStartPosition.X + xDelta, 0, Width - draggedEntity.Allocation.Width, movementSnap);
                            int posY = Snap(entityStartPosition.Y + yDelta, 0, Height - draggedEntity.Allocation.Height, movementSnap);
                            MoveEntity(draggedEntity, posX, posY);
                            break;
                        case DragMode.Resize:
                            // Sizes snap with a floor of 10 and may grow only up to the panel edge
                            // measured from the entity's position.
                            draggedEntity.AbsoluteWidth = Snap(entityStartSize.Width + xDelta, 10, Width - draggedEntity.X, movementSnap);
                            draggedEntity.AbsoluteHeight = Snap(entityStartSize.Height + yDelta, 10, Height - draggedEntity.Y, movementSnap);
                            break;
                    }
                    return;
                }
                if (isScrolling)
                {
                    // Subtracting the delta moves the content with the pointer: dragging right by
                    // 50 lowers the scroll value by 50, clamped so the page never passes Lower or
                    // Upper.
                    Hadjustment.Value = Math.Max(Math.Min(scrollStart.X - xDelta, Hadjustment.Upper - Hadjustment.PageSize), Hadjustment.Lower);
                    Hadjustment.Change();
                    Vadjustment.Value = Math.Max(Math.Min(scrollStart.Y - yDelta, Vadjustment.Upper - Vadjustment.PageSize), Vadjustment.Lower);
                    Vadjustment.Change();
                    return;
                }
            }
            else
            {
                layout.GdkWindow.Cursor = regularCursor;
            }
        }

        /// <summary>
        /// Rounds to the nearer multiple of step, clamped to min and max. With step 10, 37 gives 30
        /// and 40, and since rem 7 is more than 10/2, it returns 40. 33 returns 30. When max cuts
        /// upper short, delta shrinks and rounding up needs a larger rem.
        /// </summary>
        private int Snap(int value, int min, int max, int step)
        {
            // Integer division truncates toward zero, so negative values round up here. The min
            // clamp then raises them to 0.
            int lower = (value / step) * step;
            if (lower < min)
            {
                lower = min;
            }
            int upper = lower + step;
            if (upper > max)
            {
                upper = max;
            }
            int delta = upper - lower;
            int rem = value % step;
            if (delta / 2 < rem)
            {
                return upper;
            }
            return lower;
        }

        #endregion

        #region Button events

        /// <summary>
        /// ConnectBefore runs this ahead of the entity's own handler. Setting RetVal true in drag
        /// mode stops the entity's normal press handling, and the press does not reach the layout,
        /// so no pan starts.
        /// </summary>
        [GLib.ConnectBefore]
        private void Entity_ButtonPressEvent(object sender, ButtonPressEventArgs args)
        {
            if (dragMode != DragMode.None)
            {
                draggedEntity = (T)sender;
                entityStartPosition = new Point(draggedEntity.X, draggedEntity.Y);
                entityStartSize = new Size(draggedEntity.AbsoluteWidth, draggedEntity.AbsoluteHeight);
                Display.Default.GetPointer(out int x, out int y);
                pointerStart = new Point(x, y);

                layout.GdkWindow.Cursor = dragCursor;
                args.RetVal = true;
            }
            // When ShowDatabaseConnectionLostMessage returns true, a subscriber's exception is
            // swallowed after that call; any other exception propagates.
            try
            {
                buttonPressed?.Invoke(sender, args);
            }
            catch (Exception ex)
            {
                if (!PresentationDomain.ShowDatabaseConnectionLostMessage(ex))
                {
                    throw;
                }
            }
        }

        [GLib.ConnectBefore]
        private void Entity_ButtonReleaseEvent(object sender, ButtonReleaseEventArgs args)
        {
            if (dragMode != DragMode.None)
            {
                Display.Default.GetPointer(out int x, out int y);
                // Travel under 2 pixels on both axes counts as a click, so the entity is activated
                // even though the drag swallowed the press.
                if ((Math.Abs(pointerStart.X - x) < 2) && (Math.Abs(pointerStart.Y - y) < 2))
                {
                    draggedEntity?.Activate();
                }
                // Clearing the entity ends the drag, so later motion falls through to panning or
                // does nothing.
                draggedEntity = default(T);
                layout.GdkWindow.Cursor = regularCursor;
                args.RetVal = true;
            }
            try
            {
                buttonReleased?.Invoke(sender, args);
            }
            catch (Exception ex)
            {
                if (!PresentationDomain.ShowDatabaseConnectionLostMessage(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Any property change on a hosted entity counts as an unsaved edit.
        /// </summary>
        private void Entity_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            IsDirty = true;
        }

        #endregion
    }
}
