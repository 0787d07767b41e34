/*
 * Pairs a VAT value with its code, both kept as strings.
 */
namespace Warehouse.Exchange.Accounting.To1C.v8
{
    class VAT1C
    {
        public string VATValue;

        public string Code;
    }
}
