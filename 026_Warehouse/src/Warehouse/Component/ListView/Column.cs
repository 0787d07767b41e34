using System;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// A column of a ListView: its header, the cell that draws and edits its values, and its share
    /// of the width. Key presses, clicks and the end of an edit in its cells are raised here.
    /// </summary>
    public partial class Column
    {
        private ListView parentListView;
        private bool visible = true;

        public Column (string headerText, Cell cell, double width, string name = null)
        {
            HeaderText = headerText;
            ListCell = cell ?? throw new ArgumentNullException (nameof (cell));
            Width = width;
            Name = name;
            cell.ParentColumn = this;
        }

        public string HeaderText { get; set; }
        public string Name { get; set; }
        public Cell ListCell { get; }
        /// <summary>
        /// The column's share of the width, weighed against the other visible columns.
        /// </summary>
        public double Width { get; set; }
        public int MinWidth { get; set; }
        /// <summary>A column that stays in view: every column of a ListView does, as the columns share its width.</summary>
        public bool IsFrozen { get; set; }
        /// <summary>Whether the user may show and hide the column from the list's column menu (ColumnController.EnableColumnMenu).</summary>
        public bool UserShowable { get; set; }
        /// <summary>The direction its list is sorted in by its callers.</summary>
        public Warehouse.Data.SortDirection SortDirection { get; set; }
        public string FooterText { get; set; }
        /// <summary>The value the footer's text shows (a total), for a table of the list (ListView.ToDataTable).</summary>
        public object FooterValue { get; set; }

        /// <summary>
        /// The cell whose alignment the header text takes.
        /// </summary>
        public Cell HeaderCell { get; set; } = new CellText (string.Empty);

        /// <summary>
        /// The cell whose alignment and column span the footer text takes.
        /// </summary>
        public Cell FooterCell { get; set; } = new CellText (string.Empty);

        /// <summary>The text of the ListView's second header line (ListView.Header1Visible) over this column.</summary>
        public string Header1Text { get; set; }

        /// <summary>The cell whose alignment and column span the second header line's text takes.</summary>
        public Cell Header1Cell { get; set; }

        /// <summary>What the column's owner keeps with it.</summary>
        public object Tag { get; set; }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                parentListView?.QueueDraw ();
            }
        }

        internal ColumnController Controller { get; set; }

        public int Index => Controller?.IndexOf (this) ?? -1;

        public ListView ParentListView
        {
            get { return parentListView; }
            internal set { parentListView = value; }
        }

        public event CellKeyPressEventHandler KeyPressEvent;
        public event CellButtonPressEventHandler ButtonPressEvent;
        public event EventHandler<CellEditEndEventArgs> CellEditEnd;

        /// <summary>
        /// Asked before the edit moves on from a cell of this column (row, key); true when the
        /// handler moved it itself.
        /// </summary>
        public event Func<int, Gdk.Key, bool> EditNext;

        internal bool OnEditNext (int row, Gdk.Key key) => EditNext?.Invoke (row, key) ?? false;

        internal void OnKeyPress (CellKeyPressEventArgs args) => KeyPressEvent?.Invoke (this, args);

        internal void OnButtonPress (CellButtonPressEventArgs args) => ButtonPressEvent?.Invoke (this, args);

        internal void OnCellEditEnd (CellEditEndEventArgs args) => CellEditEnd?.Invoke (this, args);

        internal bool HasCellEditEnd => CellEditEnd != null;

        /// <summary>A column whose cells show the text of the rows' <paramref name="propertyName"/>.</summary>
        public Column (string headerText, string propertyName, double width, string name = null)
            : this (headerText, new CellText (propertyName), width, name)
        {
        }
    }
}
