/*
 * VAT calculation mode record for the 1C export: included flag, code and name.
 */
namespace Warehouse.Exchange.Accounting.To1C.v7
{
	class VATCalculationMode1C
	{
		public string VATIncluded;
		public string Code;
		public string Name;
	}
}
