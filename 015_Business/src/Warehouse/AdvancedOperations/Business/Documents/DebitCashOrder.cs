/*
 * Prints a cash payment voucher whose form fields bind through FormMemberMapping. Static
 * properties supply the translated captions and the company name from the default company record.
 * Four settable string properties back the acceptedBy, for, receivedBy and headAccountant fields,
 * and DateValue formats the document's Date. The voucher never asks the user anything before
 * printing, and SetItemPartnerCodes sets nothing.
 */
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;


namespace Warehouse.AdvancedOperations.Business.Documents
{
    public class DebitCashOrder : Warehouse.Business.Documents.Document
    {
        /// <summary>
        /// These are null until a caller assigns them; the form shows them as they are given.
        /// </summary>
        private string acceptedBy;
        private string forPerson;
        private string receivedBy;
        private string headAccountant;

        public DebitCashOrder()
        {

        }

        /// <summary>
        /// Returns fixed text without passing it through Translator, unlike the other labels.
        /// </summary>
        [FormMemberMapping("numberLabel")]
        public static string NumberLabel
        {
            get { return "رقم السند"; }

        }

        [FormMemberMapping("dateLabel")]
        public static string DateLabel
        {
            get { return Translator.GetString("هذا"); }

        }
        [FormMemberMapping("companyLabel")]
        public static string CompanyLabel
        {
            get { return Translator.GetString("تم الدفع من"); }

        }

        [FormMemberMapping("forLabel")]
        public static string ForLabel
        {
            get { return Translator.GetString("إلى"); }

        }

        [FormMemberMapping("label")]
        public static string AmountLabel
        {
            get { return Translator.GetString("مبلغ وقدره"); }

        }

        [FormMemberMapping("company")]
        public static string Company
        {
            // Read from CompanyRecord.Default on each access, so it always shows the current
            // default company.
            get           {
                return CompanyRecord.Default.Name;
            }
        }
        [FormMemberMapping("headAccountantLabel")]
        public static string HeadAccountantLabel => Translator.GetString("رئيس الحسابات");
        [FormMemberMapping("cashierLabel")]
        public static string CashierLabel => Translator.GetString("الصراف");

        [FormMemberMapping("signatureLabel")]
        public static string SignatureLabel => Translator.GetString("التوقيع");
        [FormMemberMapping("sealLabel")]
        public static string SealLabel => Translator.GetString("الختم");


        [FormMemberMapping("date")]
        public string DateValue
        {
            // Formats the inherited Date with the business-wide date format.
            get { return BusinessDomain.GetFormattedDate(Date); }

        }

        [FormMemberMapping("acceptedBy")]
        public string AcceptedBy
        {
            get { return acceptedBy; }
            set { acceptedBy = value; }
        }

        [FormMemberMapping("for")]
        public string For
        {
            get { return forPerson; }
            set { forPerson = value; }
        }

        [FormMemberMapping("receivedBy")]
        public string ReceivedBy
        {
            get { return receivedBy; }
            set { receivedBy = value; }
        }

        [FormMemberMapping("headAccountant")]
        public string HeadAccountant
        {
            get { return headAccountant; }
            set { headAccountant = value; }
        }

        /// <summary>
        /// Name is translated, while FormName returns the same text untranslated.
        /// </summary>
        public override string Name
        {
            get { return Translator.GetString("سند صرف نقدي"); }
        }

        [FormMemberMapping("titleLabel")]
        public static string Title

        {
            get { return Translator.GetString("سند صرف نقدي"); }
        }

        [FormMemberMapping("receiptTitle")]
        public static string ReceiptTitle => Translator.GetString("رئيس الحسابات");
        [FormMemberMapping("receiptSubTitle")]
        public static string ReceiptSubTitle => Translator.GetString("إسم العميل");


        public override string FormName
        {
            get { return "سند صرف نقدي"; }
        }

        /// <summary>
        /// Returning false means no prompt is offered before printing this voucher.
        /// </summary>
        public override bool CanAskUserBeforePrint
        {
            get { return false; }
        }

        /// <summary>
        /// Has an empty body, so no item or partner codes are set for this document.
        /// </summary>
        public override void SetItemPartnerCodes()
        {

        }
    }
}
