/*
 * Holds one tax-rate line of a Z report, with rate, turnover, net and tax amounts all kept as
 * strings, each mapped by FormMemberMapping under its own property name.
 */
using Warehouse.Business.Documents;

namespace Warehouse.Hardware.Obrarix.Receipts
{   
    public class TanzaniaZReportTaxDetail
    {
		[FormMemberMapping("TaxRate", FormMemberType.String)]
		public string TaxRate { get; set; }

		[FormMemberMapping("Turnover", FormMemberType.String)]
        public string Turnover { get; set; }

		[FormMemberMapping("NetAmount", FormMemberType.String)]
        public string NetAmount { get; set; }

		[FormMemberMapping("TaxAmount", FormMemberType.String)]
        public string TaxAmount { get; set; }
    }
}
