/*
 * Lays out entities on a GTK table so that every grid cell is covered either by a real entity or
 * by a blank placeholder, plus one extra row and column of thin border blanks. The entities list
 * mirrors the widgets attached to the table, and GetEntityAt finds the occupant of a cell by
 * scanning it. AddEntity, DetachEntity, MoveEntity, ResizeEntity and SetSize keep every cell
 * covered as entities change. A button press records the entity being dragged; motion turns the
 * pointer into a cell and calls MoveEntity or ResizeEntity; release ends the drag. Edits set
 * IsDirty, and SaveSettings commits them and clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Gdk;
using GLib;
using Gtk;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation;

namespace Warehouse.Widgets
{
	public class GridLayout<T, TEnt> : Table
		where T : class, ILayoutEntity<TEnt>
		where TEnt : EntityBase<TEnt>, new()
	{
		private static readonly Cursor dragCursor = new Cursor(CursorType.Fleur);
		private readonly List<ILayoutEntity<TEnt>> entities = new List<ILayoutEntity<TEnt>>();
		private DragMode dragMode;
		private PressMode pressMode;
		private bool isDirty;
		private TEnt layoutSettings;
		private int offsetX;
		private int offsetY;
		private Point pressPoint;
		private ILayoutEntity<TEnt> draggedEntity;
		private ILayoutEntity<TEnt> pressedEntity;

		public event ButtonPressEventHandler ButtonPressed;

		public event ButtonReleaseEventHandler ButtonReleased;

		public GridLayout(TEnt layoutSettings, int rows, int cols)
		  : base((uint)(rows + 1), (uint)(cols + 1), false)
		{
			// The table gets one more row and column than the grid so that AddBorderEntities has
			// room for the border strip.
			if ((object)layoutSettings == null)
				throw new ArgumentNullException(StringResolver.Lookup(1335493923));
			this.layoutSettings = layoutSettings;
			// Every event type is enabled on the table so that OnMotionNotify receives pointer
			// motion during a drag.
			this.Events |= EventMask.AllEventsMask;
			this.MotionNotifyEvent += new MotionNotifyEventHandler(this.OnMotionNotify);
			// The settings object is overwritten with the constructor's size, so Width and Height
			// match the table from here on.
			this.layoutSettings.Width = new int?(cols);
			this.layoutSettings.Height = new int?(rows);
			// Adds one blank per cell, which makes every grid cell covered before any real entity
			// is placed.
			for (int x = 0; x < cols; ++x)
			{
				for (int index = 0; index < rows; ++index)
					this.AddEntity((ILayoutEntity<TEnt>)new BlankEntity<TEnt>(), x, index, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill);
			}
			this.AddBorderEntities(cols, rows);
		}

		public List<ILayoutEntity<TEnt>> Entities
		{
			get
			{
				// Leaves out the border entities. In a 3 by 2 grid, anything at X 3 or Y 2 is
				// skipped.
				return this.entities.FindAll((Predicate<ILayoutEntity<TEnt>>)(entity => entity.X != this.Width && !(entity.Y == this.Height)));
			}
		}

		public TEnt PanelSettings
		{
			get
			{
				return this.layoutSettings;
			}
			set
			{
				if ((object)value != null)
					this.SetSize(value.Width.Value, value.Height.Value);
				this.layoutSettings = value;
			}
		}

		public int Width
		{
			get
			{
				int? width = this.layoutSettings.Width;
				// A missing stored size counts as 1, so cell-size division and loops still have a
				// positive bound.
				return !width.HasValue ? 1 : width.GetValueOrDefault();
			}
		}

		public int Height
		{
			get
			{
				int? height = this.layoutSettings.Height;
				return !height.HasValue ? 1 : height.GetValueOrDefault();
			}
		}

		public bool IsDirty
		{
			get
			{
				return this.isDirty;
			}
			set
			{
				// IsDirtyChanged is raised only when the value actually changes, so repeated edits
				// raise it once.
				if (this.isDirty == value)
					return;
				this.isDirty = value;
				if (this.IsDirtyChanged == null)
					return;
				this.IsDirtyChanged((object)this, EventArgs.Empty);
			}
		}

		public event EventHandler IsDirtyChanged;

		public void SetSize(int w, int h)
		{
			// When shrinking, any entity that reaches past the new bounds is checked. If it is not
			// a blank, the method returns with nothing changed. Example: an entity at X 2 with
			// Width 2 covers columns 2 and 3, so shrinking to w 3 gives 2+2-1 = 3 >= 3 and the
			// resize is refused.
			if (this.Width > w || this.Height > h)
			{
				List<ILayoutEntity<TEnt>> blanksToRemove = new List<ILayoutEntity<TEnt>>();
				using (List<ILayoutEntity<TEnt>>.Enumerator enumerator = this.entities.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ILayoutEntity<TEnt> current = enumerator.Current;
						if (current.X + current.Width - 1 >= w || current.Y + current.Height - 1 >= h)
						{
							if (current is BlankEntity<TEnt>)
								blanksToRemove.Add(current);
							else
								return;
						}
					}
				}
				// Blanks are removed only after the scan, so the list is not changed while it is
				// being enumerated.
				foreach (ILayoutEntity<TEnt> entity in blanksToRemove)
					this.DetachEntity(entity, false);
			}
			ILayoutEntity<TEnt> borderEntity;
			// Removes the border strip that is still attached at the old size. Border entities
			// already removed above are no longer found and are skipped.
			for (int x = 0; x <= this.Width; ++x)
			{
				borderEntity = this.GetEntityAt(x, this.Height);
				if (borderEntity != null)
					this.DetachEntity(borderEntity, false);
			}
			for (int index = 0; index < this.Height; ++index)
			{
				borderEntity = this.GetEntityAt(this.Width, index);
				if (borderEntity != null)
					this.DetachEntity(borderEntity, false);
			}
			// Resizes the table to the new size plus the border row and column.
			this.Resize((uint)(h + 1), (uint)(w + 1));
			for (int x = 0; x < w; ++x)
			{
				for (int y = 0; y < h; ++y)
				{
					// Width and Height still return the old size here because the settings are
					// updated at the end, so only newly gained cells get blanks.
					if (x >= this.Width || y >= this.Height)
						this.AddEntity((ILayoutEntity<TEnt>)new BlankEntity<TEnt>(), x, y, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill);
				}
			}
			this.AddBorderEntities(w, h);
			this.layoutSettings.Width = new int?(w);
			this.layoutSettings.Height = new int?(h);
			this.IsDirty = true;
		}

		private void AddBorderEntities(int w, int h)
		{
			// Bottom strip: blanks in row h with height 1 that shrink vertically, so the strip
			// stays thin.
			for (int x = 0; x < w; ++x)
			{
				BlankEntity<TEnt> blankEntity = new BlankEntity<TEnt>();
				blankEntity.AbsoluteHeight = 1;
				blankEntity.Relief = ReliefStyle.None;
				this.AddEntity((ILayoutEntity<TEnt>)blankEntity, x, h, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill, AttachOptions.Shrink);
			}
			// Right strip: blanks in column w with width 1 that shrink horizontally.
			for (int y = 0; y < h; ++y)
			{
				BlankEntity<TEnt> blankEntity = new BlankEntity<TEnt>();
				blankEntity.AbsoluteWidth = 1;
				blankEntity.Relief = ReliefStyle.None;
				this.AddEntity((ILayoutEntity<TEnt>)blankEntity, w, y, AttachOptions.Shrink, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill);
			}
			BlankEntity<TEnt> cornerEntity = new BlankEntity<TEnt>();
			cornerEntity.AbsoluteWidth = 1;
			cornerEntity.AbsoluteHeight = 1;
			this.AddEntity((ILayoutEntity<TEnt>)cornerEntity, w, h, AttachOptions.Shrink, AttachOptions.Shrink);
		}

		public ILayoutEntity<TEnt> GetEntityAt(int xPos, int yPos)
		{
			// Returns the first entity whose rectangle covers the cell, or null when no entity
			// covers it, for example while a cell is detached during a move or lies outside the
			// table.
			foreach (ILayoutEntity<TEnt> entity in this.entities)
			{
				if (entity.X <= xPos && xPos < entity.X + entity.Width && (entity.Y <= yPos && yPos < entity.Y + entity.Height))
					return entity;
			}
			return (ILayoutEntity<TEnt>)null;
		}

		public int GetPositionsCount(bool countFree, bool countInUse)
		{
			// With both flags set, the raw list count is returned, including border entities. The
			// loop below skips column Width and row Height.
			if (countFree && countInUse)
				return this.entities.Count;
			int count = 0;
			foreach (ILayoutEntity<TEnt> entity in this.entities)
			{
				int? width;
				int x;
				if (!((width = this.layoutSettings.Width).GetValueOrDefault() == entity.X & width.HasValue))
				{
					int? height = this.layoutSettings.Height;
					x = entity.Y;
					if (!(height.GetValueOrDefault() == x & height.HasValue))
					{
						// Blanks count as free positions; any other entity counts as one position
						// in use, whatever its span.
						if (entity is BlankEntity<TEnt>)
						{
							if (countFree)
								++count;
						}
						else if (countInUse)
							++count;
					}
				}
			}
			return count;
		}

		public void AddEntity(ILayoutEntity<TEnt> entity, int xPos, int yPos, AttachOptions xAttach = (AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill), AttachOptions yAttach = (AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill))
		{
			Widget widget = entity as Widget;
			// Entities that are not widgets are ignored without error.
			if ((object)widget == null)
				return;
			// Any property change on the entity marks the layout dirty, through
			// OnEntityPropertyChanged.
			entity.PropertyChanged += new PropertyChangedEventHandler(this.OnEntityPropertyChanged);
			entity.SetPressMode(this.pressMode);
			// Plain pointer motion is turned off while button-held motion, presses, releases and
			// crossings are turned on, so the entity reports motion only during a drag.
			widget.Events &= ~EventMask.PointerMotionMask;
			widget.Events |= (EventMask.ButtonMotionMask | EventMask.Button1MotionMask | EventMask.Button2MotionMask | EventMask.Button3MotionMask | EventMask.ButtonPressMask | EventMask.ButtonReleaseMask | EventMask.EnterNotifyMask | EventMask.LeaveNotifyMask);
			widget.ButtonPressEvent += new ButtonPressEventHandler(this.OnEntityButtonPress);
			widget.ButtonReleaseEvent += new ButtonReleaseEventHandler(this.OnEntityButtonRelease);
			widget.EnterNotifyEvent += new EnterNotifyEventHandler(this.OnEntityEnterNotify);
			// Clears every cell the new entity will cover. A real occupant is first detached and
			// its area refilled with blanks. The blank now at that cell is then looked up again
			// and removed.
			for (int x = xPos; x < xPos + entity.Width; ++x)
			{
				for (int y = yPos; y < yPos + entity.Height; ++y)
				{
					ILayoutEntity<TEnt> entityAt = this.GetEntityAt(x, y);
					if (entityAt != null)
					{
						if (!(entityAt is BlankEntity<TEnt>))
						{
							this.DetachEntity(entityAt, true);
							entityAt = this.GetEntityAt(x, y);
						}
						this.DetachEntity(entityAt, false);
					}
				}
			}
			// Attaches the widget across Width columns and Height rows starting at xPos and yPos.
			this.Attach(widget, (uint)xPos, (uint)(xPos + entity.Width), (uint)yPos, (uint)(yPos + entity.Height), xAttach, yAttach, 0U, 0U);
			widget.Show();
			// The entity joins the list only after the clearing loop, so GetEntityAt there cannot
			// find the entity itself.
			this.entities.Add(entity);
			entity.X = xPos;
			entity.Y = yPos;
		}

		public void RemoveEntity(ILayoutEntity<TEnt> entity)
		{
			this.DetachEntity(entity, true);
		}

		private void DetachEntity(ILayoutEntity<TEnt> entity, bool fillWithBlanks)
		{
			// Entities not in the list, and non-widgets, are ignored, so detaching twice does
			// nothing.
			if (!this.entities.Contains(entity))
				return;
			Widget widget = entity as Widget;
			if ((object)widget == null)
				return;
			this.Remove(widget);
			this.entities.Remove(entity);
			entity.PropertyChanged -= new PropertyChangedEventHandler(this.OnEntityPropertyChanged);
			widget.ButtonPressEvent -= new ButtonPressEventHandler(this.OnEntityButtonPress);
			widget.ButtonReleaseEvent -= new ButtonReleaseEventHandler(this.OnEntityButtonRelease);
			widget.EnterNotifyEvent -= new EnterNotifyEventHandler(this.OnEntityEnterNotify);
			if (!fillWithBlanks)
				return;
			// Refills the vacated area using the entity's unchanged X, Y, Width and Height.
			for (int x = entity.X; x < entity.X + entity.Width; ++x)
			{
				for (int y = entity.Y; y < entity.Y + entity.Height; ++y)
					this.AddEntity((ILayoutEntity<TEnt>)new BlankEntity<TEnt>(), x, y, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill);
			}
		}

		public bool MoveEntity(ILayoutEntity<TEnt> entity, int xPos, int yPos)
		{
			// Returns false for unknown entities or when the position is unchanged.
			if (!this.entities.Contains(entity) || entity.X == xPos && entity.Y == yPos)
				return false;
			// The target area may hold blanks, the moved entity itself, or 1 by 1 entities, which
			// will be swapped. Any larger entity there makes the move fail before anything
			// changes.
			for (int x = xPos; x < xPos + entity.Width; ++x)
			{
				for (int index = yPos; index < yPos + entity.Height; ++index)
				{
					ILayoutEntity<TEnt> entityAt;
					if ((entityAt = this.GetEntityAt(x, index)) != null && !(entityAt is BlankEntity<TEnt>) && entityAt != entity && (entityAt.Width != 1 || entityAt.Height != 1))
						return false;
				}
			}
			// Detached without blanks, leaving the old cells empty so displaced entities can fill
			// them.
			this.DetachEntity(entity, false);
			// Collects and detaches every occupant of the target cells, in column-then-row order.
			List<ILayoutEntity<TEnt>> displacedEntities = new List<ILayoutEntity<TEnt>>();
			for (int x = xPos; x < xPos + entity.Width; ++x)
			{
				for (int index = yPos; index < yPos + entity.Height; ++index)
				{
					ILayoutEntity<TEnt> entityAt = this.GetEntityAt(x, index);
					if (entityAt != null)
					{
						displacedEntities.Add(entityAt);
						this.DetachEntity(entityAt, false);
					}
				}
			}
			// Stored before AddEntity, which overwrites X and Y.
			int oldX = entity.X;
			int oldY = entity.Y;
			this.AddEntity(entity, xPos, yPos, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill);
			// Fills the old cells that the moved entity no longer covers with the displaced
			// entities in order. Example: 1 by 1 A at (0,0) moves onto 1 by 1 B at (1,0); B is
			// detached, A is attached at (1,0), and B fills the empty (0,0), so the two swap.
			for (int x = oldX; x < oldX + entity.Width && displacedEntities.Count != 0; ++x)
			{
				for (int index = oldY; index < oldY + entity.Height; ++index)
				{
					ILayoutEntity<TEnt> entityAt = this.GetEntityAt(x, index);
					if (entityAt == null || entityAt != entity)
					{
						this.AddEntity(displacedEntities[0], x, index, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill);
						displacedEntities.RemoveAt(0);
						if (displacedEntities.Count == 0)
							break;
					}
				}
			}
			this.IsDirty = true;
			return true;
		}

		public bool ResizeEntity(ILayoutEntity<TEnt> entity, int width, int height)
		{
			if (!this.entities.Contains(entity))
				return false;
			// A resize to the current size succeeds but does not mark the layout dirty.
			if (entity.Width == width && entity.Height == height)
				return true;
			bool spaceFree = true;
			// When both dimensions grow, a non-blank entity in the corner region beyond both old
			// edges makes the whole resize fail.
			if (entity.Width < width && entity.Height < height)
			{
				for (int x = entity.X + entity.Width; x < entity.X + width & spaceFree; ++x)
				{
					for (int y = entity.Y + entity.Height; y < entity.Y + height; ++y)
					{
						ILayoutEntity<TEnt> entityAt = this.GetEntityAt(x, y);
						if (entityAt != null && !(entityAt is BlankEntity<TEnt>))
						{
							spaceFree = false;
							break;
						}
					}
				}
				if (!spaceFree)
					return false;
			}
			if (entity.Width < width)
			{
				// Scans new columns over the current rows, and at the first blocked column clamps
				// width to stop before it. Example: X 0, Width 1, requested width 3, real entity
				// in column 2: width becomes 2.
				for (int x = entity.X + entity.Width; x < entity.X + width && spaceFree; ++x)
				{
					for (int y = entity.Y; y < entity.Y + entity.Height; ++y)
					{
						ILayoutEntity<TEnt> entityAt = this.GetEntityAt(x, y);
						if (entityAt != null && !(entityAt is BlankEntity<TEnt>))
						{
							spaceFree = false;
							break;
						}
					}
					if (!spaceFree)
						width = x - entity.X;
				}
			}
			// Reset so a width clamp does not stop the height scan.
			spaceFree = true;
			if (entity.Height < height)
			{
				// Scans new rows over the old width and clamps height at the first blocked row,
				// the same way as for width.
				for (int y = entity.Y + entity.Height; y < entity.Y + height && spaceFree; ++y)
				{
					for (int x = entity.X; x < entity.X + entity.Width; ++x)
					{
						ILayoutEntity<TEnt> entityAt = this.GetEntityAt(x, y);
						if (entityAt != null && !(entityAt is BlankEntity<TEnt>))
						{
							spaceFree = false;
							break;
						}
					}
					if (!spaceFree)
						height = y - entity.Y;
				}
			}
			if (entity.Width < width || entity.Height < height)
			{
				// Removes the blanks in cells the grown rectangle gains, which are outside the old
				// rectangle.
				for (int x = entity.X; x < entity.X + width; ++x)
				{
					for (int y = entity.Y; y < entity.Y + height; ++y)
					{
						if (x >= entity.X + entity.Width || y >= entity.Y + entity.Height)
						{
							ILayoutEntity<TEnt> entityAt = this.GetEntityAt(x, y);
							if (entityAt != null)
								this.DetachEntity(entityAt, false);
						}
					}
				}
			}
			// The entity is detached and reattached so that the table span matches the new Width
			// and Height set in between.
			this.DetachEntity(entity, false);
			int oldWidth = entity.Width;
			int oldHeight = entity.Height;
			entity.Width = width;
			entity.Height = height;
			this.AddEntity(entity, entity.X, entity.Y, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill);
			// When a dimension shrinks, every cell of the old rectangle that is now uncovered gets
			// a blank.
			if (oldWidth > width || oldHeight > height)
			{
				for (int x = entity.X; x < entity.X + oldWidth; ++x)
				{
					for (int y = entity.Y; y < entity.Y + oldHeight; ++y)
					{
						if (x >= entity.X + entity.Width || y >= entity.Y + entity.Height)
						{
							if (this.GetEntityAt(x, y) == null)
								this.AddEntity((ILayoutEntity<TEnt>)new BlankEntity<TEnt>(), x, y, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill);
						}
					}
				}
			}
			this.IsDirty = true;
			return true;
		}

		public void SetBlankActionImage(Assembly imgAsm, string imgResource)
		{
			foreach (ILayoutEntity<TEnt> entity in this.entities)
			{
				// Only blanks inside the grid get the image, so the border strip stays plain. A
				// null image is passed when the assembly or resource name is missing.
				if (entity is BlankEntity<TEnt> && entity.X != this.Width && entity.Y != this.Height)
				{
					Gtk.Image image = (Gtk.Image)null;
					if (imgAsm != (Assembly)null && !string.IsNullOrEmpty(imgResource))
						image = ComponentHelper.LoadImage(imgAsm, imgResource);
					entity.SetActionImage(image);
				}
			}
		}

		public void SetBlankEntityImage(Assembly imgAsm, string imgResource)
		{
			foreach (ILayoutEntity<TEnt> entity in this.entities)
			{
				if (entity is BlankEntity<TEnt> && entity.X != this.Width && entity.Y != this.Height)
				{
					Gtk.Image image = (Gtk.Image)null;
					if (imgAsm != (Assembly)null && !string.IsNullOrEmpty(imgResource))
						image = ComponentHelper.LoadImage(imgAsm, imgResource);
					entity.SetEntityImage(image);
				}
			}
		}

		public void SetEntityDragMode(DragMode value)
		{
			if (this.dragMode == value)
				return;
			this.dragMode = value;
			// Pushes the mode onto every current entity. AddEntity applies only the press mode to
			// entities added later.
			foreach (ILayoutEntity<TEnt> entity in this.entities)
				entity.SetDragMode(value);
		}

		public void SetEntityPressMode(PressMode value)
		{
			if (this.pressMode == value)
				return;
			this.pressMode = value;
			foreach (ILayoutEntity<TEnt> entity in this.entities)
				entity.SetPressMode(value);
		}

		public void SetEntityImage(Assembly imgAsm, string imgResource)
		{
			foreach (ILayoutEntity<TEnt> entity in this.entities)
			{
				if (!(entity is BlankEntity<TEnt>))
				{
					Gtk.Image image = (Gtk.Image)null;
					if (imgAsm != (Assembly)null && !string.IsNullOrEmpty(imgResource))
						image = ComponentHelper.LoadImage(imgAsm, imgResource);
					entity.SetEntityImage(image);
				}
			}
		}

		public void SetActionImage(Assembly imgAsm, string imgResource)
		{
			foreach (ILayoutEntity<TEnt> entity in this.entities)
			{
				if (!(entity is BlankEntity<TEnt>))
				{
					Gtk.Image image = (Gtk.Image)null;
					if (imgAsm != (Assembly)null && !string.IsNullOrEmpty(imgResource))
						image = ComponentHelper.LoadImage(imgAsm, imgResource);
					entity.SetActionImage(image);
				}
			}
		}

		public void SaveSettings()
		{
			// Commits each real entity's settings, then the grid's own settings, and then clears
			// the dirty flag.
			foreach (ILayoutEntity<TEnt> entity in this.entities)
			{
				if (!(entity is BlankEntity<TEnt>))
					entity.ButtonSettings.CommitChanges();
			}
			this.layoutSettings.CommitChanges();
			this.IsDirty = false;
		}

		[ConnectBefore]
		private void OnMotionNotify(object sender, MotionNotifyEventArgs e)
		{
			// Converts the event position into table coordinates using the offset of the entity
			// the pointer last entered or was moved with.
			int xSource = (int)e.Event.X + this.offsetX;
			int ySource = (int)e.Event.Y + this.offsetY;
			Widget widget = this.draggedEntity as Widget;
			// Motion matters only while an entity is being dragged.
			if ((object)widget == null)
				return;
			ILayoutEntity<TEnt> hoveredEntity = (ILayoutEntity<TEnt>)null;
			using (List<ILayoutEntity<TEnt>>.Enumerator enumerator = this.entities.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ILayoutEntity<TEnt> current = enumerator.Current;
					Widget entityWidget = current as Widget;
					if ((object)entityWidget != null && entityWidget.Allocation.Contains(xSource, ySource))
					{
						hoveredEntity = current;
						break;
					}
				}
			}
			// Motion over no entity's allocation is ignored.
			if (hoveredEntity == null)
				return;
			// Cell size is the allocation minus one pixel and the spacing, divided by the cell
			// count. Example: width 301, spacing 0, Width 3 gives 100, so pointer x 250 falls in
			// column 2.
			int cellWidth = (this.Allocation.Width - 1 - (int)this.ColumnSpacing) / this.Width;
			int cellHeight = (this.Allocation.Height - 1 - (int)this.RowSpacing) / this.Height;
			int column = xSource / cellWidth;
			int row = ySource / cellHeight;
			switch (this.dragMode)
			{
				case DragMode.Move:
					// No change while the pointer is still over the dragged entity.
					if ((object)hoveredEntity == (object)this.draggedEntity)
						break;
					int newX;
					// Pointer left of the entity: the left edge moves to the pointer column.
					// Pointer past the right edge: the right edge moves to that column, clamped to
					// the grid. Example: X 0, Width 2, column 3, grid Width 5 gives min(2, 3) = 2.
					if (this.draggedEntity.X > column)
						newX = Math.Max(column, 0);
					else
						newX = this.draggedEntity.X + this.draggedEntity.Width <= column ? Math.Min(column - this.draggedEntity.Width + 1, this.Width - this.draggedEntity.Width) : this.draggedEntity.X;
					int newY;
					if (this.draggedEntity.Y > row)
						newY = Math.Max(row, 0);
					else
						newY = this.draggedEntity.Y + this.draggedEntity.Height <= row ? Math.Min(row - this.draggedEntity.Height + 1, this.Height - this.draggedEntity.Height) : this.draggedEntity.Y;
					// The new offset is computed from the current allocation plus the cell shift,
					// before the move, and is applied only if MoveEntity succeeds.
					int newOffsetX = widget.Allocation.Location.X + (newX - this.draggedEntity.X) * cellWidth;
					int newOffsetY = widget.Allocation.Location.Y + (newY - this.draggedEntity.Y) * cellHeight;
					if (!this.MoveEntity(this.draggedEntity, newX, newY))
						break;
					this.offsetX = newOffsetX;
					this.offsetY = newOffsetY;
					break;
				case DragMode.Resize:
					// The span runs from the entity's origin to the pointer cell inclusive, at
					// least 1 and clamped to the grid. Example: X 1, column 3, grid Width 4 gives
					// min(3, 3) = 3.
					int newWidth = Math.Max(column - this.draggedEntity.X + 1, 1);
					int newHeight = Math.Max(row - this.draggedEntity.Y + 1, 1);
					int width = Math.Min(newWidth, this.Width - this.draggedEntity.X);
					int height = Math.Min(newHeight, this.Height - this.draggedEntity.Y);
					if (!this.ResizeEntity(this.draggedEntity, width, height))
						break;
					this.offsetX = widget.Allocation.Location.X;
					this.offsetY = widget.Allocation.Location.Y;
					break;
			}
		}

		[ConnectBefore]
		private void OnEntityButtonPress(object sender, ButtonPressEventArgs e)
		{
			// The sender is cast straight to an entity, since AddEntity subscribes this handler
			// only on entity widgets.
			this.pressedEntity = (ILayoutEntity<TEnt>)sender;
			if (this.dragMode != DragMode.None)
			{
				this.draggedEntity = this.pressedEntity;
				Widget widget = (Widget)this.draggedEntity;
				this.offsetX = widget.Allocation.Location.X;
				this.offsetY = widget.Allocation.Location.Y;
				// The press point is stored in table coordinates so that release can tell a click
				// from a drag.
				this.pressPoint.X = (int)e.Event.X + this.offsetX;
				this.pressPoint.Y = (int)e.Event.Y + this.offsetY;
				this.GdkWindow.Cursor = dragCursor;
				// Marks the press handled so default handlers do not process it while dragging.
				e.RetVal = (object)true;
			}
			// A connection-lost exception raised by a subscriber is shown as a message and
			// swallowed; any other exception is rethrown.
			try
			{
				if (this.ButtonPressed == null)
					return;
				this.ButtonPressed(sender, e);
			}
			catch (Exception ex)
			{
				if (PresentationDomain.ShowDatabaseConnectionLostMessage(ex))
					return;
				throw;
			}
		}

		[ConnectBefore]
		private void OnEntityButtonRelease(object sender, ButtonReleaseEventArgs e)
		{
			// Ignores a release without a recorded press.
			if (this.pressedEntity == null)
				return;
			bool activated = false;
			if (this.draggedEntity != null)
			{
				Point location = new Point()
				{
					X = (int)e.Event.X + this.offsetX,
					Y = (int)e.Event.Y + this.offsetY
				};
				ButtonEntity<TEnt> buttonEntity = this.draggedEntity as ButtonEntity<TEnt>;
				// A release less than 2 pixels from the press point on a button entity counts as a
				// click: the button is activated and ButtonReleased is not raised.
				if ((object)buttonEntity != null && Math.Abs(this.pressPoint.X - location.X) < 2 && Math.Abs(this.pressPoint.Y - location.Y) < 2)
				{
					((Widget)buttonEntity).Activate();
					activated = true;
				}
				this.draggedEntity = (ILayoutEntity<TEnt>)null;
				this.offsetX = 0;
				this.offsetY = 0;
				// A null cursor brings back the window's default pointer after the drag.
				this.GdkWindow.Cursor = (Cursor)null;
				e.RetVal = (object)true;
			}
			if (!activated)
			{
				try
				{
					if (this.ButtonReleased != null)
						this.ButtonReleased(sender, e);
				}
				catch (Exception ex)
				{
					if (!PresentationDomain.ShowDatabaseConnectionLostMessage(ex))
						throw;
				}
			}
			this.pressedEntity = (ILayoutEntity<TEnt>)null;
		}

		private void OnEntityEnterNotify(object sender, EnterNotifyEventArgs e)
		{
			Widget widget = sender as Widget;
			if (sender as ILayoutEntity<TEnt> == null || (object)widget == null)
				return;
			// Updates the offset to the entered widget's origin, so later motion coordinates map
			// into the table.
			this.offsetX = widget.Allocation.Location.X;
			this.offsetY = widget.Allocation.Location.Y;
		}

		private void OnEntityPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.IsDirty = true;
		}

		public override void Dispose()
		{
			// After the table is disposed, every tracked entity, border blanks included, is
			// disposed and the list is emptied.
			base.Dispose();
			foreach (ILayoutEntity<TEnt> entity in this.entities)
				entity.Dispose();
			this.entities.Clear();
		}
	}
}
