/*
 * Price type record for the 1C export, holding a code and a name.
 */
namespace Warehouse.Exchange.Accounting.To1C.v7
{
	class PriceType1C
	{
		public string Code;
		public string Name;
	}
}
