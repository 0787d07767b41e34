/*
 * Object record for the 1C export: code, name, type and price type.
 */
namespace Warehouse.Exchange.Accounting.To1C.v7
{
	class Object1C
	{
		public string Code;
		public string Name;
		public string Type;
		public string PriceType;
	}
}
