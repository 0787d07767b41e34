/*
 * Holds a partner's codes, names, registration numbers, parent, contact person, address, phone and
 * bank details as string fields with no logic or defaults beyond null.
 */
namespace Warehouse.Exchange.Accounting.To1C.v8
{
    class Partner1C
    {
        public string Code;

        public string PartnerKind;

        public string IDDoc;

        public string FullName;

        public string INN;

        public string OKPO;

        public string Name;

        public string Parent;

        public string KPP;

        public string ContragentType;

        public string ContactPerson;

        public string City;

        public string Address;

        public string Phone;

        public string AccountNumber;

        public string BankName;

        public string BIK;
    }
}
