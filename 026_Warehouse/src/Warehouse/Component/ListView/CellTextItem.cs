using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Axis.Addins.Supporting.Gui;
using Gdk;
using Gtk;
using Pango;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Objects;
using Warehouse.Data;
using Warehouse.Data.Model;
using Alignment = Pango.Alignment;
using Color = Cairo.Color;
using EllipsizeMode = Pango.EllipsizeMode;
using MessageType = Warehouse.Data.MessageType;
using Point = Cairo.Point;

namespace Warehouse.Component.ListView
{
	/// <summary>
	/// Text cell that caches each drawn look as an offscreen image and edits with item name
	/// completion.
	/// </summary>
	public class CellTextItem : Cell
	{
		/// <summary>
		/// Maps a layout id to its last use time and a Cairo context over the cached image.
		/// </summary>
		Dictionary<string, ObjectsContainer<DateTime, Cairo.Context>> layoutCache =
			new Dictionary<string, ObjectsContainer<DateTime, Cairo.Context>>();

		/// <summary>
		/// Horizontal padding in pixels.
		/// Defaults to 4.
		/// </summary>
		public int HPadding { get; set; } = 4;

		/// <summary>
		/// How does the pango layout ellipsize the text. Defaults to
		/// PangoEllipsizeMode.End.
		/// </summary>
		public virtual Pango.EllipsizeMode EllipsizeMode { get; set; } = EllipsizeMode.End;

		public Alignment Alignment { get; set; } = Alignment.Left;

		public CellTextItem(string propertyName)
			: base(propertyName)
		{
			comparer = new BasicComparer();
		}

		/// <summary>
		/// Row height is the pixel height of "W" in the first row's style plus 4 pixels above and
		/// below, e.g. a 17 pixel line gives 25. The style provider is asked only when the model
		/// has rows.
		/// </summary>
		internal static int ComputeRowHeight(ListView widget, CellStyleProvider styleProvider)
		{
			int width, height;
			Pango.Layout layout = new Pango.Layout(widget.PangoContext);
			if (styleProvider != null)
			{
				var args = new CellStyleQueryEventArgs(Gtk.StateType.Normal, new CellPosition(0, 0));
				if (widget.Model != null && widget.Model.Count > 0) styleProvider(widget, args);
				if (args.Style != null)
					layout.SetMarkup(args.Style.GetMarkup("W"));
				else
					layout.SetText("W");
			}
			else
			{
				layout.SetText("W");
			}
			layout.GetPixelSize(out width, out height);
			layout.Dispose();

			// Use vpadding of 4
			return height + 8;
		}

		#region Editing Support
		public Gtk.Entry Entry { get; private set; }
		/// <summary>
		/// The next BeginCellEdit builds a new Entry and reloads the item names.
		/// </summary>
		public override void ReleaseEditor()
		{
			if (Entry == null)
				return;

			Entry.Hide();
			Entry.Unparent();
			Entry = null;
		}

		/// <summary>
		/// Gets or sets the edited object within the cell.
		/// </summary>
		/// <value>The edit value.</value>
		public override object EditValue
		{
			get
			{
				if (!IsEditable || Entry == null)
					return null;
				return ParseObject(Entry.Text);
			}
			set
			{
				if (!IsEditable || Entry == null)
					return;
				Entry.Text = ObjectToEditString(new CellPosition(), value);
			}
		}


