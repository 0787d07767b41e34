using System.Globalization;
using Warehouse.Data;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// A right-aligned number, shown with FixedDigits digits after the decimal point (all its
    /// digits while FixedDigits is negative).
    /// </summary>
    public class CellTextNumber : CellText
    {
        public int FixedDigits { get; set; } = -1;

        public CellTextNumber (string propertyName)
            : base (propertyName)
        {
            Alignment = Pango.Alignment.Right;
        }

        public override string ObjectToString (CellPosition position, object value)
        {
            if (value == null || value is string)
                return base.ObjectToString (position, value);
            double number = System.Convert.ToDouble (value);
            return base.ObjectToString (position, FixedDigits < 0 ? Number.ToEditString (number) : number.ToString ("N" + FixedDigits, CultureInfo.CurrentCulture));
        }

        public override object ParseObject (string text)
        {
            object parsed = base.ParseObject (text);
            return parsed is string s ? Number.ParseExpression (s) : parsed;
        }
    }
}
