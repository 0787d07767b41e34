using Warehouse.Business;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// A right-aligned percentage, shown with its sign ("20%") and edited as a number; the text
    /// typed in is read as a percentage expression.
    /// </summary>
    public class CellTextPercent : CellTextNumber
    {
        public CellTextPercent (string propertyName)
            : base (propertyName)
        {
        }

        public override string ObjectToString (CellPosition position, object value)
        {
            if (value == null || value is string)
                return base.ObjectToString (position, value);
            return Percent.ToString (System.Convert.ToDouble (value));
        }

        public override object ParseObject (string text)
        {
            return Percent.ParseExpression (text);
        }
    }
}
