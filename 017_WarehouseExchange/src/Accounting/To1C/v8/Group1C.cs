/*
 * Holds a group's code, name, group flag and parent as strings.
 */
namespace Warehouse.Exchange.Accounting.To1C.v8
{
    class Group1C
    {
        public string Code;

        public string Name;

        public string IsGroup;

        public string Parent;
    }
}
