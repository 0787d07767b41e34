using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Action = System.Action;

namespace Warehouse.Widgets.CustomDraw {
	public class OrderGridView : CustomDrawable {

		private SizeI itemMinSize;
		private int itemColumns;
		private double itemHeight;

		private readonly Gtk.Widget parent;
		private int offsetY;

		private bool isRequestScroll;

		private bool isVisible;

		private List<OrderGridViewItem> items;

		private int itemSelected = -1;

		int fontSize;

		private Gdk.Point pointerPosition;
		private int originalOffsetY;
		private bool yJustified;

		//! Constructor
		//!
		//! \param parent Parent widget of the CustomDraw rendering canvas
		//! \param fontSize Initial font size
		public OrderGridView(
					Gtk.Widget parent,
					int fontSize)
				: base(parent, true) {

			this.parent = parent;
			this.fontSize = fontSize;

		}

		public List<OrderGridViewItem> Items => items;

		//! Font size used to draw contents.
		//!
		//! Will recalculate items' size and columns, if changed.
		public int FontSize {
			get => fontSize;
			set {
				if (fontSize == value) { return; }
				fontSize = value;

				if (items != null) {
					foreach (var item in items) {
						item.FontSize = fontSize;
					}
				}

				itemMinSize = SizeI.Empty;

				QueueDrawIdle();
			}
		}

		public int FocusedRow { get => itemSelected; }

		public OrderGridViewItem FocusedItem {
			get {
				if (items == null || itemSelected < 0 || itemSelected >= items.Count) { return null; }
				return items[itemSelected];
			}
		}

		ButtonPressEventHandler pressHandler;
		ButtonReleaseEventHandler releaseHandler;
		ButtonPressEventHandler activateHandler;

		//! Fired when any of the items is pressed
		public new event ButtonPressEventHandler Pressed {
			add => pressHandler += value;
			remove => pressHandler -= value;
		}

		//! Fired when any of the items is released
		public new event ButtonReleaseEventHandler Released {
			add => releaseHandler += value;
			remove => releaseHandler -= value;
		}

		//! Row has been activated (pressed and released)
		public event ButtonPressEventHandler RowActivated {
			add => activateHandler += value;
			remove => activateHandler -= value;
		}

		Themes.OrderGridTheme theme = Themes.OrderGridTheme.Default;

		//! Defines theme of this control
		public Themes.OrderGridTheme Theme {
			get => theme;
			set {
				if (theme == null) { throw new ArgumentNullException(nameof(value)); }
				if (theme == value) { return; }
				theme = value;

				if (items != null) {
					foreach (var item in items) {
						item.Theme = theme;
					}
				}

				this.QueueDrawIdle();
			}
		}

		bool itemHeightSnap;

		//! Snap to control bounds by making each row exactly fill the size of the viewport.
		public bool ItemHeightSnap {
			get => itemHeightSnap;
			set => itemHeightSnap = value;
		}

		protected override void RecalculateWindowSizes(CustomDrawContext context) {
			base.RecalculateWindowSizes(context);

			this.recalculateWindowSizesRequested = false;
			this.itemMinSize = SizeI.Empty;
		}

