/*
 * Group record for the 1C export: code, name, group flag and parent.
 */
namespace Warehouse.Exchange.Accounting.To1C.v7
{
	class Group1C
	{
		public string Code;
		public string Name;
		public string IsGroup;
		public string Parent;
	}
}
