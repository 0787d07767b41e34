/*
 * Holds a price type's code, name and comment as strings.
 */
namespace Warehouse.Exchange.Accounting.To1C.v8
{
    class PriceType1C
    {
        public string Code;

        public string Name;

        public string Comment;
    }
}
