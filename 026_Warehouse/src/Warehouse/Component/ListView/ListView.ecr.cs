using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Component.ListView
{
    public partial class ListView
    {
        /// <summary>Sorts the shown model by the property, when the model can be sorted, and draws it again.</summary>
        public void Sort (string property, SortDirection direction)
        {
            if (!(model is ISortable sortable))
                return;
            sortable.Sort (property, direction);
            QueueDraw ();
        }
    }
}
