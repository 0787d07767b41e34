/*
 * Currency record for the 1C export: code, short name and full name.
 */
namespace Warehouse.Exchange.Accounting.To1C.v7
{
	class Currency1C
	{
		public string Code;
		public string Name;
		public string FullName;
	}
}
