/*
 * A print-preview widget that doubles as a form layout editor: a left click selects the element
 * under the pointer, drag-and-drop moves the selection or inserts a new element, and clipboard
 * methods cut, copy, paste and delete. Hit testing, placement and outline sizes all turn form
 * coordinates into pixels using margins, zoom, scroll offsets and the visible page rectangles.
 * Drag motion computes a hover placeholder and an outline of the target parent, which the expose
 * handler paints along with a red dashed outline of the selection. Drops and pastes go through
 * AddChild, which sets Dirty (this reprints the document) and re-selects the inserted element;
 * selection and Dirty changes raise PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cairo;
using Gdk;
using Gtk;
using Action = System.Action;
using Task = System.Threading.Tasks.Task;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Component.Printing;
using Context = Cairo.Context;
using DragMotionHandler = Gtk.DragMotionHandler;
using Drag = Gtk.Drag;
using FormObject = Warehouse.Component.Documenting.FormObject;
using Object = System.Object;
using PointD = Warehouse.Business.Geometry.PointD;
using Rectangle = Cairo.Rectangle;
using Table = Warehouse.Component.Documenting.Table;

namespace Warehouse.DocumentDesigner
{
	public class DesignerPrintPreview : PrintPreview, INotifyPropertyChanged
	{
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Properties

		/// <summary>
		/// Only a different document reference is applied, and the selection is then reset to that
		/// document's whole form, so it never points into the previous document.
		/// </summary>
		public override GtkFormPrintDocument Document
		{
			get { return base.Document; }
			set
			{
				if (!ReferenceEquals(Document, value))
				{
					base.Document = value;
					SelectedDocElement = Document.FormToPrint;
				}
			}
		}

		/// <summary>
		/// A null value clears the selection; a non-selectable element is ignored without notice.
		/// Notification and redraw happen only when the value actually changes.
		/// </summary>
		public FormDrawableObject SelectedDocElement
		{
			get { return selectedDocElement; }
			set
			{
				if (selectedDocElement != value)
				{
					if (value == null || value.Selectable)
					{
						selectedDocElement = value;
						OnPropertyChanged(StringDecoder.Decode(-653587543));
						QueueDraw();
					}
				}
			}
		}

		public bool Dirty
		{
			get { return _dirty; }
			// Setting true reprints the preview at once so edits show up. The change is announced
			// on every set, even when the value is unchanged.
			set
			{
				_dirty = value;

				if (_dirty)
					PrintDocument(false);

				OnPropertyChanged(StringDecoder.Decode(-653587536));
			}
		}

		#endregion

		#region Constructors

		public DesignerPrintPreview()
			: base()
		{
			CanFocus = true;

			// One application-local target serves as both source and destination. Drags may start
			// with button 1 or 3 as copy or move, but drops are accepted only as move.
			var table = new TargetEntry(StringDecoder.Decode(-653587254), TargetFlags.App, 0);
			Gtk.TargetEntry[] targetEntries = { table };
			Drag.SourceSet(this, ModifierType.Button1Mask | ModifierType.Button3Mask, targetEntries, Gdk.DragAction.Move | Gdk.DragAction.Copy);
			Drag.DestSet(this, DestDefaults.Highlight | DestDefaults.Drop | DestDefaults.Motion, targetEntries, Gdk.DragAction.Move);
			// A failed drag would otherwise leave the last placeholder and parent outline in
			// place.
			DragFailed += OnDragFailed;
		}

		#endregion

		#region Drawing & Placeholders Handling

		protected override void OnDrawingAreaExposeEvent(Object o, ExposeEventArgs args)
		{
			base.OnDrawingAreaExposeEvent(o, args);

			// Every overlay position depends on the zoom, so nothing is drawn until the drawing
			// scale is valid.
			if (!Document.DrawingScaleIsValid)
				return;

			using (Context ctx = Gdk.CairoHelper.Create(args.Event.Window))
			{
				// The selection is outlined only when its last page is in the page cache.
				if ((selectedDocElement != null) && (pageCache.ContainsKey(selectedDocElement.Distribution.GetLastPage(Document.PageColumns))))
				{
					PointD selectedLocation = GetStart(selectedDocElement);
					// Adds back the scroll offsets that GetStart subtracted.
					var rect = new Rectangle(
						selectedLocation.X + scrollWindow.Hadjustment.Value,
						selectedLocation.Y + myVAdjustment.Value,
						GetDrawableWidth(selectedDocElement),
						GetDrawableHeight(selectedDocElement)
					);

					// Skipped when it matches the drag parent outline, so only the black dashed
					// outline shows there.
					if (rect.Width > 0 && rect.Height > 0 && rect != dragParentRectangle)
					{
						ctx.LineWidth = 1;
						ctx.SetColor(Component.Colors.Red);
						ctx.SetDash(new[] { 3.0 }, 1);
						ctx.Rectangle(rect);

						ctx.Stroke();
					}
				}

				if (hoverPlaceholder.Width > 0 && hoverPlaceholder.Height > 0)
				{
					ctx.LineWidth = 1;
					ctx.SetColor(Component.Colors.Blue);
					// An empty dash array turns off the dashing left on this context by the red
					// outline.
					ctx.SetDash(new double[] { }, 0);
					ctx.Rectangle(hoverPlaceholder);
					ctx.Stroke();
				}

				if (dragParentRectangle.Width > 0 && dragParentRectangle.Height > 0)
				{
					ctx.LineWidth = 1;
					ctx.SetColor(Component.Colors.Black);
					ctx.SetDash(new[] { 3.0 }, 1);
					ctx.Rectangle(dragParentRectangle);
					ctx.Stroke();
				}
			}
		}

		/// <summary>
		/// Every page column the element crosses adds the left and right margins plus a 10 unit
		/// gap. Example: width 300, columns 0 to 1, margins 20 and 20, zoom 0.5 give (300 + 1 × 50)
		/// × 0.5 = 175.
		/// </summary>
		private double GetDrawableWidth(FormDrawableObject element)
		{
			PageDistribution dist = element.Distribution;
			MarginsI margins = Document.FormToPrint.PageMargins;

			return (element.ActualSize.Width + ((dist.RightColumn - dist.LeftColumn) * (margins.Left + margins.Right + 10))) * FormZoomX;
		}

		/// <summary>
		/// Every page row crossed adds both vertical margins, the 10 unit gap and the header and
		/// footer heights; a missing header or footer counts as 0.
		/// </summary>
		private double GetDrawableHeight(FormDrawableObject element)
		{
			PageDistribution dist = element.Distribution;
			Section header = Document.FormToPrint.PageHeader;
			Section footer = Document.FormToPrint.PageFooter;
			MarginsI margins = Document.FormToPrint.PageMargins;

			return (element.ActualSize.Height + ((dist.LowerRow - dist.UpperRow) * (margins.Top + margins.Bottom + 10 + (header == null ? 0 : header.ActualSize.Height) + (footer == null ? 0 : footer.ActualSize.Height)))) * FormZoomY;
		}

		/// <summary>
		/// When none of the selection's pages fall in the shown range (StartPage to StartPage +
		/// Rows × Columns), the view jumps to its first page.
		/// </summary>
		public void EnsureSelectedVisible()
		{
			if (selectedDocElement != null && !selectedDocElement.Distribution.IsInAnyPage(Columns, StartPage, StartPage + (Rows * Columns)))
				StartPage = selectedDocElement.Distribution.GetFirstPage(Columns);
		}

		#endregion

		#region Drag & Drop, Clipboard & Selection Handling

		/// <summary>
		/// Both rectangles are reset on every motion event, so each early return leaves nothing
		/// highlighted.
		/// </summary>
		protected override bool OnDragMotion(DragContext context, int x, int y, uint time)
		{
			hoverPlaceholder = new Rectangle();
			dragParentRectangle = new Rectangle();
			QueueDraw();

			Widget source = Drag.GetSourceWidget(context);

			// A drag from this widget or from any TreeView moves the current selection. Any other
			// source supplies a Type under the key typeof(FormDrawableObject) that is
			// instantiated.
			bool dragging = source == this || source is TreeView;

			if (dragging && selectedDocElement == null)
				return base.OnDragMotion(context, x, y, time);

			FormDrawableObject coveredEl = GetElementAt(x, y);

			// When moving, a covered element with no parent gives no placeholder.
			if (coveredEl == null || (dragging && coveredEl.Parent == null))
				return base.OnDragMotion(context, x, y, time);

			// A new instance is created on each motion event only to ask which parent it allows.
			FormDrawableObject newEl = dragging ? selectedDocElement : (FormDrawableObject)Activator.CreateInstance((Type)source.Data[typeof(FormDrawableObject)]);
			var parent = coveredEl as FormDrawableContainer ?? (FormDrawableContainer)coveredEl.Parent;

			parent = newEl.GetAllowedParent(parent);

			// Dropping into the moved element's own subtree would create a cycle, so it is
			// refused.
			if (parent == null || parent.IsDescendantOf(newEl))
				return base.OnDragMotion(context, x, y, time);

			PointD parentPos = GetStart(parent);
			dragParentRectangle = new Rectangle(parentPos.X, parentPos.Y, GetDrawableWidth(parent), GetDrawableHeight(parent));

			// Over the container itself the placeholder sits at the pointer, sized like the moved
			// element or 50 × 20 form units for a new one.
			if (coveredEl == parent)
			{
				hoverPlaceholder = new Rectangle(x, y, dragging ? newEl.ActualSize.Width * FormZoomX : 50 * FormZoomX, dragging ? newEl.ActualSize.Height * FormZoomY : 20 * FormZoomY);
			}
			else
			{
				// Otherwise the placeholder is a bar on the near or far edge of the parent's
				// direct child under the pointer. Example (LeftToRight, zoom 1): child Y 100,
				// height 40, pointer y 115 ≤ 120, so the bar is centred on the top edge at Y 90.
				FormDrawableObject covered = coveredEl.GetParentBelow(parent);
				PointD coveredPos = GetStart(covered);
				double coveredWidth = covered.ActualSize.Width * FormZoomX;
				double coveredHeight = covered.ActualSize.Height * FormZoomY;

				switch (parent.ChildDistribution)
				{
					case ObjectStyle.ChildDistribution.LeftToRight:
						{
							double width = covered.ActualSize.Width * FormZoomX;
							double height = 20 * FormZoomY;
							bool isBefore = y <= coveredPos.Y + (coveredHeight / 2);
							hoverPlaceholder = new Rectangle(coveredPos.X, coveredPos.Y + (isBefore ? 0 : coveredHeight) - (height / 2), width, height);

							break;
						}

					case ObjectStyle.ChildDistribution.TopToBottom:
						{
							double width = 50 * FormZoomX;
							double height = covered.ActualSize.Height * FormZoomY;
							bool isBefore = x <= coveredPos.X + (coveredWidth / 2);
							hoverPlaceholder = new Rectangle(coveredPos.X + (isBefore ? 0 : coveredWidth) - (width / 2), coveredPos.Y, width, height);

							break;
						}

					// Other distributions cover the whole child.
					default:
						{
							double width = covered.ActualSize.Width * FormZoomX;
							double height = covered.ActualSize.Height * FormZoomY;
							hoverPlaceholder = new Rectangle(coveredPos.X, coveredPos.Y, width, height);

							break;
						}
				}
			}

			QueueDraw();

			return base.OnDragMotion(context, x, y, time);
		}

		protected override bool OnDragDrop(DragContext context, int x, int y, uint time)
		{
			Widget source = Drag.GetSourceWidget(context);

			FormDrawableObject target = GetElementAt(x, y);

			if (target == null)
				return base.OnDragDrop(context, x, y, time);

			// The base handler runs before the insertion, and its result is returned whatever the
			// insertion does.
			bool ret = base.OnDragDrop(context, x, y, time);

			FormDrawableObject newEl;

			if (source == this || source is TreeView)
			{
				if (selectedDocElement == null)
					return ret;

				newEl = selectedDocElement;
			}
			else
			{
				newEl = (FormDrawableObject)Activator.CreateInstance((Type)source.Data[typeof(FormDrawableObject)]);
			}

			if (target is FormDrawableContainer container)
				HandleDropOnContainer(x, y, container, newEl);
			else
				HandleDropOnChild(x, y, target, newEl);

			hoverPlaceholder = new Rectangle();
			dragParentRectangle = new Rectangle();

			return ret;
		}

		/// <summary>
		/// The index is the number of children whose start lies above (LeftToRight) or left of
		/// (TopToBottom) the pointer. Example: child starts at Y 10, 60 and 110 with pointer y 80
		/// give index 2. Other distributions insert at index 0.
		/// </summary>
		private void HandleDropOnContainer(int x, int y, FormDrawableContainer container, FormDrawableObject newEl)
		{
			int localX = x, localY = y;
			
			int pos = 0;
			FormDrawableContainer parent = newEl.GetAllowedParent(container);

			if (parent == null)
				return;

			switch (parent.ChildDistribution)
			{
				case ObjectStyle.ChildDistribution.LeftToRight:
					pos += parent.Children.OfType<FormDrawableObject>().Select(GetStart).Count(e => localY > e.Y);
					break;

				case ObjectStyle.ChildDistribution.TopToBottom:
					pos += parent.Children.OfType<FormDrawableObject>().Select(GetStart).Count(e => localX > e.X);
					break;
			}

			AddChild(parent, pos, newEl);
		}

		/// <summary>
		/// The new element goes before or after the target, depending on which half of it holds the
		/// pointer; other distributions always insert after.
		/// </summary>
		private void HandleDropOnChild(int x, int y, FormDrawableObject child, FormDrawableObject newEl)
		{
			int localX = x, localY = y;
			
			var parent = newEl.GetAllowedParent((FormDrawableContainer)child.Parent);

			if (parent == null)
				return;

			bool isBefore;
			PointD childPos = GetStart(child);

			switch (parent.ChildDistribution)
			{
				case ObjectStyle.ChildDistribution.LeftToRight:
					isBefore = localY <= childPos.Y + (child.ActualSize.Height * FormZoomY / 2);
					break;

				case ObjectStyle.ChildDistribution.TopToBottom:
					isBefore = localX <= childPos.X + (child.ActualSize.Width * FormZoomX / 2);
					break;

				default:
					isBefore = false;
					break;
			}

			// GetChildIndex gives -1 when the target is not under the parent, and Math.Max then
			// turns that case into index 0.
			int childIndex = GetChildIndex(parent, child);

			AddChild(parent, Math.Max(childIndex + (isBefore ? 0 : 1), 0), newEl);
		}

		/// <summary>
		/// A table cell is never inserted here; dropping one onto another cell of the same table
		/// reorders rows or columns instead. All other elements are detached, resized, inserted and
		/// re-bound to the new container's fields.
		/// </summary>
		public void AddChild(FormDrawableContainer container, int index, FormDrawableObject child)
		{
			if (container.IsDescendantOf(child))
				return;

			if (child is TableCell cell)
			{
				if (!SwitchTableColumns(container, ref child))
					return;
			}
			else
			{
				FormDrawableObject oldParent = (FormDrawableObject)child.Parent;
				child.Parent = null;

				AddAppropriateSizing(container, child);

				// An index past the end appends, since Insert accepts at most Count.
				if (index > container.Children.Count)
					container.Children.Add(child);
				else
					container.Children.Insert(index, child);

				if (container.BindableFields != null)
					child.RefreshBoundFields(container.BindableFields);

				container.QueueAllocate();
				// The former parent is re-laid out as well, since it has lost a child.
				oldParent?.QueueAllocate();
			}

			Dirty = true;
			SelectedDocElement = null; //  dirty hack to avoid conflicts in properties panel
			SelectedDocElement = child;
			QueueDraw();
		}

		/// <summary>
		/// Works only from one cell to another cell of the same table. With no SourceTable the
		/// children themselves move: a row when both cells share a column, otherwise one cell in
		/// every row. With a SourceTable the column definition moves, and o is rebound to the cell
		/// at the new position.
		/// </summary>
		private static bool SwitchTableColumns(FormDrawableContainer xDest, ref FormDrawableObject o)
		{
			if (o.Parent == null || !(xDest is TableCell))
				return false;

			TableCell source = (TableCell)o;
			TableCell dest = (TableCell)xDest;

			if (source.Parent.Parent != dest.Parent.Parent)
				return false;

			var table = (Table)source.Parent.Parent;

			TableColumn column = table.Columns[source.ParentPosition];

			if (string.IsNullOrEmpty(table.SourceTable))
			{
				if (source.ParentPosition == dest.ParentPosition)
				{
					FormDrawableContainer srcRow = (FormDrawableContainer)source.Parent;
					FormObject srcCell = table.Children[srcRow.ParentPosition];

					FormDrawableContainer destRow = (FormDrawableContainer)dest.Parent;
					// The row is placed before the target only when the target is first or
					// directly above the source. Example: source row 3, target row 1 gives
					// RemoveAt(3), then Insert(2).
					bool isBefore = destRow.ParentPosition == 0 || destRow.ParentPosition == srcRow.ParentPosition - 1;

					table.Children.RemoveAt(srcRow.ParentPosition);
					table.Children.Insert(destRow.ParentPosition + (isBefore ? 0 : 1), srcCell);
				}
				else
				{
					int fromPos = source.ParentPosition;
					int toPos = dest.ParentPosition;

					foreach (FormDrawableContainer clmn in table.Children)
					{
						var oldCell = (FormDrawableObject)clmn.Children[fromPos];
						var newCell = (FormDrawableObject)clmn.Children[toPos];

						bool isBefore = newCell.ParentPosition == 0 || newCell.ParentPosition == oldCell.ParentPosition - 1;
						clmn.Children.RemoveAt(oldCell.ParentPosition);
						clmn.Children.Insert(newCell.ParentPosition + (isBefore ? 0 : 1), oldCell);
					}
				}
			}
			else
			{
				bool isBefore = dest.ParentPosition == 0 || dest.ParentPosition == source.ParentPosition - 1;
				// The row index is read before RemoveAt, which makes the rows again.
				int rowPos = ((FormDrawableObject)dest.Parent).ParentPosition;
				table.Columns.RemoveAt(source.ParentPosition);

				// The index is reduced by one when moving right, to allow for the removal.
				// Example: source 1, target 3 gives 3 + 1 − 1 = 3; source 3, target 2 gives 2.
				int pos = dest.ParentPosition + (isBefore ? 0 : 1) - (dest.ParentPosition > source.ParentPosition ? 1 : 0);
				table.Columns.Insert(pos, column);
				table.QueueAllocate();

				var destRow = (FormDrawableContainer)table.Children[rowPos];
				o = (FormDrawableObject)destRow.Children[pos];
			}

			return true;
		}

		/// <summary>
		/// The moved selection keeps its own style. New or pasted elements take the parent's sizing
		/// on the axis the container stacks along, or on both for tables.
		/// </summary>
		private void AddAppropriateSizing(FormDrawableContainer parent, FormObject o)
		{
			if (o == selectedDocElement)
				return;

			switch (parent.ChildDistribution)
			{
				case ObjectStyle.ChildDistribution.LeftToRight:
					ForceWidth(o, parent);
					return;

				case ObjectStyle.ChildDistribution.TopToBottom:
					ForceHeight(o, parent);
					return;

				case ObjectStyle.ChildDistribution.Table:
					ForceWidth(o, parent);
					ForceHeight(o, parent);
					return;
			}
		}

		/// <summary>
		/// A live hover placeholder means the drop came from a drag, so the element also gets the
		/// placeholder's default width of 50.
		/// </summary>
		private void ForceHeight(FormObject element, FormObject parent)
		{
			if (hoverPlaceholder.Width > 0)
				element.Style.Width = 50;

			element.Style.RelativeHeight = parent.Style.RelativeHeight;
			element.Style.Height = parent.Style.Height;

			//  default to 100% height if parent had the defaults
			if ((element.Style.RelativeHeight ?? 0) == 0 && (element.Style.Height ?? 0) == 0)
				element.Style.RelativeHeight = 100;
		}

		/// <summary>
		/// With no width set on either side, the copied values are replaced by 100% relative width.
		/// A live placeholder also sets height to 20.
		/// </summary>
		private void ForceWidth(FormObject element, FormObject parent)
		{
			element.Style.RelativeWidth = parent.Style.RelativeWidth;
			element.Style.Width = parent.Style.Width;

			//  default to 100% width if parent had the defaults
			if ((element.Style.RelativeWidth ?? 0) == 0 && (element.Style.Width ?? 0) == 0)
				element.Style.RelativeWidth = 100;

			if (hoverPlaceholder.Height > 0)
				element.Style.Height = 20;
		}

		/// <summary>
		/// Walks up from child until it reaches the ancestor that is a direct child of container.
		/// </summary>
		private static int GetChildIndex(FormDrawableContainer container, FormObject child)
		{
			for (FormObject tmp = child; tmp != null; tmp = tmp.Parent)
			{
				int ret = container.Children.IndexOf(tmp);

				if (ret >= 0)
					return ret;
			}

			return -1;
		}

		/// <summary>
		/// Focus is taken on any press. Only a single left-button press selects, because
		/// double-clicks arrive with a different event type.
		/// </summary>
		protected override bool OnButtonPressEvent(EventButton evnt)
		{
			GrabFocus();

			if (evnt.Button == 1 && evnt.Type == EventType.ButtonPress)
			{

				evnt.Window.GetPointer(out var localX, out var localY, out _);

				SelectedDocElement = GetElementAt(localX, localY);
				QueueDraw();
			}

			return base.OnButtonPressEvent(evnt);
		}

		/// <summary>
		/// Searches the header, then the body, then the footer, and falls back to the whole form.
		/// </summary>
		private FormDrawableObject GetElementAt(int x, int y)
		{
			return
				GetElementAt(x, y, Document.FormToPrint.PageHeader)
				?? GetElementAt(x, y, Document.FormToPrint)
				?? GetElementAt(x, y, Document.FormToPrint.PageFooter)
				?? Document.FormToPrint;
		}

		/// <summary>
		/// The search is depth-first and checks children before the parent, so the deepest
		/// selectable element under the point wins. Elements outside the shown pages return null,
		/// and the bounds are inclusive.
		/// </summary>
		private FormDrawableObject GetElementAt(int localX, int localY, FormDrawableObject parent)
		{
			if (parent == null)
				return (null);

			FormDrawableObject el;

			var container = parent as FormDrawableContainer;

			if (container != null)
			{
				foreach (FormObject child in container.Children)
				{
					var childFormObj = child as FormDrawableObject;

					if (childFormObj != null)
					{
						el = GetElementAt(localX, localY, childFormObj);

						if (el != null && el.Selectable)
							return el;
					}
				}
			}

			PointD childPos = GetStart(parent);

			if (!parent.Distribution.IsInAnyPage(Columns, StartPage, StartPage + (Rows * Columns)))
				return (null);

			return (
				parent.Selectable &&
				childPos.X <= localX && localX <= childPos.X + GetDrawableWidth(parent) &&
				childPos.Y <= localY && localY <= childPos.Y + GetDrawableHeight(parent) ? parent : null
			);
		}

		/// <summary>
		/// Page slot = LeftColumn + UpperRow × PageColumns − StartPage, clamped to the visible
		/// pages. Example: 1 + 2 × 3 − 4 = 3. The position is (draw location + margins) × zoom −
		/// scroll + that page's origin. A null element means the whole form.
		/// </summary>
		public PointD GetStart(FormDrawableObject docElement)
		{
			if (docElement == null)
				docElement = Document.FormToPrint;

			if (visiblePages == null)
				visiblePages = new[] { new RectangleI() };

			int prnIndex = Math.Min(Math.Max(docElement.Distribution.LeftColumn + (docElement.Distribution.UpperRow * Document.PageColumns) - StartPage, 0), visiblePages.Length - 1);
			PointD posInPage = docElement.DrawLocation;
			MarginsI margins = Document.FormToPrint.PageMargins;
			posInPage.X += margins.Left;
			posInPage.Y += margins.Top;

			return new PointD((float)((posInPage.X * FormZoomX) - scrollWindow.Hadjustment.Value + visiblePages[prnIndex].X),
							  (float)((posInPage.Y * FormZoomY) - myVAdjustment.Value + visiblePages[prnIndex].Y));
		}

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#region Cut, Copy, Paste & Delete

		/// <summary>
		/// Both steps refuse table cells, so cutting a cell does nothing.
		/// </summary>
		public void Cut()
		{
			Copy();
			Delete();
		}

		public void Copy()
		{
			if (!CanCopy())
				return;

			// The clipboard is static and shared by every instance. Cloning now keeps later edits
			// away from the copied content.
			_docElementClipboard = (FormDrawableObject)selectedDocElement.Clone();
		}

		/// <summary>
		/// Pastes into the selected container, or into the selection's parent, and appends at the
		/// end. Each paste clones again, so repeated pastes add separate objects.
		/// </summary>
		public void Paste()
		{
			if (_docElementClipboard == null || selectedDocElement == null)
				return;

			var container = selectedDocElement as FormDrawableContainer;

			if (container == null)
			{
				container = ((FormObject)selectedDocElement).Parent as FormDrawableContainer;

				if (container == null)
					return;
			}

			var newElem = (FormDrawableObject)_docElementClipboard.Clone();
			container = newElem.GetAllowedParent(container);

			if (container != null && !container.IsDescendantOf(newElem))
				AddChild(container, container.Children.Count, newElem);
		}

		/// <summary>
		/// A child element is removed and its parent becomes the selection. A parentless page
		/// header or footer is detached from the form. The root form itself is never removed.
		/// </summary>
		public void Delete()
		{
			if (!CanCut())
				return;

			Form form = Document.FormToPrint;

			if (((FormObject)selectedDocElement).Parent != null)
			{
				var parent = (FormDrawableContainer)((FormObject)selectedDocElement).Parent;
				parent.Children.Remove(selectedDocElement);
				SelectedDocElement = parent;
			}
			else
			{
				// Selection moves to the form before the header is dropped. Setting it to null and
				// back re-announces it, since the setter ignores an unchanged value.
				if (form.PageHeader == selectedDocElement)
				{
					SelectedDocElement = form;
					form.PageHeader = null;
					SelectedDocElement = null;
					SelectedDocElement = form;
				}

				if (form.PageFooter == selectedDocElement)
				{
					SelectedDocElement = form;
					form.PageFooter = null;
					SelectedDocElement = null;
					SelectedDocElement = form;
				}
			}

			// The whole form is redistributed and reallocated before Dirty triggers the reprint.
			form.QueueRedistributeDown();
			form.QueueAllocate();
			Dirty = true;
			QueueDraw();
		}

		private bool CanCopy()
		{
			return selectedDocElement != null && !(selectedDocElement is TableCell);
		}

		#endregion

		/// <summary>
		/// Does not queue a redraw.
		/// </summary>
		public void ClearPlaceholders()
		{
			hoverPlaceholder = new Rectangle();
			dragParentRectangle = new Rectangle();
		}

		void OnDragFailed(object source, DragFailedArgs args)
		{
			ClearPlaceholders();
		}

		#endregion

		#region Private Methods

		bool CanCut()
		{
			return selectedDocElement != null && !(selectedDocElement is TableCell);
		}

		#endregion

		#region Fields

		static FormDrawableObject _docElementClipboard;
		FormDrawableObject selectedDocElement;
		/// <summary>
		/// Zero-sized rectangles mean there is nothing to draw.
		/// </summary>
		Rectangle dragParentRectangle, hoverPlaceholder;
		bool _dirty = false;

		#endregion
	}
}
