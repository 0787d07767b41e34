using System;
using System.Collections;
using System.Linq;
using Gdk;
using Gtk;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Component.ListView
{
    public delegate int ListViewRowHeightHandler (Widget container);

    /// <summary>
    /// A grid of rows from Model and the columns of ColumnController, drawn with Cairo. One cell
    /// has the focus (or one row, when CellsFucusable is off); arrow, page, Home and End keys move
    /// it. An edited cell gets its editor laid over the cell; Enter ends the edit and Escape
    /// cancels it. Keys and clicks on a cell go first to its column's events.
    /// </summary>
    public partial class ListView : Fixed
    {
        private IList model;
        private ColumnController columnController;
        private CellPosition focusedCell = CellPosition.Empty;
        private CellPosition editedCell = CellPosition.Empty;
        private int topRow;
        private int rowHeight;
        private readonly Theme theme;

        public ListView ()
        {
            HasWindow = true;
            CanFocus = true;
            Events |= EventMask.ButtonPressMask | EventMask.ButtonReleaseMask | EventMask.KeyPressMask | EventMask.ScrollMask | EventMask.PointerMotionMask | EventMask.LeaveNotifyMask;
            ColumnController = new ColumnController ();
            theme = GtkTheme.CreateTheme (this);
        }

        public IList Model
        {
            get { return model; }
            set
            {
                CancelCellEdit ();
                model = value;
                Selection.QuietClear ();
                topRow = 0;
                focusedCell = CellPosition.Empty;
                QueueDraw ();
            }
        }

        public ColumnController ColumnController
        {
            get { return columnController; }
            set
            {
                CancelCellEdit ();
                if (columnController != null)
                    columnController.ParentListView = null;
                columnController = value ?? new ColumnController ();
                columnController.ParentListView = this;
                QueueDraw ();
            }
        }

        public ListViewSelection Selection { get; } = new ListViewSelection ();

        public bool CellsFucusable { get; set; }
        public bool AllowSelect { get; set; } = true;
        public bool AllowMultipleSelect { get; set; }
        public bool RulesHint { get; set; }
        /// <summary>
        /// When set, a click on a column's header sorts a sortable model by that column's name,
        /// ascending and then the other way at each next click, and the header shows the direction.
        /// </summary>
        public bool SortColumnsHint { get; set; }
        private int sortedColumn = -1;
        private Warehouse.Data.SortDirection sortedDirection;
        public bool DisableEdit { get; set; }
        /// <summary>
        /// When set, a click on a cell leaves the focus and the selection to the ListView's owner.
        /// </summary>
        public bool ManualFocusChange { get; set; }
        /// <summary>
        /// When set, cells leave starting and ending edits to the ListView's owner.
        /// </summary>
        public bool ManualEditControl { get; set; }
        public CellStyleProvider CellStyleProvider { get; set; }
        public bool HeaderVisible { get; set; } = true;

        /// <summary>A second header line above the header: the columns' Header1Text, spanning as their Header1Cell tells.</summary>
        public bool Header1Visible { get; set; }

        /// <summary>When set, a column's header dragged onto another's moves the column to that place (<see cref="ColumnsReordered"/>).</summary>
        public bool AllowColumnsReorder { get; set; }

        public event EventHandler<ColumnReorderEventArgs> ColumnsReordered;

        private int reorderedColumn = -1;

        /// <summary>How many rows the list shows at its present height.</summary>
        public int MaxRowsInWindow => VisibleRowCount;

        private int HeaderColumnAt (double x)
        {
            int [] widths = GetColumnWidths (Allocation.Width, out int [] offsets);
            for (int i = 0; i < widths.Length; i++)
                if (widths [i] > 0 && x >= offsets [i] && x < offsets [i] + widths [i])
                    return i;
            return -1;
        }

        /// <summary>The column and row of the cell the pressed mouse button went down on; -1 when none is pressed.</summary>
        public int PressedColumnIndex { get; private set; } = -1;
        public int PressedRowIndex { get; private set; } = -1;

        /// <summary>Whether dragging in the list may scroll it; a page dragging its own items turns it off.</summary>
        public bool AllowDragScroll { get; set; } = true;

        /// <summary>The mouse button was released over a cell.</summary>
        public event CellButtonPressEventHandler CellButtonReleaseEvent;

        /// <summary>The column in the middle of the list.</summary>
        public int GetColumnAtCenter () => HeaderColumnAt (Allocation.Width / 2);

        /// <summary>Brings <paramref name="column"/> in view: every column is, as the columns share the list's width.</summary>
        public void CenterColumn (int column) => QueueDraw ();

        public struct CachedColumn
        {
            public int X;
            public int Width;
        }

        protected override bool OnButtonReleaseEvent (EventButton evnt)
        {
            CellPosition released = CellAt ((int) evnt.X, (int) evnt.Y);
            if (released.IsValid && PressedRowIndex >= 0)
                CellButtonReleaseEvent?.Invoke (this, new CellButtonPressEventArgs (released, evnt));
            PressedColumnIndex = PressedRowIndex = -1;
            int source = reorderedColumn;
            reorderedColumn = -1;
            int target = source >= 0 && evnt.Y < HeaderHeight ? HeaderColumnAt (evnt.X) : -1;
            if (target < 0 || target == source)
                return base.OnButtonReleaseEvent (evnt);
            Column sourceColumn = columnController [source], targetColumn = columnController [target];
            columnController.Remove (sourceColumn);
            columnController.Insert (target, sourceColumn);
            ColumnsReordered?.Invoke (this, new ColumnReorderEventArgs (sourceColumn, targetColumn));
            return true;
        }

        public bool FooterVisible { get; set; }

        public int RowCount => model?.Count ?? 0;

        public object GetRowObject (int row) => model != null && row >= 0 && row < model.Count ? model [row] : null;

        /// <summary>
        /// The visible columns' rows as a table under the columns' headers, for a report or an export:
        /// <paramref name="formatted"/> as the cells show them, else as their values (a column of
        /// values of one type takes that type). A visible footer is one more row: its texts, or
        /// the values behind them (Column.FooterValue).
        /// </summary>
        public System.Data.DataTable ToDataTable (bool formatted)
        {
            var table = new System.Data.DataTable ();
            Column [] columns = columnController == null ? new Column [0] : columnController.Where (c => c.Visible).ToArray ();
            object [] [] rows = Enumerable.Range (0, RowCount).Select (row => columns.Select ((c, i) => {
                object value = c.ListCell.GetValue (row);
                return formatted ? c.ListCell.ObjectToString (new CellPosition (i, row), value) : value;
            }).ToArray ()).ToArray ();
            for (int i = 0; i < columns.Length; i++) {
                Type [] types = rows.Select (r => r [i]).Where (v => v != null).Select (v => v.GetType ()).Distinct ().ToArray ();
                table.Columns.Add (columns [i].HeaderText, formatted || types.Length != 1 ? typeof (string) : types [0]);
            }
            foreach (object [] row in rows)
                table.Rows.Add (row.Select ((v, i) => v == null ? DBNull.Value : table.Columns [i].DataType == typeof (string) ? v.ToString () : v).ToArray ());
            if (FooterVisible)
                table.Rows.Add (columns.Select ((c, i) => (formatted ? c.FooterText : c.FooterValue ?? (table.Columns [i].DataType == typeof (string) ? c.FooterText : null)) ?? (object) DBNull.Value).ToArray ());
            return table;
        }

        /// <summary>
        /// The style of the text of <paramref name="cell"/>: the column cell's provider decides,
        /// else the ListView's; without either the text is plain.
        /// </summary>
        public PangoStyle QueryCellStyle (StateType state, CellPosition cell)
        {
            var args = new CellStyleQueryEventArgs (state, cell) { RowObject = GetRowObject (cell.Row) };
            if (cell.Column >= 0 && cell.Column < columnController.Count)
                columnController [cell.Column].ListCell.GetCellStyle (this, args);
            else
                CellStyleProvider?.Invoke (this, args);
            return args.Style ?? new PangoStyle ();
        }

        #region Focus and navigation

        public CellPosition FocusedCell
        {
            get { return focusedCell; }
            set
            {
                if (focusedCell == value)
                    return;
                focusedCell = value;
                CellFocusIn?.Invoke (this, new CellEventArgs (value));
                QueueDraw ();
            }
        }

        public int FocusedRow => focusedCell.Row;

        public event EventHandler<CellEventArgs> CellFocusIn;

        /// <summary>
        /// Keys and clicks on any cell, after the cell's column has seen them.
        /// </summary>
        public event CellKeyPressEventHandler CellKeyPressEvent;
        public event CellButtonPressEventHandler CellButtonPressEvent;
        public event EventHandler<CellMotionEventArgs> CellMotionNotifyEvent;

        internal void OnCellKeyPress (CellKeyPressEventArgs args) => CellKeyPressEvent?.Invoke (this, args);

        internal void OnCellButtonPress (CellButtonPressEventArgs args) => CellButtonPressEvent?.Invoke (this, args);

        /// <summary>
        /// Gives the focus to <paramref name="row"/>, in the focused column, scrolling it into
        /// view when asked.
        /// </summary>
        public void FocusRow (int row, bool scrollToRow = true)
        {
            if (row < 0 || row >= RowCount)
                return;
            int column = focusedCell.Column >= 0 ? focusedCell.Column : FirstVisibleColumn ();
            FocusedCell = new CellPosition (Math.Max (column, 0), row);
            if (scrollToRow)
                ScrollToRow (row);
        }

        public void ScrollToRow (int row)
        {
            int visible = VisibleRowCount;
            if (row < topRow)
                topRow = row;
            else if (visible > 0 && row >= topRow + visible)
                topRow = row - visible + 1;
            topRow = Math.Max (0, topRow);
            QueueDraw ();
        }

        private int FirstVisibleColumn () => NextVisibleColumn (-1, 1);

        /// <summary>
        /// The index of the next visible column from <paramref name="from"/> in the direction
        /// <paramref name="step"/>, or -1 when there is none.
        /// </summary>
        private int NextVisibleColumn (int from, int step)
        {
            for (int i = from + step; i >= 0 && i < columnController.Count; i += step)
                if (columnController [i].Visible)
                    return i;
            return -1;
        }

        /// <summary>
        /// Moves the focus for a navigation key; false for any other key or when the focus
        /// can't move further.
        /// </summary>
        public bool MoveFocus (Gdk.Key key)
        {
            int rows = RowCount;
            if (rows == 0)
                return false;
            CellPosition from = focusedCell.IsValid ? focusedCell : new CellPosition (FirstVisibleColumn (), -1);
            int row = from.Row, column = from.Column;
            int page = Math.Max (1, VisibleRowCount - 1);
            switch (key) {
            case Gdk.Key.Up:
            case Gdk.Key.KP_Up:
                row = Math.Max (0, row - 1);
                break;
            case Gdk.Key.Down:
            case Gdk.Key.KP_Down:
                row = Math.Min (rows - 1, row + 1);
                break;
            case Gdk.Key.Page_Up:
                row = Math.Max (0, row - page);
                break;
            case Gdk.Key.Page_Down:
                row = Math.Min (rows - 1, row + page);
                break;
            case Gdk.Key.Home:
                row = 0;
                break;
            case Gdk.Key.End:
                row = rows - 1;
                break;
            case Gdk.Key.Left:
            case Gdk.Key.Right:
                if (!CellsFucusable)
                    return false;
                int next = NextVisibleColumn (column, key == Gdk.Key.Left ? -1 : 1);
                if (next < 0)
                    return false;
                column = next;
                row = Math.Max (row, 0);
                break;
            default:
                return false;
            }
            var target = new CellPosition (column, row);
            if (target == focusedCell)
                return false;
            FocusedCell = target;
            ScrollToRow (row);
            if (AllowSelect && row != from.Row) {
                Selection.QuietClear ();
                Selection.Select (row);
            }
            return true;
        }

        #endregion

        #region Editing

        public CellPosition EditedCell => editedCell;

        public object EditedCellValue
        {
            get => editedCell.IsValid ? columnController [editedCell.Column].ListCell.EditValue : null;
            set { if (editedCell.IsValid) columnController [editedCell.Column].ListCell.EditValue = value; }
        }

        /// <summary>
        /// Starts editing the named cell: false when editing is disabled, the cell is out of range
        /// or its column's cell is not editable.
        /// </summary>
        public bool BeginCellEdit (CellEventArgs args)
        {
            CellPosition cell = args.Cell;
            if (DisableEdit || cell.Row < 0 || cell.Row >= RowCount || cell.Column < 0 || cell.Column >= columnController.Count)
                return false;
            Column column = columnController [cell.Column];
            if (!column.Visible || !column.ListCell.IsEditable)
                return false;
            if (editedCell.IsValid && editedCell != cell)
                CancelCellEdit ();
            editedCell = cell;
            FocusedCell = cell;
            ScrollToRow (cell.Row);
            if (!column.ListCell.BeginCellEdit (args)) {
                editedCell = CellPosition.Empty;
                return false;
            }
            QueueDraw ();
            return true;
        }

        /// <summary>
        /// Ends the edit with <paramref name="newValue"/>. The column's CellEditEnd handlers store
        /// the value; without handlers the cell writes it into the row's object. A false Result
        /// keeps the edit going.
        /// </summary>
        public virtual bool EndCellEdit (object newValue)
        {
            if (!editedCell.IsValid)
                return false;
            CellPosition cell = editedCell;
            Column column = columnController [cell.Column];
            var args = new CellEditEndEventArgs (cell, newValue);
            if (column.HasCellEditEnd)
                column.OnCellEditEnd (args);
            else
                column.ListCell.SetValue (cell.Row, newValue);
            if (!args.Result)
                return false;
            if (editedCell == cell)
                StopEdit ();
            return true;
        }

        public void CancelCellEdit ()
        {
            if (editedCell.IsValid)
                StopEdit ();
        }

        private void StopEdit ()
        {
            Column column = columnController [editedCell.Column];
            editedCell = CellPosition.Empty;
            column.ListCell.ReleaseEditor ();
            GrabFocus ();
            QueueDraw ();
        }

        internal void AttachEditor (Widget editor) => Put (editor, 0, 0);

        internal void DetachEditor (Widget editor) => Remove (editor);

        internal void PlaceEditor (Widget editor, Gdk.Rectangle area)
        {
            Fixed.FixedChild child = (Fixed.FixedChild) this [editor];
            if (child.X != area.X || child.Y != area.Y)
                Move (editor, area.X, area.Y);
            if (editor.WidthRequest != area.Width || editor.HeightRequest != area.Height)
                editor.SetSizeRequest (area.Width, area.Height);
        }

        /// <summary>
        /// A key in the editor of the edited cell: the column sees it first, then Enter ends the
        /// edit and Escape cancels it.
        /// </summary>
        internal bool OnEditorKeyPress (EventKey eventKey, Entry entry)
        {
            if (!editedCell.IsValid)
                return false;
            var args = new CellKeyPressEventArgs (editedCell, eventKey, entry);
            columnController [editedCell.Column].ListCell.OnKeyPressEvent (args);
            if (args.RetVal != null)
                return true;
            switch (eventKey.Key) {
            case Gdk.Key.Return:
            case Gdk.Key.KP_Enter:
                EndCellEdit (EditedCellValue);
                return true;
            case Gdk.Key.Escape:
                CancelCellEdit ();
                return true;
            }
            return false;
        }

        #endregion

        #region Events

        /// <summary>
        /// Handles <paramref name="evnt"/> as if pressed on the ListView, e.g. an arrow key from a
        /// cell's editor.
        /// </summary>
        public bool OnKeyPress (EventKey evnt)
        {
            return OnKeyPressEvent (evnt);
        }

        protected override bool OnKeyPressEvent (EventKey evnt)
        {
            if (focusedCell.IsValid && focusedCell.Column < columnController.Count) {
                var args = new CellKeyPressEventArgs (focusedCell, evnt, null);
                columnController [focusedCell.Column].ListCell.OnKeyPressEvent (args);
                if (args.RetVal != null)
                    return true;
            }
            if ((evnt.Key == Gdk.Key.Return || evnt.Key == Gdk.Key.KP_Enter) && focusedCell.IsValid && RowActivated != null) {
                OnRowActivated (focusedCell.Row);
                return true;
            }
            return MoveFocus (evnt.Key) || base.OnKeyPressEvent (evnt);
        }

        protected override bool OnButtonPressEvent (EventButton evnt)
        {
            if (!HasFocus)
                GrabFocus ();
            if (columnController != null && columnController.EnableColumnMenu && evnt.Button == 3 && evnt.Y < HeaderHeight) {
                ShowColumnMenu ();
                return true;
            }
            if (AllowColumnsReorder && evnt.Y < HeaderHeight)
                reorderedColumn = HeaderColumnAt (evnt.X);
            if (SortColumnsHint && evnt.Y < HeaderHeight && model is Warehouse.Data.Model.ISortable sortable) {
                int [] widths = GetColumnWidths (Allocation.Width, out int [] offsets);
                int column = -1;
                for (int i = 0; i < widths.Length; i++)
                    if (widths [i] > 0 && evnt.X >= offsets [i] && evnt.X < offsets [i] + widths [i] && columnController [i].Name != null)
                        column = i;
                if (column >= 0) {
                    sortedDirection = column == sortedColumn && sortedDirection == Warehouse.Data.SortDirection.Ascending ?
                        Warehouse.Data.SortDirection.Descending : Warehouse.Data.SortDirection.Ascending;
                    sortedColumn = column;
                    sortable.Sort (columnController [column].Name, sortedDirection);
                    QueueDraw ();
                    return true;
                }
            }
            CellPosition cell = CellAt ((int) evnt.X, (int) evnt.Y);
            if (!cell.IsValid)
                return base.OnButtonPressEvent (evnt);
            PressedColumnIndex = cell.Column;
            PressedRowIndex = cell.Row;
            var args = new CellButtonPressEventArgs (cell, evnt);
            columnController [cell.Column].ListCell.RaiseButtonPressEvent (args);
            if (args.RetVal != null)
                return true;
            if (editedCell.IsValid && editedCell != cell)
                EndCellEdit (EditedCellValue);
            if (evnt.Type == EventType.TwoButtonPress)
                OnRowActivated (cell.Row);
            if (ManualFocusChange)
                return true;
            FocusedCell = cell;
            if (AllowSelect) {
                bool add = AllowMultipleSelect && (evnt.State & ModifierType.ControlMask) != 0;
                if (!add)
                    Selection.QuietClear ();
                if (add && Selection.Contains (cell.Row))
                    Selection.Unselect (cell.Row);
                else
                    Selection.Select (cell.Row);
            }
            QueueDraw ();
            return true;
        }

        protected override bool OnMotionNotifyEvent (EventMotion evnt)
        {
            CellPosition cell = CellAt ((int) evnt.X, (int) evnt.Y);
            if (cell.IsValid)
                CellMotionNotifyEvent?.Invoke (this, new CellMotionEventArgs (cell, evnt));
            SetLinkCell (cell.IsValid && columnController [cell.Column].ListCell.IsLinkButton ? cell : CellPosition.Empty);
            return base.OnMotionNotifyEvent (evnt);
        }

        protected override bool OnLeaveNotifyEvent (EventCrossing evnt)
        {
            SetLinkCell (CellPosition.Empty);
            return base.OnLeaveNotifyEvent (evnt);
        }

        private CellPosition linkCell = CellPosition.Empty;

        /// <summary>Tells the link cell the pointer left, and the one it came over, that it did; over a link the pointer is a hand.</summary>
        private void SetLinkCell (CellPosition cell)
        {
            if (cell == linkCell)
                return;
            CellPosition left = linkCell;
            linkCell = cell;
            if (left.IsValid && left.Column < columnController.Count)
                columnController [left.Column].ListCell.RaiseLinkButtonLeave (left);
            if (GdkWindow != null)
                GdkWindow.Cursor = cell.IsValid ? new Cursor (CursorType.Hand2) : null;
            if (cell.IsValid)
                columnController [cell.Column].ListCell.RaiseLinkButtonEnter (cell);
        }

        /// <summary>Forgets a press on the header that would move a column when the button is let go.</summary>
        /// <summary>Pops up a check item for each column the user may show, which shows or hides it.</summary>
        public Menu ShowColumnMenu ()
        {
            var menu = new Menu ();
            foreach (Column column in columnController.Where (c => c.UserShowable)) {
                var item = new CheckMenuItem (column.HeaderText) { Active = column.Visible };
                item.Toggled += (sender, args) => column.Visible = item.Active;
                menu.Append (item);
            }
            menu.ShowAll ();
            menu.Popup ();
            return menu;
        }

        public void ResetButtonPressState ()
        {
            reorderedColumn = -1;
        }

        /// <summary>The top left corner of the cell at <paramref name="column"/> and <paramref name="row"/>, in the ListView's own coordinates.</summary>
        public Gdk.Point GetCellPosition (int column, int row)
        {
            GetColumnWidths (Allocation.Width, out int [] offsets);
            int x = column >= 0 && column < offsets.Length ? offsets [column] : 0;
            return new Gdk.Point (x, HeaderHeight + (row - topRow) * RowHeight);
        }

        protected override bool OnScrollEvent (EventScroll evnt)
        {
            int max = Math.Max (0, RowCount - VisibleRowCount);
            topRow = Math.Min (max, Math.Max (0, topRow + (evnt.Direction == ScrollDirection.Up ? -3 : 3)));
            QueueDraw ();
            return true;
        }

        #endregion

        #region Layout and drawing

        /// <summary>
        /// Gives the height of the rows; without it a row is one line of text high.
        /// </summary>
        public ListViewRowHeightHandler RowHeightProvider { get; set; }

        /// <summary>Gives the height of the header; without it the header is a row high.</summary>
        public ListViewRowHeightHandler HeaderHeightProvider { get; set; }

        /// <summary>Gives the style of the header's texts (the cell's row is -1); without it they are plain.</summary>
        public CellStyleProvider HeaderStyleProvider { get; set; }

        /// <summary>Whether the row height is measured again each time it is needed rather than once.</summary>
        public bool RecomputeRowHeight { get; set; }

        private Action<Theme> onThemeCreated;

        /// <summary>Handed the list's theme, at once, so that the caller can adjust it.</summary>
        public Action<Theme> OnThemeCreated
        {
            get => onThemeCreated;
            set {
                onThemeCreated = value;
                value?.Invoke (theme);
            }
        }

        private int RowHeight
        {
            get
            {
                if (RowHeightProvider != null)
                    return Math.Max (1, RowHeightProvider (this));
                if (rowHeight == 0 || RecomputeRowHeight) {
                    using (var layout = new Pango.Layout (PangoContext)) {
                        layout.SetText ("W");
                        layout.GetPixelSize (out int _, out int height);
                        rowHeight = height + 8;
                    }
                }
                return rowHeight;
            }
        }

        private int HeaderHeight => !HeaderVisible ? 0 : Header1Height + (HeaderHeightProvider != null ? Math.Max (1, HeaderHeightProvider (this)) : RowHeight);

        /// <summary>Two lines of text for the second header line.</summary>
        private int Header1Height => HeaderVisible && Header1Visible ? RowHeight * 2 - 8 : 0;

        private int FooterHeight => FooterVisible ? RowHeight : 0;

        private int VisibleRowCount => Math.Max (0, (Allocation.Height - HeaderHeight - FooterHeight) / RowHeight);

        /// <summary>
        /// The x and width of each column: the visible columns share the width by their Width
        /// weights and get at least their MinWidth; hidden columns get no width.
        /// </summary>
        public int [] GetColumnWidths (int totalWidth, out int [] offsets)
        {
            int count = columnController.Count;
            var widths = new int [count];
            offsets = new int [count];
            double weights = columnController.Where (c => c.Visible).Sum (c => Math.Max (c.Width, 0));
            int x = 0;
            for (int i = 0; i < count; i++) {
                Column column = columnController [i];
                offsets [i] = x;
                if (!column.Visible)
                    continue;
                int width = weights > 0 ? (int) (totalWidth * Math.Max (column.Width, 0) / weights) : 0;
                widths [i] = Math.Max (width, column.MinWidth);
                x += widths [i];
            }
            return widths;
        }

        /// <summary>
        /// The cell under a point of the widget, or CellPosition.Empty.
        /// </summary>
        public CellPosition CellAt (int x, int y)
        {
            int row = y < HeaderHeight ? -1 : topRow + (y - HeaderHeight) / RowHeight;
            if (row < 0 || row >= RowCount)
                return CellPosition.Empty;
            int [] widths = GetColumnWidths (Allocation.Width, out int [] offsets);
            for (int i = 0; i < widths.Length; i++)
                if (widths [i] > 0 && x >= offsets [i] && x < offsets [i] + widths [i])
                    return new CellPosition (i, row);
            return CellPosition.Empty;
        }

        protected override void OnSizeRequested (ref Requisition requisition)
        {
            base.OnSizeRequested (ref requisition);
            requisition.Width = Math.Max (requisition.Width, columnController.Where (c => c.Visible).Sum (c => c.MinWidth));
            requisition.Height = Math.Max (requisition.Height, HeaderHeight + FooterHeight + RowHeight);
        }

        protected override bool OnExposeEvent (EventExpose evnt)
        {
            if (evnt.Window != GdkWindow)
                return base.OnExposeEvent (evnt);

            int width = Allocation.Width, height = Allocation.Height;
            int [] widths = GetColumnWidths (width, out int [] offsets);
            using (Cairo.Context cr = Gdk.CairoHelper.Create (GdkWindow))
            using (var layout = new Pango.Layout (PangoContext)) {
                SetColor (cr, Style.Base (StateType.Normal));
                cr.Paint ();

                var columnCache = widths.Select ((w, i) => new CachedColumn { X = offsets [i], Width = w }).ToArray ();
                int y = HeaderHeight;
                int last = Math.Min (RowCount, topRow + VisibleRowCount + 1);
                for (int row = topRow; row < last; row++, y += RowHeight) {
                    bool selected = Selection.Contains (row);
                    StateType state = selected ? StateType.Selected : StateType.Normal;
                    if (selected || (RulesHint && row % 2 == 1)) {
                        SetColor (cr, selected ? Style.Base (StateType.Selected) : Style.Background (StateType.Normal));
                        cr.Rectangle (0, y, width, RowHeight);
                        cr.Fill ();
                    }
                    for (int i = 0; i < widths.Length; i++) {
                        if (widths [i] == 0)
                            continue;
                        var position = new CellPosition (i, row);
                        var area = new Gdk.Rectangle (offsets [i], y, widths [i], RowHeight);
                        cr.Save ();
                        cr.Rectangle (area.X, area.Y, area.Width, area.Height);
                        cr.Clip ();
                        var cellContext = new CellContext { Context = cr, Layout = layout, Area = area, Sensitive = Sensitive, Widget = this, Theme = theme, ColumnCache = columnCache };
                        Cell cell = columnController [i].ListCell;
                        if ((cell.SupportedRenderModes & ListCellRenderMode.Background) != 0) {
                            cr.Save ();
                            cr.Translate (area.X, area.Y);
                            cell.RenderBackground (cellContext, state, position);
                            cr.Restore ();
                        }
                        bool fromCorner = (cell.SupportedRenderModes & ListCellRenderMode.FullRow) != 0;
                        if (fromCorner)
                            cr.Translate (area.X, area.Y);
                        cell.Render (cellContext, state, position);
                        if ((cell.SupportedRenderModes & ListCellRenderMode.Foreground) != 0)
                            cell.RenderForeground (cellContext, state, position);
                        if (fromCorner)
                            cr.Translate (-area.X, -area.Y);
                        if (cell.DrawColumnSeparators) {
                            SetColor (cr, Style.Mid (StateType.Normal));
                            cr.LineWidth = 1;
                            cr.MoveTo (area.Right - 0.5, area.Y);
                            cr.LineTo (area.Right - 0.5, area.Bottom);
                            cr.Stroke ();
                        }
                        cr.Restore ();
                        if (CellsFucusable && position == focusedCell || !CellsFucusable && i == 0 && row == focusedCell.Row) {
                            SetColor (cr, Style.Text (state));
                            cr.LineWidth = 1;
                            cr.Rectangle (CellsFucusable ? area.X + 0.5 : 0.5, area.Y + 0.5, (CellsFucusable ? area.Width : width) - 1, area.Height - 1);
                            cr.Stroke ();
                        }
                    }
                }

                if (HeaderVisible && Header1Visible)
                    DrawLine (cr, layout, 0, widths, offsets, c => c.Header1Text, c => c.Header1Cell, height: Header1Height);
                if (HeaderVisible)
                    DrawLine (cr, layout, Header1Height, widths, offsets, c => SortColumnsHint && c.Index == sortedColumn ?
                        c.HeaderText + (sortedDirection == Warehouse.Data.SortDirection.Ascending ? " \u25B2" : " \u25BC") : c.HeaderText, c => c.HeaderCell,
                        HeaderStyleProvider == null ? (Func<int, PangoStyle>) null : i => {
                            var args = new CellStyleQueryEventArgs (StateType.Normal, new CellPosition (i, -1));
                            HeaderStyleProvider (this, args);
                            return args.Style;
                        });
                if (FooterVisible)
                    DrawLine (cr, layout, height - FooterHeight, widths, offsets, c => c.FooterText, c => c.FooterCell);
            }
            return base.OnExposeEvent (evnt);
        }

        private void DrawLine (Cairo.Context cr, Pango.Layout layout, int y, int [] widths, int [] offsets, Func<Column, string> text, Func<Column, Cell> cell, Func<int, PangoStyle> style = null, int height = 0)
        {
            SetColor (cr, Style.Background (StateType.Active));
            cr.Rectangle (0, y, Allocation.Width, height > 0 ? height : style != null ? HeaderHeight - y : RowHeight);
            cr.Fill ();
            for (int i = 0; i < widths.Length; i++) {
                if (widths [i] == 0)
                    continue;
                Cell textCell = cell (columnController [i]);
                int width = widths [i];
                for (int j = i + 1; j < widths.Length && j < i + (textCell?.ColumnSpan ?? 1); j++)
                    width += widths [j];
                layout.Width = (int) (Math.Max (width - 8, 1) * Pango.Scale.PangoScale);
                layout.Ellipsize = Pango.EllipsizeMode.End;
                layout.Alignment = textCell?.Alignment ?? Pango.Alignment.Left;
                PangoStyle textStyle = style?.Invoke (i);
                if (textStyle != null) {
                    textStyle.Text = text (columnController [i]) ?? string.Empty;
                    layout.SetMarkup (textStyle);
                } else {
                    // the rows' text styles stay on the layout until set again
                    layout.Attributes = new Pango.AttrList ();
                    layout.SetText (text (columnController [i]) ?? string.Empty);
                }
                SetColor (cr, Style.Foreground (StateType.Normal));
                cr.MoveTo (offsets [i] + 4, y + 4);
                Pango.CairoHelper.ShowLayout (cr, layout);
            }
        }

        private static void SetColor (Cairo.Context cr, Gdk.Color color)
        {
            cr.SetSourceRGB (color.Red / 65535.0, color.Green / 65535.0, color.Blue / 65535.0);
        }

        #endregion

        /// <summary>Sorts the shown model by the property, when the model can be sorted, and draws it again.</summary>
        public void Sort (string property, SortDirection direction)
        {
            if (!(model is ISortable sortable))
                return;
            sortable.Sort (property, direction);
            QueueDraw ();
            SortApplied?.Invoke (this, EventArgs.Empty);
        }

        /// <summary>
        /// A row was double-clicked, or Enter was pressed on it.
        /// </summary>
        public event EventHandler<Warehouse.Data.RowActivatedArgs> RowActivated;

        /// <summary>Activates the focused row, as a double click on it does.</summary>
        public void ActivateRow ()
        {
            OnRowActivated (FocusedRow);
        }

        /// <summary>Whether a filter typed is still waiting to be applied; this list applies each at once.</summary>
        public bool AutoFilterDebouncing => false;

        private void OnRowActivated (int row)
        {
            if (row >= 0 && row < RowCount)
                RowActivated?.Invoke (this, new Warehouse.Data.RowActivatedArgs (row));
        }

        /// <summary>
        /// Whether the rows are filtered by the text given to SetAutoFilter or AutoFilterValue.
        /// </summary>
        public bool EnableAutoFilter { get; set; }

        /// <summary>
        /// The text the rows of a filterable model are matched against; empty shows them all.
        /// </summary>
        public string AutoFilterValue
        {
            get { return (model as IFilterable)?.Filter ?? string.Empty; }
            set { SetAutoFilter (value, false); }
        }

        /// <summary>
        /// Shows only the rows of the model that match <paramref name="filter"/>, when auto
        /// filtering is on and the model can filter; with <paramref name="selectFirst"/> the first
        /// row left is focused and selected.
        /// </summary>
        public void SetAutoFilter (string filter, bool selectFirst)
        {
            if (!EnableAutoFilter || !(model is IFilterable filterable))
                return;

            CancelCellEdit ();
            filterable.SetFilter (filter);
            Selection.Clear ();
            topRow = 0;
            focusedCell = CellPosition.Empty;
            if (selectFirst && RowCount > 0) {
                FocusRow (0);
                Selection.Select (0);
            }
            QueueDraw ();
            AutoFilterChanged?.Invoke (this, EventArgs.Empty);
            AutoFilterApplied?.Invoke (this, EventArgs.Empty);
        }

        /// <summary>As SetAutoFilter (filter, selectFirst); with <paramref name="force"/> also while auto filtering is off.</summary>
        public void SetAutoFilter (string filter, bool selectFirst, bool force)
        {
            bool enabled = EnableAutoFilter;
            EnableAutoFilter |= force;
            SetAutoFilter (filter, selectFirst);
            EnableAutoFilter = enabled;
        }

        /// <summary>The filter text changed.</summary>
        public event EventHandler AutoFilterChanged;

        /// <summary>The rows were filtered again by the filter text.</summary>
        public event EventHandler AutoFilterApplied;

        /// <summary>The rows were sorted again.</summary>
        public event EventHandler SortApplied;

        /// <summary>Whether rows may be dragged out of the list; they are not unless it is set.</summary>
        public bool RowsDraggable { get; set; }

        /// <summary>Scrolls vertically so that <paramref name="row"/> is in view.</summary>
        public void ScrollToV (int row)
        {
            ScrollToRow (row);
        }

        /// <summary>Scrolls so that <paramref name="row"/> is in the middle of the rows in view.</summary>
        public void CenterRow (int row)
        {
            topRow = Math.Max (0, Math.Min (row - VisibleRowCount / 2, RowCount - VisibleRowCount));
            QueueDraw ();
        }
    }
}
