using System;
using System.Drawing;
using System.Linq;
using Axis.Addins.Supporting.Gui;
using Cairo;
using Gdk;
using Gtk;
using Pango;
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
	/// Grid cell that stores a currency id but shows and edits the currency name.
	/// </summary>
	public class CellTextCurrencyAutoComplete : Cell
	{
		EllipsizeMode ellipsize_mode = EllipsizeMode.End;
		Alignment alignment = Alignment.Left;

		/// <summary>
		/// Horizontal padding in pixels.
		/// Defaults to 4.
		/// </summary>
		public int HPadding { get; set; } = 4;

		public virtual Alignment Alignment
		{
			get { return alignment; }
			set { alignment = value; }
		}

		/// <summary>
		/// How does the pango layout ellipsize the text. Defaults to
		/// PangoEllipsizeMode.End.
		/// </summary>
		public virtual Pango.EllipsizeMode EllipsizeMode
		{
			get { return ellipsize_mode; }
			set { ellipsize_mode = value; }
		}

		public CellTextCurrencyAutoComplete(string propertyName)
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
		/// The next BeginCellEdit builds a new Entry and reloads the currency list.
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
			// While this cell is edited, the Entry is laid over its area and no text is drawn.
			if (ParentColumn.ParentListView.EditedCell == position)
			{
				Entry.PreferredSize();
				Entry.SizeAllocate(context.Area);
				// Set by BeginCellEdit, so focus is taken only on the first render after an edit
				// starts.
				if (restartEdit)
				{
					Entry.GrabFocus();
					Entry.GrabFocus();
					restartEdit = false;
				}
				Entry.Show();
				Entry.QueueDraw();
				return;
			}
			string data = ObjectToString(position, boundObject);
			if (string.IsNullOrEmpty(data))
				return;

			// The bound value must be the currency id as text; long.Parse throws on anything else.
			var counter = Warehouse.Business.Entities.Currency.Cache.GetById(long.Parse(data));
			// An unknown currency shows nothing, as its editor does.
			if (counter == null)
				return;

			/*query the ListView.CellStyleProvider delegate to check if there is custom styling 
			 * (ie. colour and font) to apply to the cell's markup*/
			string markup = parentColumn.ParentListView.QueryCellStyle(state, position).GetMarkup(counter.Name);

			// Pango widths are in 1/1024 pixel units, e.g. a 100 pixel cell with HPadding 4 gives
			// (100 - 8) * 1024 = 94208.
			int textWidth = (int)((cellWidth - (HPadding * 2)) * Scale.PangoScale);

			context.Layout.Width = textWidth;
			context.Layout.Ellipsize = ellipsize_mode;
			context.Layout.Alignment = alignment;

			//set cairo layout markup
			context.Layout.SetMarkup(markup);

			int textHeight;
			int textHeight2;
			// The first out value is the width; only the height is used, to centre the text, e.g.
			// a 24 pixel cell and 16 pixel text start at y = 4.
			context.Layout.GetPixelSize(out textHeight2, out textHeight);

			//set cairo context drawing settings
			context.Context.MoveTo(HPadding, (((int)cellHeight) - textHeight) / 2);
			Color cellForeColor = context.Theme.Colors.GetWidgetColor(context.TextAsForeground ? GtkColorClass.Foreground : GtkColorClass.Text, state);
			// Insensitive cells draw text at 30% opacity.
			cellForeColor.A = context.Sensitive ? 1.0 : 0.3;
			context.Context.SetSourceRGBA(cellForeColor.R, cellForeColor.G, cellForeColor.B, cellForeColor.A);

			//draw cell text
			PangoCairoHelper.ShowLayout(context.Context, context.Layout);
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
				// Cleared in finally so a return or exception never leaves the cell ignoring later
				// events.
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
							var currency = Warehouse.Business.Entities.Currency.GetAll().FirstOrDefault(c => c.Name == Entry.Text);
							if (currency != null)
								EndCellEdit(ParseObject(currency.Id.ToString()));
							else
								CancelCellEdit();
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
			if (!base.BeginCellEdit(args))
				return false;

			//initialize Cell editor if null
			if (Entry == null)
			{
				// The Entry and its suggestions are built once; currencies added later are not
				// offered until ReleaseEditor drops the Entry.
				Entry = new Gtk.Entry();
				//fill entry completion model with suggestions.
				var store = new ListStore(typeof(string));
				var currencies = Warehouse.Business.Entities.Currency.GetAll();
				currencies.Sort("Name", SortDirection.Ascending);
				foreach (var item in currencies)
				{
					store.AppendValues(item.Name);
				}

				Entry.Completion = new EntryCompletion();
				// With 0, completion runs even for empty text.
				Entry.Completion.MinimumKeyLength = 0;
				Entry.Completion.Model = store;
				Entry.Completion.TextColumn = 0;
				Entry.Completion.PopupSingleMatch = true;

				// The Entry stays hidden as a child of the ListView until Render places it.
				this.parentColumn.ParentListView.Add(Entry);
				Entry.Hide();
			}
			BindListItem(args.Cell.Row);
			// A non-numeric bound value throws here.
			var currency = boundObject == null ? null : Warehouse.Business.Entities.Currency.Cache.GetById(long.Parse(boundObject.ToString()));
			Entry.Text = currency != null ? currency.Name : string.Empty;
			// Removing before adding keeps one handler per event across repeated edits.
			Entry.KeyPressEvent -= EntryKeyPressEvent;
			Entry.KeyPressEvent += EntryKeyPressEvent;
			KeyCapture.Capture(Entry);
			Entry.ButtonPressEvent -= EntryButtonPressEvent;
			Entry.ButtonPressEvent += EntryButtonPressEvent;

			this.restartEdit = true;
			return true;
		}
		bool restartEdit;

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

			// The Entry is hidden, not released, and is reused by the next edit.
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
