using System.Collections.Generic;

namespace Warehouse.Sync.Common
{
    /// <summary>
    /// One row of a change log: the table, the kind of change, the changed record's id and the ids
    /// it refers to in other tables.
    /// </summary>
    public class ChangeItem
    {
        public string Table { get; set; }

        public ChangeType ChangeType { get; set; }

        public string IdValue { get; set; }

        public Dictionary<string, string> ForeignIds { get; set; } = new Dictionary<string, string>();
    }
}
