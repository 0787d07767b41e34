using System.Globalization;
using Warehouse.Business.Entities;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// A right-aligned amount, shown with the precision of its price type.
    /// </summary>
    public class CellTextCurrency : CellText
    {
        public PriceType PriceType { get; set; }

        public CellTextCurrency (string propertyName, PriceType priceType = PriceType.Sale)
            : base (propertyName)
        {
            PriceType = priceType;
            Alignment = Pango.Alignment.Right;
        }

        public override string ObjectToString (CellPosition position, object value)
        {
            return value == null || value is string ? base.ObjectToString (position, value) : base.ObjectToString (position, Currency.ToString (System.Convert.ToDouble (value), PriceType));
        }

        public override object ParseObject (string text)
        {
            object parsed = base.ParseObject (text);
            if (!(parsed is string s))
                return parsed;
            return double.TryParse (s, NumberStyles.Number, CultureInfo.CurrentCulture, out double value) ? Currency.Round (value, PriceType) : 0d;
        }
    }
}
