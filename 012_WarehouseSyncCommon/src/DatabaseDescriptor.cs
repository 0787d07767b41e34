/*
 * Holds table descriptors as an ordered list and answers name lookups through a dictionary built
 * from each entry's Table on first lookup; unknown names return null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Sync.Common
{
    public class DatabaseDescriptor : List<TableDescriptor>
    {
        Dictionary<string, TableDescriptor> m_Dic;

        public DatabaseDescriptor()
        {
        }

        public TableDescriptor this[string table]
        {
            get
            {
                if (m_Dic == null)
                {
                    m_Dic = this.ToDictionary(a => a.Table, a => a);
                }

                return m_Dic.TryGetValue(table, out var value) ? value : null;
            }
        }
    }
}
