using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// Shows the text that <see cref="Lookup"/> gives for the value of the cell, and the value itself
    /// when the lookup has no text for it.
    /// </summary>
    public class CellTextLookup<T> : CellText
    {
        public IDictionary<T, string> Lookup { get; set; } = new Dictionary<T, string> ();

        public CellTextLookup (string propertyName)
            : base (propertyName)
        {
        }

        public CellTextLookup<T> Load (IEnumerable<KeyValuePair<T, string>> items)
        {
            Lookup = items.ToDictionary (i => i.Key, i => i.Value);
            return this;
        }

        public override string ObjectToString (CellPosition position, object value)
        {
            // An enum value is looked up by its number when the lookup is keyed by numbers.
            if (value is Enum && typeof (T).IsPrimitive)
                value = System.Convert.ChangeType (value, typeof (T));
            if (value is T key && Lookup != null && Lookup.TryGetValue (key, out string text))
                return base.ObjectToString (position, text);
            return base.ObjectToString (position, value);
        }
    }
}
