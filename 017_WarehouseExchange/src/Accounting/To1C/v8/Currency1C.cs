/*
 * Holds a currency's code, names and alternate code as strings.
 */
namespace Warehouse.Exchange.Accounting.To1C.v8
{
    class Currency1C
    {
        public string Code;

        public string Name;

        public string FullName;

        public string AltCode;
    }
}
