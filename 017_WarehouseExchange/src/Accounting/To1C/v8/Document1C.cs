/*
 * Holds one document's header values as strings, its line items as a list, its operation type and
 * a numeric K.
 */
using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Exchange.Accounting.To1C.v8
{
    class Document1C
    {
        public string Date;

        public string Number;

        public string Firm;

        /// <summary>
        /// The list is not created here, so Items stays null until a caller assigns one.
        /// </summary>
        public List<DocumentItem1C> Items;

        public string Sum;

        public string ObjectID;

        public string Currency;

        public string Contract;

        public string PartnerID;

        public string PriceType;

        public string Comments;

        public string Consignee;

        public OperationType DocType;

        public string SumIn;
        public string SumOut;

        public string GoodID;
        public string GoodQtty;

        /// <summary>
        /// K is a double, unlike the string fields, and defaults to 0 when unset.
        /// </summary>
        public double K;

        public string BaseDocument;
    }
}
