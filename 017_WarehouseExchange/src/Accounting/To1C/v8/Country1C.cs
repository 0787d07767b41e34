/*
 * Holds a country's name, code and deletion flag as strings.
 */
namespace Warehouse.Exchange.Accounting.To1C.v8
{
    class Country1C
    {
        public string Name;

        public string Code;

        public string Deleted;
    }
}
