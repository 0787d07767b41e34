using System.Collections;
using System.Collections.Generic;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// The ordered columns of a ListView. A column's Index is its place in this list.
    /// </summary>
    public class ColumnController : IEnumerable<Column>
    {
        private readonly List<Column> columns = new List<Column> ();
        private ListView parentListView;

        internal ListView ParentListView
        {
            get { return parentListView; }
            set
            {
                parentListView = value;
                foreach (Column column in columns)
                    column.ParentListView = value;
            }
        }

        public int Count => columns.Count;

        /// <summary>Whether a right click on the list's header offers the columns the user may show and hide (Column.UserShowable).</summary>
        public bool EnableColumnMenu { get; set; }

        public Column this [int index] => columns [index];

        public Column this [string name] => columns.Find (c => c.Name == name);

        public Column Add (Column column)
        {
            Insert (columns.Count, column);
            return column;
        }

        public void Insert (int index, Column column)
        {
            columns.Insert (index, column);
            column.Controller = this;
            column.ParentListView = parentListView;
            parentListView?.QueueDraw ();
        }

        public bool Remove (Column column)
        {
            if (!columns.Remove (column))
                return false;
            column.Controller = null;
            parentListView?.QueueDraw ();
            return true;
        }

        public void Clear ()
        {
            foreach (Column column in columns)
                column.Controller = null;
            columns.Clear ();
            parentListView?.QueueDraw ();
        }

        public int IndexOf (Column column) => columns.IndexOf (column);

        /// <summary>The index of the first column that matches, or -1.</summary>
        public int IndexOf (Func<Column, bool> match) => columns.FindIndex (c => match (c));

        public IEnumerator<Column> GetEnumerator () => columns.GetEnumerator ();

        IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
    }
}
