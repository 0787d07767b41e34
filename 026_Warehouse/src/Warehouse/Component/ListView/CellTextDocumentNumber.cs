using System;
using System.Globalization;
using Warehouse.Business.Operations;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// A document number, shown zero-padded as documents print it.
    /// </summary>
    public class CellTextDocumentNumber : CellText
    {
        public CellTextDocumentNumber (string propertyName)
            : base (propertyName)
        {
        }

        public override string ObjectToString (CellPosition position, object value)
        {
            if (value is long || value is int)
                value = Operation.GetFormattedOperationNumber (Convert.ToInt64 (value));
            return base.ObjectToString (position, value);
        }

        public override object ParseObject (string text)
        {
            object parsed = base.ParseObject (text);
            return parsed is string s && long.TryParse (s.Trim (), NumberStyles.Integer, CultureInfo.InvariantCulture, out long number) ? number : parsed;
        }
    }
}