		/// <summary>
		/// Renders the cell using the specified context, state and area.
		/// </summary>
		/// <param name="context">A <see cref="CellContext"/>.</param>
		/// <param name="state">The widget <see cref="StateType"/>.</param>
		/// <param name="cellWidth">The <see cref="CellArea"/> in which to draw.</param>
		/// <param name="cellHeight"></param>
		/// <param name="position"></param>
		public override void Render(CellContext context, StateType state, double cellWidth, double cellHeight, CellPosition position)
		{
			// Prepare Entry to overlay the cell in edit mode.
			if (ParentColumn.ParentListView.EditedCell == position)
			{
				//share cell dimensions with Entry.
				Entry.PreferredSize();
				// While this cell is edited, the Entry covers its area and no text is drawn.
				Entry.SizeAllocate(context.Area);
				if (restartEdit)
				{
					// Selecting all text on edit start makes typing replace it.
					Entry.SelectRegion(0, -1);
					Entry.GrabFocus();
					Entry.GrabFocus();
					restartEdit = false;
				}
				Entry.Show();
				Entry.QueueDraw();
				return;
			}

			//prepare cell for display mode. Get Cell text and apply markup from style provider.
			string text = ObjectToString(position, boundObject);
			if (string.IsNullOrEmpty(text))
				return;

			/*query the ListView.CellStyleProvider delegate to check if there is custom styling 
			 * (ie. colour and font) to apply to the cell's markup*/
			string markup = parentColumn.ParentListView.QueryCellStyle(state, position).GetMarkup(text);

			// Pango widths are in 1/1024 pixel units, e.g. a 100 pixel cell with HPadding 4 gives
			// (100 - 8) * 1024 = 94208.
			int textWidth = (int)((cellWidth - (HPadding * 2)) * Scale.PangoScale);
			//generate unique identifier for possible reused pango layout
			string layoutId = $"{markup}|{textWidth}|{EllipsizeMode}|{Alignment}|{context.Sensitive}|{context.TextAsForeground}|{state}";
			ObjectsContainer<DateTime, Cairo.Context> cacheValue;
			// A hit reuses the stored image and only refreshes its last use time.
			if (!layoutCache.TryGetValue(layoutId, out cacheValue))
			{
				//reconfigure cairo layout
				context.Layout.Width = textWidth;
				context.Layout.Ellipsize = EllipsizeMode;
				context.Layout.Alignment = Alignment;

				//set cairo layout markup
				context.Layout.SetMarkup(markup);

				int textHeight, textWidth2;
				// The first out value is the width; only the height is used, to centre the text,
				// e.g. a 24 pixel cell and 16 pixel text start at y = 4.
				context.Layout.GetPixelSize(out textWidth2, out textHeight);

				// Each entry owns an ARGB32 surface the size of the cell, drawn once here.
				cacheValue = new ObjectsContainer<DateTime, Cairo.Context>(DateTime.Now,
					new Cairo.Context(new Cairo.ImageSurface(Cairo.Format.Argb32, (int)cellWidth, (int)cellHeight)));
				var cr = cacheValue.Value2;
				//set cairo context drawing settings
				cr.MoveTo(HPadding, (((int)cellHeight) - textHeight) / 2);

				Color cellForeColor = context.Theme.Colors.GetWidgetColor(context.TextAsForeground ? GtkColorClass.Foreground : GtkColorClass.Text, state);
				// Insensitive cells draw text at 30% opacity.
				cellForeColor.A = context.Sensitive ? 1.0 : 0.3;
				cr.Color = cellForeColor;

				//draw cell text
				PangoCairoHelper.ShowLayout(cr, context.Layout);

				layoutCache[layoutId] = cacheValue;
				// Past 100000 entries, only the 1000 most recently used are kept, ranked by last
				// use time.
				if (layoutCache.Count > 100000)
				{
					var kept = layoutCache
						.OrderByDescending(p => p.Value.Value1)
						.Take(1000)
						.ToDictionary(p => p.Key, p => p.Value);
					foreach (var p in layoutCache)
					{
						if (kept.ContainsKey(p.Key))
							continue;
						// The surface is released after its context, down to its last reference.
						var surface = p.Value.Value2.Target;
						p.Value.Value2.Dispose();
						surface.HardDispose();
					}
					layoutCache = kept;

				}
			}
			else
				cacheValue.Value1 = DateTime.Now;

			// The image, new or reused, is painted at the cell origin.
			context.Context.SetSourceSurface(cacheValue.Value2.Target, 0, 0);
			context.Context.Paint();
		}
		#endregion

