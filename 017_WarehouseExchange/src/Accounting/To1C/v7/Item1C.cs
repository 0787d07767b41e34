/*
 * Item record for the 1C export, with every field, including the group flag and VAT value, held as
 * a string.
 */
namespace Warehouse.Exchange.Accounting.To1C.v7
{
	class Item1C
	{
		public string Code;
		public string IsGroup;
		public string Parent;
		public string ItemType;
		public string NomenclatureType;
		public string VATValue;
		public string FullName;
		public string CurrencyCode;
		public string MeasureCode;
		public string NomenclatureKind;
	}
}
