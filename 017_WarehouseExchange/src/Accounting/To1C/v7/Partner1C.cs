/*
 * Partner record for the 1C export: code, names, addresses, phone, kind, main contract and parent.
 */
namespace Warehouse.Exchange.Accounting.To1C.v7
{
	class Partner1C
	{
		public string Code;
		public string Address;
		public string PartnerKind;
		public string MainContract;
		public string FullName;
		public string Phone;
		public string PostAddress;
		public string Name;
		public string Parent;
	}
}