		#region Event Handling

		//set to block ButtonPressEvent and KeyPressEvent from firing twice when this instance is in the same cell as widget holding this cell
		bool eventLock;

		/// <summary>
		/// Ons the button press event that occurred inside the cell.
		/// </summary>
		/// <param name="args">The <see cref="CellButtonPressEventArgs"/> instance containing the event data.</param>
		protected internal override void OnButtonPressEvent(CellButtonPressEventArgs args)
		{
			// The Entry handlers call back into these methods, so re-entry is ignored.
			if (eventLock) return;
			try
			{
				eventLock = true;

				base.OnButtonPressEvent(args);

				if (!IsEditable)
					return;
				if (parentColumn.ParentListView.ManualEditControl)
					return;

				var editCell = ParentColumn.ParentListView.EditedCell;
				// Only a double click on a cell other than the edited one starts editing; clicks
				// in the edited cell are left to the Entry.
				if (editCell.Row != args.Cell.Row || editCell.Column != args.Cell.Column)
				{
					if (args.EventButton.NPress == 2)
					{
						BeginCellEdit(args);
					}
				}
			}
			finally
			{
				eventLock = false;
			}
		}

		/// <summary>
		/// Ons the key press event that occurred inside the cell.
		/// </summary>
		/// <param name="args">The <see cref="CellKeyPressEventArgs"/> instance containing the event data.</param>
		protected internal override void OnKeyPressEvent(CellKeyPressEventArgs args)
		{
			if (eventLock) return;
			try
			{
				eventLock = true;

				var editCell = ParentColumn.ParentListView.EditedCell;
				// Handlers run from base see the editor only when the key is for the edited cell.
				if (args.Cell == editCell) args.Entry = Entry;

				base.OnKeyPressEvent(args);

				if (!IsEditable)
					return;
				if (parentColumn.ParentListView.ManualEditControl)
					return;

				switch (args.GdkKey)
				{
					case Gdk.Key.Return:
					case Gdk.Key.KP_Enter:
						// Enter commits the edited cell, or starts editing any other cell.
						if (editCell == args.Cell)
						{
							EndCellEdit(ParseObject(Entry.Text));
						}
						else
						{
							BeginCellEdit(args);
						}
						break;
					case Gdk.Key.Escape:
						if (editCell == args.Cell) CancelCellEdit();
						break;
				}
			}
			catch (Exception ex)
			{
				// Errors while handling a key are logged, not thrown, and the lock is still
				// cleared.
				ErrorHandling.LogException(ex);
			}

			finally
			{
				eventLock = false;
			}
		}
		#endregion

		#region Cell editing

