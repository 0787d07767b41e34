using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// The selected rows of a ListView. Changed is raised on every change but QuietClear.
    /// </summary>
    public partial class ListViewSelection : IEnumerable<int>
    {
        private readonly SortedSet<int> rows = new SortedSet<int> ();

        public event EventHandler Changed;

        public int Count => rows.Count;

        public bool Contains (int row) => rows.Contains (row);

        public void Select (int row)
        {
            if (row >= 0 && rows.Add (row))
                OnChanged ();
        }

        public void Unselect (int row)
        {
            if (rows.Remove (row))
                OnChanged ();
        }

        public void Clear ()
        {
            if (rows.Count == 0)
                return;
            rows.Clear ();
            OnChanged ();
        }

        public void QuietClear ()
        {
            rows.Clear ();
        }

        private void OnChanged () => Changed?.Invoke (this, EventArgs.Empty);

        public IEnumerator<int> GetEnumerator () => rows.GetEnumerator ();

        IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();

        /// <summary>The <paramref name="index"/>-th selected row, counting from the top.</summary>
        public int this [int index] => rows.ElementAt (index);
    }
}
