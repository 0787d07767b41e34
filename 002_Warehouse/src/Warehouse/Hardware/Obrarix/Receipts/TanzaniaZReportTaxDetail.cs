/*
 * Holds one tax-rate row of a Z report as four text values (rate, turnover, net amount and tax
 * amount), each bound by FormMemberMapping as a text form member under its own property name.
 */
using Warehouse.Business.Documents;


namespace Warehouse.Hardware.Obrarix.Receipts
{
    public class TanzaniaZReportTaxDetail
    {
        [FormMemberMapping("TaxRate", FormMemberType.Text)]
        public string TaxRate
        {
            get;
            set;
        }

        [FormMemberMapping("Turnover", FormMemberType.Text)]
        public string Turnover
        {
            get;
            set;
        }

        [FormMemberMapping("NetAmount", FormMemberType.Text)]
        public string NetAmount
        {
            get;
            set;
        }

        [FormMemberMapping("TaxAmount", FormMemberType.Text)]
        public string TaxAmount
        {
            get;
            set;
        }
    }
}
