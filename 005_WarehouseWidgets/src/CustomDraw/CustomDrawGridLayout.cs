/*
 * Keeps a grid of cells whose rows and columns are stored in a settings entity, fills it with
 * blank entities, and lets other entities span one or more cells. AddEntity first clears whatever
 * occupies the target cells and then places the entity there. The private RemoveEntity can either
 * refill vacated cells with blanks or leave them empty. MoveEntity, ResizeEntity and SetSize are
 * built from these two calls. A press on an entity starts a drag when a drag mode is set, pointer
 * motion turns the cell under the pointer into a move or resize, and release ends the drag. Edits
 * set IsDirty, SaveSettings commits all settings and clears it, and drawing lays the entities out
 * over the allocation with a fixed 5-unit gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gdk;
using Gtk;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Widgets.CustomDraw.Themes;

namespace Warehouse.Widgets.CustomDraw
{
    /// <summary>
    /// Represents a custom drawing grid layout that can contain custom drawable entities.
    /// </summary>
    /// <typeparam name="T">The type of the layout entity.</typeparam>
    /// <typeparam name="TEnt">The type of the entity used for layout settings.</typeparam>
    public class CustomDrawGridLayout<T, TEnt> : CustomDrawableContainer
        where T : class, ICustomDrawLayoutEntity<TEnt>
        where TEnt : EntityBase<TEnt>, new()
    {
        /// <summary>
        /// Theme given to every blank entity this layout creates, whether from the constructor,
        /// SetSize, a refilling RemoveEntity or a shrinking ResizeEntity.
        /// </summary>
        private readonly ButtonTheme blankButtonTheme;
        /// <summary>
        /// Decides whether pointer motion during a drag moves or resizes the pressed entity; with
        /// DragMode.None a press starts no drag.
        /// </summary>
        private DragMode entityDragMode;
        /// <summary>
        /// Applied to each entity as AddEntity places it, and to all current entities by
        /// SetEntityPressMode.
        /// </summary>
        private PressMode entityPressMode;
        /// <summary>
        /// Changed only through the IsDirty setter, so every real change raises IsDirtyChanged.
        /// </summary>
        private bool isDirty;

        /// <summary>
        /// Backing delegates for the custom event accessors below; the entity handlers and the
        /// IsDirty setter invoke them with a null check.
        /// </summary>
        private ButtonPressEventHandler entityButtonPressed;
        private ButtonReleaseEventHandler entityButtonReleased;
        private EventHandler isDirtyChanged;


        /// <summary>
        /// Static, so one cursor object is shared by all layouts; it is shown while an entity is
        /// being dragged.
        /// </summary>
        private static readonly Cursor DragCursor = new Cursor(CursorType.Fleur);

        /// <summary>
        /// Searched linearly by GetEntityAt, so when entities overlap, list order decides which one
        /// a cell reports; it is also the drawing order.
        /// </summary>
        private readonly List<ICustomDrawLayoutEntity<TEnt>> entities = new List<ICustomDrawLayoutEntity<TEnt>>();
        /// <summary>
        /// Its Width and Height hold the grid's column and row counts; the Width and Height
        /// properties read them with 1 as the fallback for null.
        /// </summary>
        private TEnt layoutSettings = null;
        /// <summary>
        /// Row and column spacing are read only when OnMotionNotifyEvent maps pointer coordinates
        /// to cells.
        /// </summary>
        private int rowSpacing;
        private int colSpacing;

        /// <summary>
        /// Non-null while a drag is in progress: set on press when a drag mode is active, and
        /// cleared on release.
        /// </summary>
        private ICustomDrawLayoutEntity<TEnt> movingEntity;
        /// <summary>
        /// Entity that received the last press; a release arriving while this is null is ignored.
        /// </summary>
        private ICustomDrawLayoutEntity<TEnt> dragStartEntity;
        private Point dragStartPoint;

        /// <summary>
        /// Creates new <see cref="CustomDrawGridLayout{T,TEnt}"/> instance filled with blank entities.
        /// </summary>
        /// <param name="parent">Parent window.</param>
        /// <param name="blankButtonTheme">Theme of the blank entities.</param>
        /// <param name="layoutSettings">Entity that stores layout settings.</param>
        /// <param name="rows">Number of rows.</param>
        /// <param name="cols">Number of columns.</param>
        /// <exception cref="ArgumentNullException"><paramref name="layoutSettings"/> is null.</exception>
        public CustomDrawGridLayout(object parent, ButtonTheme blankButtonTheme, TEnt layoutSettings, int rows, int cols)
            : base(parent, null, null)
        {
            // The theme is stored before the null check, so a null layoutSettings still throws
            // before any entity is created.
            this.blankButtonTheme = blankButtonTheme;
            if (layoutSettings == null)
                throw new ArgumentNullException();
            this.layoutSettings = layoutSettings;
            // Size is written straight into the settings here instead of through SetSize, so
            // construction does not mark the layout dirty.
            this.layoutSettings.Width = cols;
            this.layoutSettings.Height = rows;
            // Adds one blank per cell, one column at a time; for example rows = 2 and cols = 3
            // make six AddEntity calls.
            for (var x = 0; x < cols; x++)
                for (var y = 0; y < rows; y++)
                    AddEntity(new CustomDrawBlankEntity<TEnt>(this)
                        { Theme = blankButtonTheme }, x, y);
        }

        #region Events.

        /// <summary>
        /// Occurs when any entity in layout is pressed
        /// </summary>
        public event ButtonPressEventHandler EntityButtonPressed
        {
            // Lock-free subscription: take a snapshot of the delegate, build the combined list,
            // and let CompareExchange store it only if the field still equals the snapshot;
            // otherwise retry with the value another thread stored.
            add
            {
                var handler = entityButtonPressed;
                ButtonPressEventHandler before;
                do
                {
                    before = handler;
                    var after = (ButtonPressEventHandler)Delegate.Combine(before, value);
                    // CompareExchange returns the value that was in the field; when it differs
                    // from the snapshot, another thread changed the list and the loop runs again.
                    handler = System.Threading.Interlocked.CompareExchange(ref entityButtonPressed, after, before);
                } while (handler != before);
            }
            // Same retry loop using Delegate.Remove; removing a handler that was never added
            // leaves the list unchanged.
            remove
            {
                var handler = entityButtonPressed;
                ButtonPressEventHandler before;
                do
                {
                    before = handler;
                    var after = (ButtonPressEventHandler)Delegate.Remove(before, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref entityButtonPressed, after, before);
                } while (handler != before);
            }
        }
        /// <summary>
        /// Occurs when any entity in layout is released
        /// </summary>
        public event ButtonReleaseEventHandler EntityButtonReleased
        {
            // Same lock-free combine loop as EntityButtonPressed, applied to the release delegate.
            add
            {
                var handler = entityButtonReleased;
                ButtonReleaseEventHandler before;
                do
                {
                    before = handler;
                    var after = (ButtonReleaseEventHandler)Delegate.Combine(before, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref entityButtonReleased, after, before);
                } while (handler != before);
            }
            // Same lock-free remove loop as EntityButtonPressed.
            remove
            {
                var handler = entityButtonReleased;
                ButtonReleaseEventHandler before;
                do
                {
                    before = handler;
                    var after = (ButtonReleaseEventHandler)Delegate.Remove(before, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref entityButtonReleased, after, before);
                } while (handler != before);
            }
        }

        /// <summary>
        /// Occurs when IsDirty property changes
        /// </summary>
        public event EventHandler IsDirtyChanged
        {
            // Same lock-free combine loop, applied to the dirty-state delegate.
            add
            {
                var handler = isDirtyChanged;
                EventHandler before;
                do
                {
                    before = handler;
                    var after = (EventHandler)Delegate.Combine(before, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref isDirtyChanged, after, before);
                } while (handler != before);
            }
            // Same lock-free remove loop, applied to the dirty-state delegate.
            remove
            {
                var handler = isDirtyChanged;
                EventHandler before;
                do
                {
                    before = handler;
                    var after = (EventHandler)Delegate.Remove(before, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref isDirtyChanged, after, before);
                } while (handler != before);
            }
        }
        #endregion

        /// <summary>
        /// Gets entities contained in layout.
        /// </summary>
        public List<ICustomDrawLayoutEntity<TEnt>> Entities => entities;

        /// <summary>
        /// Gets or sets entity that stores layout settings. 
        /// </summary>
        public TEnt PanelSettings
        {
            get => layoutSettings;
            // The first SetSize runs while the old settings are still in place, so Width and
            // Height compare the old grid with the new size and add or remove blanks. That call
            // also writes the new size into the outgoing settings object. The second call, made
            // after the swap, finds nothing to add or remove, but it still marks the layout dirty
            // and queues a redraw.
            set
            {
                if (value != null && layoutSettings != null)
                    SetSize((int)value.Width, (int)value.Height);
                layoutSettings = value;
                if (value != null)
                    SetSize((int)value.Width, (int)value.Height);
            }
        }
        /// <summary>
        /// Retrieves width of this panel. 
        /// </summary>
        public int Width => layoutSettings.Width ?? 1;
        /// <summary>
        /// Retrieves height of this panel. 
        /// </summary>
        public int Height => layoutSettings.Height ?? 1;
        /// <summary>
        /// Gets or sets spacing between rows.
        /// </summary>
        public int RowSpacing
        {
            get => rowSpacing;
            set => rowSpacing = value;
        }
        /// <summary>
        /// Gets or sets spacing between columns.
        /// </summary>
        public int ColumnSpacing
        {
            get => colSpacing;
            set => colSpacing = value;
        }
        /// <summary>
        /// Gets or sets whether panel is dirty. Dirty panel is a panel that contains unsaved changes.
        /// </summary>
        public bool IsDirty
        {
            get => isDirty;
            set
            {
                // An unchanged value returns early, so IsDirtyChanged fires only on a real
                // transition.
                if (isDirty == value)
                    return;
                isDirty = value;
                isDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sents the size of the grid. 
        /// </summary>
        /// <param name="w">Width.</param>
        /// <param name="h">Height.</param>
        public void SetSize(int w, int h)
        {
            // Shrinking applies only when the current size exceeds the requested one. Entities
            // that fit fully inside w by h are kept. Blanks that cross the new edge are queued for
            // removal. Any other entity crossing the edge aborts the whole call: nothing is
            // removed, the size stays unchanged and the layout is not marked dirty. For example,
            // going from 4 to 3 columns with a button at X = 2 and Width = 2 gives 2+2-1 = 3,
            // which is not below 3, so the call returns.
            if (Width > w || Height > h)
            {
                // Removal is deferred to this list because RemoveEntity changes the entities list,
                // and changing it inside the foreach would make List enumeration throw.
                var tempList = new List<ICustomDrawLayoutEntity<TEnt>>();
                foreach (var entity in entities)
                {
                    if (entity.X + entity.Width - 1 < w && entity.Y + entity.Height - 1 < h)
                        continue;
                    if (entity is CustomDrawBlankEntity<TEnt>)
                        tempList.Add(entity);
                    else
                        return;
                }
                foreach (var entity in tempList)
                    RemoveEntity(entity, destroy: false, force: true);
            }
            // Adds blanks only to cells outside the old bounds. Width and Height still report the
            // old size here, because the settings are updated after the loop. For example, growing
            // from 2 by 2 to 3 by 2 adds cells (2,0) and (2,1).
            for (var x = 0; x < w; x++)
            for (var y = 0; y < h; y++)
            {
                if (x < Width && y < Height)
                    continue;
                AddEntity(new CustomDrawBlankEntity<TEnt>(this)
                    { Theme = blankButtonTheme }, x, y);
            }

            // Runs after the fill loop so that loop can still read the old size; this step then
            // records the new size and queues a relayout.
            layoutSettings.Width = w;
            layoutSettings.Height = h;
            IsDirty = true;
            QueueRecalculateWindowSizes();
            QueueDrawIdle();
        }

        /// <summary>
        /// Gets entity at given coordinates.
        /// </summary>
        /// <param name="xPos">X position</param>
        /// <param name="yPos">Y position</param>
        /// <returns>
        /// Entity if found; otherwise <see langword="null"/>.
        /// </returns>
        public ICustomDrawLayoutEntity<TEnt> GetEntityAt(int xPos, int yPos)
        {
            // Spans are half-open: an entity at X = 1 with Width = 2 answers for xPos 1 and 2 but
            // not 3. The first match in list order wins.
            foreach (var entity in entities)
            {
                if (entity.X <= xPos && xPos < entity.X + entity.Width && entity.Y <= yPos && yPos < entity.Y + entity.Height)
                    return entity;
            }
            return null;
        }

        /// <summary>
        /// Calculates number of existing positions, regarding given flags.
        /// </summary>
        /// <param name="countFree">Whether to count free positions.</param>
        /// <param name="countInUse">Whether to count positions currently in use.</param>
        /// <returns>Number of requested positions.</returns>
        public int GetPositionsCount(bool countFree, bool countInUse)
        {
            // When both flags are set, every entity is counted without the edge check used below;
            // when neither is set, the result is 0.
            if (countFree && countInUse)
                return entities.Count;
            var result = 0;
            foreach (var entity in entities)
            {
                // Skips entities whose X equals the column count or whose Y equals the row count,
                // the index just past the grid edge. The cast to int? means a null settings size
                // matches no position.
                if ((int?)layoutSettings.Width == entity.X || (int?)layoutSettings.Height == entity.Y)
                    continue;
                if (entity is CustomDrawBlankEntity<TEnt>)
                {
                    if (countFree)
                        result++;
                }
                else
                {
                    if (countInUse)
                        result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds entity to specified position.
        /// </summary>
        /// <param name="entity">Entity to add.</param>
        /// <param name="xPos">X position.</param>
        /// <param name="yPos">Y position.</param>
        public void AddEntity(ICustomDrawLayoutEntity<TEnt> entity, int xPos, int yPos)
        {
            // These subscriptions are paired with the unsubscriptions in RemoveEntity. Move and
            // resize remove an entity before adding it again, so its handlers are not attached
            // twice.
            entity.Pressed += OnEntityButtonPressed;
            entity.Released += OnEntityButtonReleased;

            entity.PropertyChanged += OnEntityPropertyChanged;

            entity.SetPressMode(entityPressMode);

            // Clears every cell the new entity will span. A non-blank occupant is removed with
            // destroy, which refills its cells with blanks, and the blank now at this cell is then
            // removed without refill. The new entity is not yet in the list, so GetEntityAt never
            // finds it here.
            for (var x = xPos; x < xPos + entity.Width; x++)
                for (var y = yPos; y < yPos + entity.Height; y++)
                {
                    var toRemove = GetEntityAt(x, y);
                    if (toRemove != null)
                    {
                        if (!(toRemove is CustomDrawBlankEntity<TEnt>))
                        {
                            RemoveEntity(toRemove, destroy: true, force: true);
                            toRemove = GetEntityAt(x, y);
                        }
                        RemoveEntity(toRemove, destroy: false, force: true);
                    }

                }
            // The entity is added only after its cells are cleared. Its X and Y are set here, so
            // any position it held before the call is overwritten.
            entities.Add(entity);

            entity.X = xPos;
            entity.Y = yPos;
            entity.ParentLayout = this;

            QueueRecalculateWindowSizes();
            QueueDrawIdle();

        }


        /// <summary>
        /// Removes specified entity from layout.
        /// </summary>
        /// <param name="entity">Entity to remove.</param>
        /// <remarks>
        /// The removed entity is replaced by blank one.
        /// </remarks>
        public void RemoveEntity(ICustomDrawLayoutEntity<TEnt> entity)
        {
            // With destroy and force both set, a button entity is disposed and every cell it
            // covered is refilled with a blank.
            RemoveEntity(entity, destroy: true, force: true);
        }
        /// <summary>
        /// Removes specified entity from layout.
        /// </summary>
        /// <param name="entity">Entity to remove.</param>
        /// <param name="destroy">Whether to replace entity by blank one.</param>
        /// <param name="force">Whether to remove entity although its dependent on other entities.</param>        
        private void RemoveEntity(
            ICustomDrawLayoutEntity<TEnt> entity,
            bool destroy,
            bool force)
        {
            // Entities not in the layout are ignored, which also covers a null result from
            // GetEntityAt passed in by callers.
            if (!entities.Contains(entity))
                return;
            entities.Remove(entity);
            QueueDrawIdle();

            entity.PropertyChanged -= OnEntityPropertyChanged;
            entity.Pressed -= OnEntityButtonPressed;
            entity.Released -= OnEntityButtonReleased;

            // Only forced removals dispose a button entity. Move and resize pass force = false so
            // the same entity can be added again afterwards.
            if (entity is CustomDrawButtonEntity<TEnt> btnEntity && force)
                btnEntity.Dispose();
            // Without destroy, the vacated cells are left empty, and the caller must fill them.
            if (!destroy)
                return;
            // Refills using the entity's X, Y, Width and Height, which still describe the area it
            // occupied because RemoveEntity does not change them.
            for (var x = entity.X; x < entity.X + entity.Width; x++)
                for (var y = entity.Y; y < entity.Y + entity.Height; y++)
                    AddEntity(new CustomDrawBlankEntity<TEnt>(this)
                        { Theme = blankButtonTheme }, x, y);
            QueueRecalculateWindowSizes();
        }

        /// <summary>
        /// Moves entity to new position.
        /// </summary>
        /// <param name="entity">Entity to move.</param>
        /// <param name="xPos">New X position.</param>
        /// <param name="yPos">New Y position.</param>
        /// <returns>True if the operations is successful; otherwise, false.</returns>
        public bool MoveEntity(ICustomDrawLayoutEntity<TEnt> entity, int xPos, int yPos)
        {
            // Returns false when the entity is not in this layout or is already at the requested
            // position.
            if (!entities.Contains(entity))
                return false;
            if (entity.X == xPos && entity.Y == yPos)
                return false;
            // Checks the target area first. Blanks, empty cells, the entity itself and other 1 by
            // 1 entities are accepted, and the 1 by 1 entities will be swapped into the old
            // position. Any larger entity aborts the move, so moving onto a 2 by 1 button fails.
            // Cells past the grid return null and do not block.
            for (var x = xPos; x < xPos + entity.Width; x++)
                for (var y = yPos; y < yPos + entity.Height; y++)
                {
                    var tmp = GetEntityAt(x, y);
                    if (tmp is CustomDrawBlankEntity<TEnt> || tmp == entity || tmp == null)
                        continue;
                    if (tmp.Width != 1 || tmp.Height != 1)
                        return false;
                }

            // Takes the moving entity out first, so its old cells become empty and the next loop
            // does not collect it.
            RemoveEntity(entity, destroy: false, force: false);

            // Collects the occupants of the target area without refilling their cells. Target
            // cells that overlap the old area were emptied above and yield null, so the list never
            // holds more items than the old cells left uncovered after the move.
            var temp = new List<ICustomDrawLayoutEntity<TEnt>>();
            for (var x = xPos; x < xPos + entity.Width; x++)
                for (var y = yPos; y < yPos + entity.Height; y++)
                {
                    var tmp = GetEntityAt(x, y);
                    if (tmp == null)
                        continue;
                    temp.Add(tmp);
                    RemoveEntity(tmp, destroy: false, force: false);
                }

            // Read before AddEntity, because AddEntity overwrites X and Y with the new position.
            var oldXPos = entity.X;
            var oldYPos = entity.Y;

            AddEntity(entity, xPos, yPos);

            // Puts the collected occupants, in order, into the old cells the entity no longer
            // covers. For example, a 1 by 1 entity moved from (0,0) onto a blank at (1,0) collects
            // that blank and places it at (0,0), which swaps the two.
            for (var x = oldXPos; x < oldXPos + entity.Width && temp.Count > 0; x++)
                for (var y = oldYPos; y < oldYPos + entity.Height; y++)
                {
                    var tmp = GetEntityAt(x, y);
                    if (tmp != null && tmp == entity)
                        continue;
                    AddEntity(temp[0], x, y);
                    temp.RemoveAt(0);
                    if (temp.Count == 0)
                        break;
                }

            QueueRecalculateWindowSizes();
            IsDirty = true;
            return true;
        }
        /// <summary>
        /// Resizes entity.
        /// </summary>
        /// <param name="entity">Entity to resize.</param>
        /// <param name="width">New width.</param>
        /// <param name="height">New height.</param>
        /// <returns>True if the operations is successful; otherwise, false.</returns>
        public bool ResizeEntity(ICustomDrawLayoutEntity<TEnt> entity, int width, int height)
        {
            // Returns false for an entity not in this layout. An unchanged size returns true
            // without marking the layout dirty.
            if (!entities.Contains(entity))
                return false;
            if (entity.Width == width && entity.Height == height)
                return true;
            bool goodExpand = true;
            // When both dimensions grow, the corner block to the right of and below the entity
            // must hold only blanks or empty cells; otherwise the resize fails entirely. For
            // example, a 1 by 1 entity at (0,0) growing to 2 by 2 checks cell (1,1).
            if (entity.Width < width && entity.Height < height)
            {
                for (var x = entity.X + entity.Width; x < entity.X + width && goodExpand; x++)
                    for (var y = entity.Y + entity.Height; y < entity.Y + height; y++)
                    {
                        var tmp = GetEntityAt(x, y);
                        if (tmp == null || tmp is CustomDrawBlankEntity<TEnt>)
                            continue;
                        goodExpand = false;
                        break;
                    }
                if (!goodExpand)
                    return false;
            }
            // New columns are scanned over the current rows. At the first column holding a
            // non-blank entity, the width is cut back to stop before it. For example, X = 0 and
            // Width = 1 asked for width 3 with a button at (2,0) ends up with width 2.
            if (entity.Width < width)
            {
                for (var x = entity.X + entity.Width; x < entity.X + width && goodExpand; x++)
                {
                    for (var y = entity.Y; y < entity.Y + entity.Height; y++)
                    {
                        var tmp = GetEntityAt(x, y);
                        if (tmp == null || tmp is CustomDrawBlankEntity<TEnt>)
                            continue;
                        goodExpand = false;
                        break;
                    }
                    if (!goodExpand)
                        width = x - entity.X;
                }
            }

            // Reset for the height scan, which checks new rows across the current columns only;
            // the corner was already checked above.
            goodExpand = true;
            if (entity.Height < height)
            {
                for (var y = entity.Y + entity.Height; y < entity.Y + height && goodExpand; y++)
                {
                    for (var x = entity.X; x < entity.X + entity.Width; x++)
                    {
                        var tmp = GetEntityAt(x, y);
                        if (tmp == null || tmp is CustomDrawBlankEntity<TEnt>)
                            continue;
                        goodExpand = false;
                        break;
                    }
                    if (!goodExpand)
                        height = y - entity.Y;
                }

            }

            // Removes whatever sits in the grown area outside the old rectangle, without refill,
            // so AddEntity can place the entity over those cells.
            if (entity.Width < width || entity.Height < height)
            {
                for (var x = entity.X; x < entity.X + width; x++)
                    for (var y = entity.Y; y < entity.Y + height; y++)
                    {
                        if (x < entity.X + entity.Width && y < entity.Y + entity.Height)
                            continue;
                        var toRemove = GetEntityAt(x, y);
                        if (toRemove == null)
                            continue;
                        RemoveEntity(toRemove, destroy: false, force: true);
                    }
            }

            // Removes the entity without disposing it while its old size is still set, then
            // re-adds it so it is re-subscribed with the new size.
            RemoveEntity(entity, destroy: false, force: false);

            var oldWidth = entity.Width;
            var oldHeight = entity.Height;

            entity.Width = width;
            entity.Height = height;

            AddEntity(entity, entity.X, entity.Y);

            // When shrinking, cells of the old rectangle outside the new one that are now empty
            // get blanks. For example, 2 by 2 to 1 by 1 refills (1,0), (0,1) and (1,1).
            if (oldWidth > width || oldHeight > height)
                for (var x = entity.X; x < entity.X + oldWidth; x++)
                    for (var y = entity.Y; y < entity.Y + oldHeight; y++)
                    {
                        if (x < entity.X + entity.Width && y < entity.Y + entity.Height)
                            continue;
                        var toRemove = GetEntityAt(x, y);
                        if (toRemove != null)
                            continue;
                        AddEntity(new CustomDrawBlankEntity<TEnt>(this)
                            { Theme = blankButtonTheme }, x, y);
                    }

            QueueRecalculateWindowSizes();
            IsDirty = true;
            return true;
        }

        /// <summary>
        /// Wires blank entities with given action image.
        /// </summary>
        /// <param name="imgAsm">The assembly containing the image as embedded resource.</param>
        /// <param name="imgResource">Name of the embedded resource.</param>
        public void SetBlankActionImage(Assembly imgAsm, string imgResource)
        {
            // Only blank entities inside the grid are updated; blanks at X equal to Width or Y
            // equal to Height are skipped, the same edge rule GetPositionsCount uses.
            foreach (var entity in entities)
            {
                if (!(entity is CustomDrawBlankEntity<TEnt>))
                    continue;
                if (entity.X == Width || entity.Y == Height)
                    continue;
                // LoadImage is called once per entity instead of sharing one result. A null
                // assembly or an empty resource name passes null to the entity.
                Gtk.Image image = null;
                if (imgAsm != null && !string.IsNullOrEmpty(imgResource))
                    image = ComponentHelper.LoadImage(imgAsm, imgResource);
                entity.SetActionImage(image);
            }
        }
        /// <summary>
        /// Sets blank entity image.
        /// </summary>
        /// <param name="imgAsm">The assembly containing the image as embedded resource.</param>
        /// <param name="imgResource">Name of the embedded resource.</param>
        public void SetBlankEntityImage(Assembly imgAsm, string imgResource)
        {
            // Same filtering as SetBlankActionImage, but sets the entity image of each blank.
            foreach (var entity in entities)
            {
                if (!(entity is CustomDrawBlankEntity<TEnt>))
                    continue;
                if (entity.X == Width || entity.Y == Height)
                    continue;
                Gtk.Image image = null;
                if (imgAsm != null && !string.IsNullOrEmpty(imgResource))
                    image = ComponentHelper.LoadImage(imgAsm, imgResource);
                entity.SetEntityImage(image);
            }
        }

        /// <summary>
        /// Sets drag mode of layout entities.
        /// </summary>
        /// <param name="value">Drag mode.</param>
        public void SetEntityDragMode(DragMode value)
        {
            // Same value returns early. Otherwise every current entity receives the new drag mode.
            if (entityDragMode == value)
                return;
            entityDragMode = value;
            foreach (var entity in entities)
                entity.SetDragMode(value);
        }
        /// <summary>
        /// Sets press mode of layout entities.
        /// </summary>
        /// <param name="value">Press mode.</param>
        public void SetEntityPressMode(PressMode value)
        {
            // Same value returns early. Entities added later receive this mode from AddEntity.
            if (entityPressMode == value)
                return;
            entityPressMode = value;
            foreach (var entity in entities)
                entity.SetPressMode(value);
        }
        /// <summary>
        /// Wires layout entities with given entity image.
        /// </summary>
        /// <param name="imgAsm">The assembly containing the image as embedded resource.</param>
        /// <param name="imgResource">Name of the embedded resource.</param>
        public void SetEntityImage(Assembly imgAsm, string imgResource)
        {
            // Applies to every non-blank entity, with no grid-edge filtering, loading the image
            // once per entity.
            foreach (var entity in entities)
            {
                if (entity is CustomDrawBlankEntity<TEnt>)
                    continue;
                Gtk.Image image = null;
                if (imgAsm != null && !string.IsNullOrEmpty(imgResource))
                    image = ComponentHelper.LoadImage(imgAsm, imgResource);
                entity.SetEntityImage(image);
            }
        }
        /// <summary>
        /// Wires layout entities with given entity action image.
        /// </summary>
        /// <param name="imgAsm">The assembly containing the image as embedded resource.</param>
        /// <param name="imgResource">Name of the embedded resource.</param>
        public void SetActionImage(Assembly imgAsm, string imgResource)
        {
            // Same as SetEntityImage, but sets the action image of each non-blank entity.
            foreach (var entity in entities)
            {
                if (entity is CustomDrawBlankEntity<TEnt>)
                    continue;
                Gtk.Image image = null;
                if (imgAsm != null && !string.IsNullOrEmpty(imgResource))
                    image = ComponentHelper.LoadImage(imgAsm, imgResource);
                entity.SetActionImage(image);
            }
        }
        /// <summary>
        /// Saves custom drawing grid layout settings.
        /// </summary>
        public void SaveSettings()
        {
            // Commits the settings of every non-blank entity and then the layout settings, and
            // only then clears IsDirty. An exception from a commit therefore leaves the layout
            // dirty.
            foreach (var entity in entities)
            {
                if (entity is CustomDrawBlankEntity<TEnt>)
                    continue;
                entity.ButtonSettings.CommitChanges();
            }
            layoutSettings.CommitChanges();
            IsDirty = false;
        }

        #region Event Handlers
        /// <summary>
        /// Raises the motion notify event.
        /// </summary>
        /// <param name="o">Origin of event</param>
        /// <param name="args">Event arguments.</param>
        protected override void OnMotionNotifyEvent(object o, MotionNotifyEventArgs args)
        {
            // Runs only while a button entity is being dragged. The drop target is the first
            // button entity whose event area contains the pointer, so hovering over blank cells
            // does nothing.
            base.OnMotionNotifyEvent(o, args);
            var tx = (int)args.Event.X;
            var ty = (int)args.Event.Y;
            if (!(movingEntity is CustomDrawButtonEntity<TEnt>))
                return;
            ICustomDrawLayoutEntity<TEnt> target = null;
            foreach (var entity in entities)
            {
                var btnEntity = entity as CustomDrawButtonEntity<TEnt>;
                if (btnEntity == null)
                    continue;
                var allocation = btnEntity.EventsAllocation;
                if (allocation.Contains(tx, ty))
                {
                    target = entity;
                    break;
                }
            }
            if (target == null)
                return;
            // Integer cell size. For example, an allocation width of 401 with ColumnSpacing 0 and
            // 4 columns gives (401-1-0)/4 = 100, and a pointer 250 units from the left edge maps
            // to column 2.
            var cellWidth = ((int)Allocation.Width - 1 - ColumnSpacing) / Width;
            var cellHeight = ((int)Allocation.Height - 1 - RowSpacing) / Height;
            var col = (int)(tx - EventsAllocation.X) / cellWidth;
            var row = (int)(ty - EventsAllocation.Y) / cellHeight;
            switch (entityDragMode)
            {
                // Hovering over the dragged entity itself does nothing. A pointer left of the
                // entity moves its left edge to the pointer column, clamped at 0. A pointer past
                // its right edge aligns the right edge with that column, clamped to the last
                // column index. For example, X = 1 and Width = 2 with the pointer in column 4
                // gives newX = 3. Rows work the same way.
                case DragMode.Move:
                    {
                        if (target == movingEntity)
                            return;

                        int newX;
                        int newY;
                        if (movingEntity.X > col)
                            newX = Math.Max(col, 0);
                        else if (movingEntity.X + movingEntity.Width <= col)
                            newX = Math.Min(col - movingEntity.Width + 1, Width - 1);
                        else
                            newX = movingEntity.X;
                        if (movingEntity.Y > row)
                            newY = Math.Max(row, 0);
                        else if (movingEntity.Y + movingEntity.Height <= row)
                            newY = Math.Min(row - movingEntity.Height + 1, Height - 1);
                        else
                            newY = movingEntity.Y;

                        MoveEntity(movingEntity, newX, newY);
                        break;
                    }
                // The size runs from the entity's origin to the pointer cell inclusive, is at
                // least 1, and is capped at the grid edge. For example, X = 1 with the pointer in
                // column 3 in a 4-column grid gives min(3, 3) = 3.
                case DragMode.Resize:
                    {
                        var sizeX = Math.Max(col - movingEntity.X + 1, 1);
                        var sizeY = Math.Max(row - movingEntity.Y + 1, 1);
                        sizeX = Math.Min(sizeX, Width - movingEntity.X);
                        sizeY = Math.Min(sizeY, Height - movingEntity.Y);

                        ResizeEntity(movingEntity, sizeX, sizeY);
                        break;
                    }
            }

        }

        private void OnEntityButtonPressed(object o, ButtonPressEventArgs args)
        {

            // The sender is the entity that raised Pressed, as wired in AddEntity; it is recorded
            // even when no drag starts.
            dragStartEntity = (ICustomDrawLayoutEntity<TEnt>)o;
            if (entityDragMode != DragMode.None)
            {
                movingEntity = dragStartEntity;
                dragStartPoint.X = (int)args.Event.X;
                dragStartPoint.Y = (int)args.Event.Y;
                SetCursor(DragCursor);
                // Marks the press as handled.
                args.RetVal = true;
            }
            // Exceptions from subscribers are swallowed only when
            // PresentationDomain.ShowDatabaseConnectionLostMessage returns true for them; all
            // others are rethrown with their original stack trace.
            try
            {
                entityButtonPressed?.Invoke(o, args);
            }
            catch (Exception ex)
            {
                if (!PresentationDomain.ShowDatabaseConnectionLostMessage(ex))
                {
                    throw;
                }
            }

        }
        private void OnEntityButtonReleased(object o, ButtonReleaseEventArgs args)
        {
            // A release without a matching press on this layout is ignored.
            if (dragStartEntity == null)
                return;
            // Ends any drag and restores the default cursor before subscribers are notified.
            if (movingEntity != null)
            {
                movingEntity = null;
                SetCursor(null);
                args.RetVal = true;
            }
            try
            {
                entityButtonReleased?.Invoke(o, args);
            }
            catch (Exception ex)
            {
                if (!PresentationDomain.ShowDatabaseConnectionLostMessage(ex))
                {
                    throw;
                }
            }
            // Cleared only after subscribers return without a rethrown exception.
            dragStartEntity = null;
        }
        private void OnEntityPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on a contained entity marks the layout as having unsaved
            // changes.
            IsDirty = true;
        }
        #endregion
        #region CustomDrawable members
        /// <summary>
        /// Recalculates sizes of entities in the layout
        /// </summary>
        /// <param name="context">An instance of <see cref="CustomDrawContext"/> class.</param>
        protected override void RecalculateWindowSizes(CustomDrawContext context)
        {
            // The request flag is cleared first, so an empty allocation or an empty entity list
            // does not keep retrying until another recalculation is queued.
            recalculateWindowSizesRequested = false;
            var allocation = Allocation;
            if (allocation == RectangleD.Empty)
                return;
            var temp = entities.ToList();
            if (temp.Count == 0)
                return;
            // The grid extent comes from the entities' far edges, not from the layout settings.
            var maxX = temp.Max(a => a.X + a.Width);
            var maxY = temp.Max(a => a.Y + a.Height);
            // Cell size after fixed 5-unit gaps. For example, a width of 415 over 4 columns gives
            // (415-15)/4 = 100, so an entity at X = 2 starts at 210, and a Width of 2 spans 205.
            var width = (allocation.Width - (maxX - 1) * 5) / maxX;
            var height = (allocation.Height - (maxY - 1) * 5) / maxY;
            foreach (var entity in entities)
            {
                entity.Allocation = new RectangleD
                {
                    X = allocation.X + entity.X * width + (entity.X > 0 ? entity.X * 5 : 0),
                    Y = allocation.Y + entity.Y * height + (entity.Y > 0 ? entity.Y * 5 : 0),
                    Width = entity.Width * width + (entity.Width > 1 ? (entity.Width - 1) * 5 : 0),
                    Height = entity.Height * height + (entity.Height > 1 ? (entity.Height - 1) * 5 : 0)
                };
            }
        }

        /// <summary>
        /// Draws the layout.
        /// </summary>
        /// <param name="context">An instance of <see cref="CustomDrawContext"/> class.</param>
        public override void OnDraw(CustomDrawContext context)
        {
            // Sizes are recalculated lazily on the first draw after a request. Entities are drawn
            // in list order, so later ones paint over earlier ones where they overlap.
            if (!Visible)
                return;
            if (recalculateWindowSizesRequested)
            {
                RecalculateWindowSizes(context);
            }
            foreach (var entity in entities)
                entity.OnDraw(context);
        }

        public override void Dispose()
        {
            // Disposes the base container before each entity, then empties the list so the layout
            // no longer refers to the disposed entities.
            base.Dispose();
            foreach (var entity in entities)
                entity.Dispose();
            entities.Clear();
        }

        #endregion

    }
}
