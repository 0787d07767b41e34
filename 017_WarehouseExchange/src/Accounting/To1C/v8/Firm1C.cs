/*
 * Holds a firm's names, codes and registration identifiers as public string fields.
 */
namespace Warehouse.Exchange.Accounting.To1C.v8
{
    class Firm1C
    {
        public string Name;

        public string OKPO;

        public string INN;

        public string KPP;

        public string Code;

        public string PartnerKind;

        public string FullName;
    }
}