		//! Renders this window
		public override void OnDraw(CustomDrawContext context) {

			if (!Visible) { return; }

			if (recalculateWindowSizesRequested) { RecalculateWindowSizes(context); }

			context.Context.Save();
			try {
				var allocation = this.Allocation;

				context.SetColor(theme.BackgroundColor);
				context.RoundedRectangle(allocation, theme.BackgroundBorderRadius);
				context.Fill();

				// itemMinSize is reset to Empty by FontSize changes and size recalculation, and
				// that forces the tile size and column count to be measured again here.
				if (itemMinSize == SizeI.Empty) {
					itemMinSize = OrderGridViewItem.GetMinimumSize(context.Layout, fontSize);
					// Column count comes from the minimum tile width plus a 4 px gap, with at
					// least one column; for example 300 px over 56 + 4 gives 5 columns.
					itemColumns = Math.Max(1, (int)(allocation.Width / (itemMinSize.Width + 4)));
				}

				context.Context.LineWidth = 1;

				context.SetColor(theme.BackgroundBorderColor);
				var offsetRectangle = allocation;
				offsetRectangle.Offset(-0.5, -0.5);
				context.RoundedRectangle(offsetRectangle, theme.BackgroundBorderRadius);
				context.Stroke();

				if (items != null) {

					var alloc = allocation;
					alloc.Inflate(-4, -4);

					context.RoundedRectangle(alloc, theme.ItemBorderRadius);
					context.Clip();

					// While a press is held, the view may scroll up to half a tile beyond the top
					// edge; after release it clamps to 0 again.
					var focusAdjs = pointerPosition != Point.Zero ? itemMinSize.Height / 2 : 0;
					if (offsetY < -focusAdjs) { offsetY = -focusAdjs; }

					int i, y, x;
					var rowsAll = Math.Ceiling((double)items.Count / itemColumns);
					var rowsHeight = (itemMinSize.Height + 4) * rowsAll;
					// Pulls the scroll back when the last row would end above the viewport bottom,
					// so scrolling cannot run past the content. focusAdjs allows half a tile of
					// overscroll while dragging.
					if (rowsHeight - 4 + focusAdjs < offsetY + alloc.Height && offsetY > 0) {
						offsetY = Math.Max(0, (int)(rowsHeight - 4 + focusAdjs - alloc.Height));
					}

					if (isRequestScroll) {
						// itemSelected is an item index; its row is the index over the column count.
						var itemTop = (itemMinSize.Height + 4) * (itemSelected / Math.Max(1, Math.Min(itemColumns, items.Count)));
						if (itemTop < offsetY) { offsetY = itemTop; }
						var itemBottom = itemTop + itemMinSize.Height;
						if (itemBottom > offsetY + alloc.Height) { offsetY = (int)(itemBottom - alloc.Height); }
						isRequestScroll = false;
					}

					var minRow = offsetY / (itemMinSize.Height + 4);
					// lines counts whole rows that fit, counting the trailing 4 px gap. With
					// ItemHeightSnap on it is at least 1 so the row division below never divides
					// by zero.
					var lines = Math.Max(ItemHeightSnap ? 1 : 0, (int)(alloc.Height + 4) / (itemMinSize.Height + 4));
					var cols = Math.Min(itemColumns, items.Count);
					var rows = Math.Min(lines, rowsAll);

					// Snapping stretches rows to fill the viewport only when all items fit on
					// screen; for a 300 px viewport and 3 rows, each row is 304/3 - 4 = 97 px.
					itemHeight = ItemHeightSnap && items.Count > 0 && items.Count <= lines * cols
								? (alloc.Height + 4) / rows - 4
								: itemMinSize.Height;

					// One extra row is drawn so that a partly scrolled row at the bottom is still
					// rendered.
					for (i = minRow * cols, y = minRow; y < minRow + lines + 1 && i < items.Count; y++) {
						for (x = 0; x < cols && i < items.Count; x++, i++) {

							var columnsWidth = (alloc.Width + 4) / cols - 4;

							var item = items[i];
							// Rows are spaced by itemHeight, so snapped rows fill the viewport.
							item.Allocation = new RectangleD(
										alloc.X + x * (columnsWidth + 4),
										alloc.Y + y * (itemHeight + 4) - offsetY,
										columnsWidth,
										itemHeight);

							item.OnDraw(context);

						}
					}

					context.ResetClip();
				}
			}
			finally {
				context.Context.Restore();
			}

			// Presses are ignored until the first full draw, because itemMinSize and the layout
			// are unknown before then.
			isVisible = true;

		}

		//! Load visual items from a list of available numbers
		public void LoadNumbers(
					IEnumerable<long> allNumbers) {

			items = allNumbers.Select(AddItemButton).ToList();

			foreach (var item in items) {
				item.Theme = theme;
				item.FontSize = fontSize;
			}

			parent?.QueueDrawIdle();

		}

		public void FocusRow(
					int row) {
			itemSelected = row;
			if (row >= 0) { isRequestScroll = true; }
		}

		protected override void OnMotionNotifyEvent(
					object o,
					MotionNotifyEventArgs args) {

			if (pointerPosition == Point.Zero) { return; }

			Display.Default.GetPointer(out var x, out var y);

			// A drag starts scrolling only after the pointer moves more than 5 px vertically. From
			// then on it follows the pointer, and a release after that does not count as
			// activation.
			if (yJustified || !yJustified && Math.Abs(y - pointerPosition.Y) > 5) {
				offsetY = originalOffsetY - y + pointerPosition.Y;
				yJustified = true;
			}

			QueueDrawIdle();

		}

