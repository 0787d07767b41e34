using System.Collections.Generic;

namespace Warehouse.Sync.Common
{
    /// <summary>
    /// A batch of change log rows, in the order they were read.
    /// </summary>
    public class ChangeSet : List<ChangeItem>
    {
        public ChangeSet()
        {
        }

        public ChangeSet(IEnumerable<ChangeItem> items) : base(items)
        {
        }
    }
}
