using System.Linq;

namespace Warehouse.Component.ListView
{
    public partial class ListViewSelection
    {
        /// <summary>The <paramref name="index"/>-th selected row, counting from the top.</summary>
        public int this [int index] => rows.ElementAt (index);
    }
}