		protected override void OnButtonPressEvent(
					object o,
					ButtonPressEventArgs args) {

			if (!isVisible) { return; }

			if (!this.EventsAllowed) { return; }

			if (!Sensitive) { return; }

			if (!Visible) { return; }

			if (args.Event.Type != EventType.ButtonPress) { return; }

			if (!EventsAllocation.Contains(args.Event.X, args.Event.Y)) { return; }

			if (args.RetVal != null) { return; }

			Display.Default.GetPointer(out var x, out var y);
			pointerPosition = new Point(x, y);
			originalOffsetY = offsetY;
			yJustified = false;

			if (itemMinSize != SizeI.Empty) {
				// Converts the press into an item index: the row from Y, using the current scroll
				// and the 4 px margin and gap, and the column from X over the drawn column width.
				var cols = Math.Max(1, Math.Min(itemColumns, items?.Count ?? 0));
				var row = (int)((args.Event.Y - this.Allocation.Y + offsetY - 4) / (itemHeight + 4));
				var column = Math.Min(cols - 1, (int)((args.Event.X - this.Allocation.X - 4) / ((this.Allocation.Width - 4) / cols)));
				itemSelected = row * cols + column;
			}

			// while the user holds ther buttons of the mouse down,
			// we need to ignore all dialog-triggered unrealize event
			SafeCall(new Action(() => pressHandler?.Invoke(this, args)));

			args.RetVal = true;
			QueueDrawIdle();

		}

		protected override void OnButtonReleaseEvent(
					object o,
					ButtonReleaseEventArgs args) {

			// Runs before the guards so that any release ends drag tracking.
			ResetMotionNotify();

			if (!isVisible) { return; }

			if (!this.EventsAllowed) { return; }

			if (!Sensitive) { return; }

			if (!Visible) { return; }

			if (args.Event.Type != EventType.ButtonRelease) { return; }

			if (!EventsAllocation.Contains(args.Event.X, args.Event.Y)) { return; }

			if (args.RetVal != null) { return; }

			// while the user holds ther buttons of the mouse down,
			// we need to ignore all dialog-triggered unrealize event
			SafeCall(new Action(() => releaseHandler?.Invoke(this, args)));

			// Activation fires only for a tap without drag, and the focused tile flashes first.
			if (!yJustified && activateHandler != null) {
				FocusedItem?.Highlight(true);
				SafeCall(new Action(() => activateHandler?.Invoke(this, new ButtonPressEventArgs())));
			}

			args.RetVal = true;
			QueueDrawIdle();

		}

		protected override void OnVisibilityChanged(
					bool visible) {
			base.OnVisibilityChanged(visible);
			if (!visible) { isVisible = false; }
		}

		protected override void OnHidden(
					object sender,
					EventArgs e) {
			ResetMotionNotify();
		}

		protected override void OnUnrealized(
					object sender,
					EventArgs e) {
			ResetMotionNotify();
		}

		//! Fixes bugs with GTK3, which causes the container to receive "stuck" motion-notify event
		//! while the user presses the mouse button.
		private void SafeCall(Action a) {
			// The subscriptions stay active only while the handler runs, so a dialog opened by it
			// clears the drag state. Exceptions are logged or reported and not rethrown.
			try {

				DialogBase.DialogShown += OnDialogShown;
				LayoutDialogBase.DialogShown += OnDialogShown;

				a();
			}
			catch (Exception err) {
				if (!PresentationDomain.ShowDatabaseConnectionLostMessage(err)) {
					ErrorHandling.LogException(err);
				}
			}
			finally {
				LayoutDialogBase.DialogShown -= OnDialogShown;
				DialogBase.DialogShown -= OnDialogShown;
			}
		}

		private void OnDialogShown(object a, EventArgs b) {
			ResetMotionNotify();
		}

		//! Resolves bugs with GTK3, which causes the container to receive "stuck" motion-notify event
		//! while the user presses the mouse button.
		private void ResetMotionNotify() {
			// Point.Zero marks that no press is in progress; motion events are ignored in that
			// state.
			if (pointerPosition == Point.Zero) { return; }
			pointerPosition = Point.Zero;
			this.QueueDrawIdle();
		}

		public OrderGridView OnPressed(
					Action<OrderGridView> action) {
			Pressed += (a, b) => action(this);
			return this;
		}

		private OrderGridViewItem AddItemButton(
					long i) {

			var item = new OrderGridViewItem(parent, i, fontSize);

			return item;

		}
	}
}
