/*
 * Holds an item's code, group flag, parent, VAT value, measure, country, service flag and related
 * attributes, all as strings.
 */
namespace Warehouse.Exchange.Accounting.To1C.v8
{
    class Item1C
    {
        public string Code;

        public string IsGroup;

        public string Parent;

        public string VATValue;

        public string FullName;

        public string MeasureCode;

        public string Country;

        public string IsService;

        public string NomenclatureGroup;

        public string CustomDeclarationNumber;
    }
}
