using System;
using Warehouse.Data.Model;

namespace Warehouse.Component.ListView
{
    public partial class ListView
    {
        /// <summary>
        /// A row was double-clicked, or Enter was pressed on it.
        /// </summary>
        public event EventHandler<Warehouse.Data.RowActivatedArgs> RowActivated;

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
        }

        /// <summary>Whether rows may be dragged out of the list; they are not unless it is set.</summary>
        public bool RowsDraggable { get; set; }

        /// <summary>Scrolls vertically so that <paramref name="row"/> is in view.</summary>
        public void ScrollToV (int row)
        {
            ScrollToRow (row);
        }
    }
}
