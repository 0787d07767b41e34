/*
 * Holds a batch of EntityItem records together with the EnumerationCursor position that goes with
 * that batch.
 */
using System.Collections.Generic;

namespace Warehouse.Sync.Common;

public class EntitySet
{
    private EnumerationCursor _cursor;
    private readonly List<EntityItem> _items = new List<EntityItem>();

    public EntitySet()
    {
    }

    public EnumerationCursor Cursor
    {
        get => _cursor;
        set => _cursor = value;
    }

    public List<EntityItem> Entities
    {
        get => _items;
    }
}