		/// <summary>
		/// Try to start editing the cell data
		/// </summary>
		public override bool BeginCellEdit(CellEventArgs args)
		{
			try
			{
				if (!base.BeginCellEdit(args))
					return false;

				//initialize Cell editor if null
				if (Entry == null)
				{
					// The Entry and its suggestions are built once; items added later are not
					// offered until ReleaseEditor drops the Entry.
					Entry = new Gtk.Entry();
					this.parentColumn.ParentListView.Add(Entry);
					Entry.Hide();
					//fill entry completion model with suggestions.
					var store = new ListStore(typeof(string));
					var data = Item.GetAll(null, false, false, true, true);
					data.Sort(nameof(Item.Name), SortDirection.Ascending);
					foreach(var item in data)
					{
						store.AppendValues(item.Name);
					}

					// Completion starts after 3 characters and matches through MatchFunction
					// rather than by prefix.
					Entry.Completion = new EntryCompletion()
					{
						MinimumKeyLength = 3,
						Model = store,
						TextColumn = 0,
						PopupSingleMatch = true,
						MatchFunc = MatchFunction
					};
				}
				BindListItem(args.Cell.Row);
				Entry.Text = ObjectToEditString(args.Cell, boundObject);
				// Removing before adding keeps one handler per event across repeated edits.
				Entry.KeyPressEvent -= EntryKeyPressEvent;
				Entry.KeyPressEvent += EntryKeyPressEvent;
				KeyCapture.Capture(Entry);
				Entry.ButtonPressEvent -= EntryButtonPressEvent;
				Entry.ButtonPressEvent += EntryButtonPressEvent;

				// Tells the next Render to select the text and focus the Entry.
				this.restartEdit = true;
				return true;
			}
			catch (Exception ex)
			{
				// Any failure while starting an edit is logged and reported as false.
				ErrorHandling.LogException(ex);
				return false;
			}
		}
		bool restartEdit;
		/// <summary>
		/// Matches when the key appears anywhere in the lowercased name; IgnoreNonSpace lets "e"
		/// match "é". Any error, such as a null name, counts as no match.
		/// </summary>
		public bool MatchFunction(EntryCompletion ec, string key, TreeIter iter)
		{
			try
			{

				var value = ec.Model.GetValue(iter, 0) as string;
				//Used only when matching on keys of length 3 and above.
				if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(
					   value.ToLowerInvariant(), key,
					   CompareOptions.IgnoreNonSpace) > -1) return true;

				return false;
			}
			catch(Exception ex)
			{
				ErrorHandling.LogException(ex);
				return false;
			}
		}

		/// <summary>
		/// Ask the cell to finish editing its current data. If the
		/// underlying ListView control cannot save the data,
		/// it will disallow the end edit by returning false.
		/// </summary>
		/// <returns><c>false</c> if the end edit is disallowed, <c>true</c> otherwise</returns>
		public override bool EndCellEdit(object newValue)
		{
			if (!IsEditable)
				return false;

			var result = base.EndCellEdit(newValue);

			if (Entry != null)
				Entry.Hide();

			return result;
		}

		/// <summary>
		/// Ask the cell to stop editing and discard changes.
		/// </summary>
		public override void CancelCellEdit()
		{
			if (!IsEditable)
				return;

			base.CancelCellEdit();
			if (Entry != null)
				Entry.Hide();
		}

		/// <summary>
		/// ConnectBefore runs this ahead of the Entry's own handler, so RetVal = true stops the
		/// Entry acting on the key.
		/// </summary>
		[GLib.ConnectBefore]
		private void EntryKeyPressEvent(object o, KeyPressEventArgs args)
		{
			switch (args.Event.Key)
			{
				case Gdk.Key.Tab:
				case Gdk.Key.ISO_Left_Tab:
					//handle key as normal, for example assumming focus to the next control.
					return;

				case Gdk.Key.Up:
				case Gdk.Key.Down:
				case Gdk.Key.KP_Up:
				case Gdk.Key.KP_Down:
					//Send the arrow key keypress back to the parent ListView and prevent the entry(Gtk.Widget) from handling it.
					parentColumn.ParentListView.OnKeyPress(args.Event);
					args.RetVal = true;
					break;

				default:
					// Other keys are replayed on the edited cell so Enter and Escape finish or
					// cancel the edit.
					var editCell = parentColumn.ParentListView.EditedCell;
					var ea = new CellKeyPressEventArgs(editCell.Column, editCell.Row, Entry, args.Event);
					ea.SignalArgs = args;
					this.OnKeyPressEvent(ea);
					break;
			}
		}

		[GLib.ConnectBefore]
		private void EntryButtonPressEvent(object o, ButtonPressEventArgs args)
		{
			// Only real button presses are forwarded to the cell.
			if (args.Event.Type == Gdk.EventType.Expose || args.Event.Type == Gdk.EventType.MotionNotify)
				return;

			// manually delegate the mouse event on to the cell, adding our cell edit Entry as context.
			var editCell = parentColumn.ParentListView.EditedCell;
			this.OnButtonPressEvent(new CellButtonPressEventArgs(editCell.Column, editCell.Row, args.Event));
		}

		#endregion

	}
}
