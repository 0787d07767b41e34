/*
 * VAT rate record for the 1C export: value, code and name as text.
 */
namespace Warehouse.Exchange.Accounting.To1C.v7
{
	class VAT1C
	{
		public string VATValue;
		public string Code;
		public string Name;
	}
}
