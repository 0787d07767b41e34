/*
 * Holds one document line: item code, quantity, sums, VAT and incoming and outgoing prices, all as
 * unvalidated strings.
 */
namespace Warehouse.Exchange.Accounting.To1C.v8
{
    class DocumentItem1C
    {
        public string Code;

        public string Qtty;

        public string Sum;

        public string VAT;

        public string PriceIn;

        public string PriceOut;

        public string VATIn;

        public string VATOut;

        public string SumIn;

        public string SumOut;
    }
}
