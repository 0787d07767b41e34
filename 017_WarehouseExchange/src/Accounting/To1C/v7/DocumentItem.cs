/*
 * One document line for the 1C 7.7 export, with quantity, sums, VAT and prices all stored as text.
 */
namespace Warehouse.Exchange.Accounting.To1C.v7
{
	class DocumentItem
	{
		public string Code;
		public string Qtty;
		public string Sum;
		public string CustomDeclaration;
		public string SumIn;
		public string SumOut;
		public string VATIn;
		public string VATOut;
		public string PriceIn;
		public string PriceOut;
	}
}
