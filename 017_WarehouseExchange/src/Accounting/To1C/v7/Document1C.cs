/*
 * One document for the 1C 7.7 export. It holds the header values as text, the line items, the
 * partner and object IDs and the operation type, plus a numeric K kept as a double beside the
 * string fields.
 */
using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Exchange.Accounting.To1C.v7
{
	class Document1C
	{
		public string Date;
		public string Number;
		public List<DocumentItem> Items;
		public string Contract;
		public string Rate;
		public string VATCalculationMode;
		public string PriceType;
		public string IncomingNumber;
		public string IncomingInvoivceDateAndNumber;
		public string Comments;
		public string ObjectID;
		public string IncomingOperationType;
		public string OutgoingOperationType;
		public string PartnerID;
		public OperationType DocType;
		public string Sum;
		public string SumOut;
		public string Currency;

		double k;

		public double K {
			get { return k; }
			set { k = value; }
		}
	}
}
