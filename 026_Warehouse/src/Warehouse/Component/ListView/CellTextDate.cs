using System;
using Warehouse.Business;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// A date, shown and typed in the short date of the interface language; an empty date shows
    /// nothing.
    /// </summary>
    public class CellTextDate : CellText
    {
        public CellTextDate (string propertyName)
            : base (propertyName)
        {
        }

        public override string ObjectToString (CellPosition position, object value)
        {
            if (value is DateTime date)
                value = date == DateTime.MinValue ? string.Empty : Format (date);
            return base.ObjectToString (position, value);
        }

        public override object ParseObject (string text)
        {
            object parsed = base.ParseObject (text);
            return parsed is string s ? Parse (s) : parsed;
        }

        protected virtual string Format (DateTime date) => BusinessDomain.GetFormattedDate (date);

        protected virtual DateTime Parse (string text) => BusinessDomain.GetDateValue (text);
    }

    /// <summary>
    /// A date with its time of day.
    /// </summary>
    public class CellTextDateTime : CellTextDate
    {
        public CellTextDateTime (string propertyName)
            : base (propertyName)
        {
        }

        protected override string Format (DateTime date) => BusinessDomain.GetFormattedDateTime (date);

        protected override DateTime Parse (string text) => BusinessDomain.GetDateTimeValue (text);
    }
}
