/*
 * Holds a measure's code, short and full names and deletion flag.
 */
namespace Warehouse.Exchange.Accounting.To1C.v8
{
    class Measure1C
    {
        public string Code;

        public string Name;

        public string Deleted;

        public string FullName;
    }
}
