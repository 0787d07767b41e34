using System;
using Gdk;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// Moves the edit through the cells of a ListView the way a data-entry grid does: Enter, Tab and
    /// Right go to the next editable cell (then to the next row, creating one at the end when
    /// allowed), Shift+Tab and Left go back, Up and Down change the row. The value typed in a cell
    /// is handed to the column's evaluator before the edit leaves it; a refused value keeps the edit
    /// in the cell, or opens the column's chooser when it has one.
    /// </summary>
    public class GridNavigator
    {
        private readonly ListView grid;

        public ListView Grid => grid;
        private readonly Func<int, int, bool> editCell;
        private readonly Func<CellPosition, string, bool> defaultEvaluate;
        private readonly Action<string, bool> defaultChoose;
        private readonly Action<int> deleteRow;

        /// <summary>
        /// <paramref name="editCell"/> starts editing a cell (row, column) and says whether it did;
        /// <paramref name="evaluate"/> and <paramref name="choose"/> serve columns that name none;
        /// <paramref name="deleteRow"/> removes a row on Ctrl+Delete; <paramref name="rowCreator"/>
        /// adds a row after the last one.
        /// </summary>
        public GridNavigator (ListView grid, Func<int, int, bool> editCell, Func<CellPosition, string, bool> evaluate = null,
            Action<string, bool> choose = null, Action<int> deleteRow = null, Func<bool> rowCreator = null)
        {
            this.grid = grid ?? throw new ArgumentNullException (nameof (grid));
            this.editCell = editCell ?? throw new ArgumentNullException (nameof (editCell));
            defaultEvaluate = evaluate;
            defaultChoose = choose;
            this.deleteRow = deleteRow;
            RowCreator = rowCreator;
        }

        /// <summary>
        /// Whether a new row may be added after the last one; without it rows may be added.
        /// </summary>
        public Func<bool> CanCreateNewRow { get; set; }

        /// <summary>
        /// Adds a row after the last one and says whether it did.
        /// </summary>
        public Func<bool> RowCreator { get; set; }

        /// <summary>
        /// Handles a key pressed in a cell of a column: <paramref name="evaluate"/> stores the
        /// text of the cell and says whether it is valid; <paramref name="choose"/> opens a list
        /// to choose the value from, with the typed text.
        /// </summary>
        public void ColumnKeyPress (CellKeyPressEventArgs args, Func<CellPosition, string, bool> evaluate, Action<string, bool> choose = null)
        {
            evaluate = evaluate ?? defaultEvaluate;
            choose = choose ?? defaultChoose;
            CellPosition cell = args.Cell;
            string text = args.Editing ? args.Entry.Text : null;

            if (KeyShortcuts.IsScreenModifierControl (args.EventKey.State) && args.GdkKey == KeyShortcuts.DeleteKey.Key) {
                if (deleteRow != null) {
                    grid.CancelCellEdit ();
                    deleteRow (cell.Row);
                    args.MarkAsHandled ();
                }
                return;
            }

            if (args.Editing && choose != null && KeyShortcuts.Equal (args.EventKey, KeyShortcuts.ChooseKey)) {
                choose (text, false);
                args.MarkAsHandled ();
                return;
            }

            switch (args.GdkKey) {
            case Key.Return:
            case Key.KP_Enter:
            case Key.Tab:
                if (args.Editing && !Evaluate (evaluate, cell, text)) {
                    if (choose != null)
                        choose (text, false);
                    else
                        editCell (cell.Row, cell.Column);
                } else
                    EditNext (cell.Column, cell.Row, args.GdkKey);
                break;
            case Key.ISO_Left_Tab:
                if (!LeaveCell (args, evaluate))
                    return;
                EditPrev (cell.Column, cell.Row, args.GdkKey);
                break;
            case Key.Right:
            case Key.KP_Right:
                if (args.Editing && args.Entry.CursorPosition < args.Entry.Text.Length)
                    return;
                if (!LeaveCell (args, evaluate))
                    return;
                EditNext (cell.Column, cell.Row, args.GdkKey);
                break;
            case Key.Left:
            case Key.KP_Left:
                if (args.Editing && args.Entry.CursorPosition > 0)
                    return;
                if (!LeaveCell (args, evaluate))
                    return;
                EditPrev (cell.Column, cell.Row, args.GdkKey);
                break;
            case Key.Up:
            case Key.KP_Up:
                if (!LeaveCell (args, evaluate))
                    return;
                if (cell.Row > 0)
                    editCell (cell.Row - 1, cell.Column);
                else
                    editCell (cell.Row, cell.Column);
                break;
            case Key.Down:
            case Key.KP_Down:
                if (!LeaveCell (args, evaluate))
                    return;
                if (cell.Row + 1 < grid.RowCount || CreateRow ())
                    editCell (cell.Row + 1, cell.Column);
                else
                    editCell (cell.Row, cell.Column);
                break;
            default:
                return;
            }
            args.MarkAsHandled ();
        }

        /// <summary>
        /// A double click in the edited cell: the value in it is checked, and the chooser opens on
        /// the cell's own value when the check passes, else on the text.
        /// </summary>
        public void ChooseCellValue (Func<CellPosition, string, bool> evaluate, Action<string, bool> choose, string value)
        {
            evaluate = evaluate ?? defaultEvaluate;
            choose = choose ?? defaultChoose;
            if (choose == null)
                return;
            bool valid = grid.EditedCell.IsValid && Evaluate (evaluate, grid.EditedCell, value);
            choose (value, valid);
        }

        /// <summary>
        /// Edits the next editable cell after (<paramref name="column"/>, <paramref name="row"/>):
        /// further along the row, else at the start of the next row, which is created when the
        /// last row is left and a new row is allowed. The column may take the move itself through
        /// its EditNext handler.
        /// </summary>
        public bool EditNext (int column, int row, Key key)
        {
            if (column >= 0 && column < grid.ColumnController.Count && grid.ColumnController [column].OnEditNext (row, key))
                return true;
            for (int c = column + 1; c < grid.ColumnController.Count; c++)
                if (TryEdit (row, c))
                    return true;
            if (row + 1 >= grid.RowCount && !CreateRow ())
                return false;
            for (int c = 0; c < grid.ColumnController.Count; c++)
                if (TryEdit (row + 1, c))
                    return true;
            return false;
        }

        /// <summary>
        /// Edits the editable cell before (<paramref name="column"/>, <paramref name="row"/>):
        /// back along the row, else at the end of the row above.
        /// </summary>
        public bool EditPrev (int column, int row, Key key)
        {
            for (int c = column - 1; c >= 0; c--)
                if (TryEdit (row, c))
                    return true;
            if (row <= 0)
                return false;
            for (int c = grid.ColumnController.Count - 1; c >= 0; c--)
                if (TryEdit (row - 1, c))
                    return true;
            return false;
        }

        private bool LeaveCell (CellKeyPressEventArgs args, Func<CellPosition, string, bool> evaluate)
        {
            if (!args.Editing || Evaluate (evaluate, args.Cell, args.Entry.Text))
                return true;
            editCell (args.Cell.Row, args.Cell.Column);
            args.MarkAsHandled ();
            return false;
        }

        private static bool Evaluate (Func<CellPosition, string, bool> evaluate, CellPosition cell, string text)
        {
            return evaluate == null || evaluate (cell, text);
        }

        private bool TryEdit (int row, int column)
        {
            Column col = grid.ColumnController [column];
            return col.Visible && col.ListCell.IsEditable && editCell (row, column);
        }

        private bool CreateRow ()
        {
            if (RowCreator == null || CanCreateNewRow != null && !CanCreateNewRow ())
                return false;
            return RowCreator ();
        }
    }
}
