/*
 * Holds the data that fills the credit and debit cash order print forms. Each class pairs static
 * label properties, translated on every read, with instance string properties that the caller sets
 * before printing. The FormMemberMapping attribute on each property names the form field it fills,
 * so the form must match that key, not the property name. Company reads the current company's name
 * on each get, so it follows whichever company is active when the form is filled.
 */
using Warehouse.Business.Entities;
using Warehouse.Business.Documenting;
using Warehouse.Business;
using static Configuration;

namespace Warehouse.AdvancedOperations.Entities
{
    /// <summary>
    /// Form data for a credit cash order; it has no amount and no save logic, only the labels and
    /// the free text values shown on the form.
    /// </summary>
    public class CreditCashOrder: Document
    {
        /// <summary>
        /// Backing strings for the form members below; each stays null until the caller sets it.
        /// </summary>
        string date, forReason, putOn, issuedOn, issuedBy, id;

        public CreditCashOrder ()
        {
        }

        #region Overrides
        public override string Name {
            get {
                // Translated on each read, so the name follows the current language.
                return Translator.GetString ("Pay off");
            }
        }

        public override string FormName {
            get {
                return "ADº┴╝└│└└ßóÄ ãòþò";
            }
        }
        #endregion

        #region Form labels
        [FormMemberMapping("numberLabel", FormMemberType.Field)]
        public static string NumberLabel{
            get {
                // Unlike the other labels, this text goes out as written, without passing through
                // Translator.
                return "Ôøºõìòê:";
            }
        }

        [FormMemberMapping("dateLabel", FormMemberType.Field)]
        public static string DateLabel{
            get {
                return Translator.GetString ("Date:");
            }
        }

        [FormMemberMapping("companyLabel", FormMemberType.Field)]
        public static string CompanyLabel{
            get {
                return Translator.GetString ("Company:");
            }
        }

        /// <summary>
        /// Static, so every credit cash order shows the same company; it needs
        /// BusinessDomain.CurrentCompany to be set when the form is filled.
        /// </summary>
        [FormMemberMapping("company", FormMemberType.Field)]
        public static string Company{
            get {
                return BusinessDomain.CurrentCompany.Name;
            }
        }

        [FormMemberMapping("putOnLabel", FormMemberType.Field)]
        public static string PutOnLabel{
            get {
                return Translator.GetString ("Put on:");
            }
        }

        [FormMemberMapping("addressLabel", FormMemberType.Field)]
        public static string AddressLabel{
            get {
                return Translator.GetString ("Address:");
            }
        }

        [FormMemberMapping("idLabel", FormMemberType.Field)]
        public static string IDLabel{
            get {
                return Translator.GetString ("ID:");
            }
        }

        [FormMemberMapping("issuedOnLabel", FormMemberType.Field)]
        public static string IssuedOnLabel{
            get {
                return Translator.GetString ("Issued on:");
            }
        }

        [FormMemberMapping("issuedByLabel", FormMemberType.Field)]
        public static string IssuedByLabel{
            get {
                return Translator.GetString ("Issued by:");
            }
        }

        [FormMemberMapping("forLabel", FormMemberType.Field)]
        public static string ForLabel{
            get {
                return Translator.GetString ("For:");
            }
        }

        [FormMemberMapping("amountLabel", FormMemberType.Field)]
        public static string AmountLabel{
            get {
                return Translator.GetString ("Amount:");
            }
        }

        [FormMemberMapping("receivedByLabel", FormMemberType.Field)]
        public static string ReceivedByLabel{
            get {
                return Translator.GetString ("Received by:");
            }
        }

        [FormMemberMapping("countedByLabel", FormMemberType.Field)]
        public static string CountedByLabel{
            get {
                return Translator.GetString ("Counted by:");
            }
        }

        [FormMemberMapping("signatureLabel", FormMemberType.Field)]
        public static string SignatureLabel{
            get {
                return Translator.GetString ("Signature:");
            }
        }

        [FormMemberMapping("sealLabel", FormMemberType.Field)]
        public static string SealLabel{
            get {
                return Translator.GetString ("SEAL");
            }
        }

        /// <summary>
        /// Filled into the form key titleLabel; ReceiptSubTitle below returns the same translated
        /// text for the receipt part of the form.
        /// </summary>
        [FormMemberMapping("titleLabel", FormMemberType.Field)]
        public static string Title{
            get {
                return Translator.GetString ("CREDIT CASH ORDER");
            }
        }

        /// <summary>
        /// The receipt part of the form gets its own title and subtitle keys, separate from
        /// titleLabel.
        /// </summary>
        [FormMemberMapping("receiptTitle", FormMemberType.Field)]
        public static string ReceiptTitle{
            get {
                return Translator.GetString ("CASH OUT RECEIPT");
            }
        }

        [FormMemberMapping("receiptSubTitle", FormMemberType.Field)]
        public static string ReceiptSubTitle{
            get {
                return Translator.GetString ("CREDIT CASH ORDER");
            }
        }
        #endregion

        #region Form members

        /// <summary>
        /// Kept as text, not as a date value, so any formatting must be done before it is assigned.
        /// </summary>
        [FormMemberMapping("date", FormMemberType.Field)]
        public string Date {
            get {
                return date;
            }
            set {
                date = value;
            }
        }

        /// <summary>
        /// The form key is for, while the value lives in the field forReason.
        /// </summary>
        [FormMemberMapping("for", FormMemberType.Field)]
        public string For {
            get {
                return forReason;
            }
            set {
                forReason = value;
            }
        }

        /// <summary>
        /// Plain text; nothing here checks or parses it.
        /// </summary>
        [FormMemberMapping("putOn", FormMemberType.Field)]
        public string PutOn {
            get {
                return putOn;
            }
            set {
                putOn = value;
            }
        }

        [FormMemberMapping("issuedOn", FormMemberType.Field)]
        public string IssuedOn {
            get {
                return issuedOn;
            }
            set {
                issuedOn = value;
            }
        }

        /// <summary>
        /// Free text naming who issued the order; it is not looked up or validated.
        /// </summary>
        [FormMemberMapping("issuedBy", FormMemberType.Field)]
        public string IssuedBy {
            get {
                return issuedBy;
            }
            set {
                issuedBy = value;
            }
        }

        /// <summary>
        /// A plain string with no validation, shown next to the ID label.
        /// </summary>
        [FormMemberMapping("id", FormMemberType.Field)]
        public string ID {
            get {
                return id;
            }
            set {
                id = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Form data for a debit cash order, built the same way as CreditCashOrder but with its own
    /// people fields: accepted by, received by and head accountant.
    /// </summary>
    public class DebitCashOrder: Document
    {
        /// <summary>
        /// Backing strings for the form members below; each stays null until the caller sets it.
        /// </summary>
        string date, acceptedBy, forReason, receivedBy, headAccountant;

        public DebitCashOrder ()
        {
        }

        #region Overrides
        public override string Name {
            get {
                // Translated on each read, so the name follows the current language.
                return Translator.GetString ("Write-off");
            }
        }

        public override string FormName {
            get {
                return "ADº┴╝└│└└þóÄ ãòþò";
            }
        }
        #endregion

        #region Form labels
        [FormMemberMapping("numberLabel", FormMemberType.Field)]
        public static string NumberLabel{
            get {
                // As in CreditCashOrder, this label is returned without translation.
                return "Ôøºõìòê:";
            }
        }

        [FormMemberMapping("dateLabel", FormMemberType.Field)]
        public static string DateLabel{
            get {
                return Translator.GetString ("Date:");
            }
        }

        [FormMemberMapping("companyLabel", FormMemberType.Field)]
        public static string CompanyLabel{
            get {
                return Translator.GetString ("Company:");
            }
        }

        [FormMemberMapping("forLabel", FormMemberType.Field)]
        public static string ForLabel{
            get {
                return Translator.GetString ("For:");
            }
        }

        /// <summary>
        /// The form looks this label up by the key label, not amountLabel as CreditCashOrder does.
        /// </summary>
        [FormMemberMapping("label", FormMemberType.Field)]
        public static string AmountLabel{
            get {
                return Translator.GetString ("Amount:");
            }
        }

        /// <summary>
        /// Read live from BusinessDomain.CurrentCompany, as in CreditCashOrder, so it needs a
        /// current company when the form is filled.
        /// </summary>
        [FormMemberMapping("company", FormMemberType.Field)]
        public static string Company{
            get {
                return BusinessDomain.CurrentCompany.Name;
            }
        }

        [FormMemberMapping("headAccountantLabel", FormMemberType.Field)]
        public static string HeadAccountantLabel{
            get {
                return Translator.GetString ("Hoad accountant:");
            }
        }

        /// <summary>
        /// Only a caption; this class has no cashier value member to go with it.
        /// </summary>
        [FormMemberMapping("cashierLabel", FormMemberType.Field)]
        public static string CashierLabel{
            get {
                return Translator.GetString ("Cashier:");
            }
        }

        [FormMemberMapping("signatureLabel", FormMemberType.Field)]
        public static string SignatureLabel{
            get {
                return Translator.GetString ("Signature:");
            }
        }

        [FormMemberMapping("sealLabel", FormMemberType.Field)]
        public static string SealLabel{
            get {
                return Translator.GetString ("SEAL");
            }
        }

        [FormMemberMapping("titleLabel", FormMemberType.Field)]
        public static string Title{
            get {
                return Translator.GetString ("DEBIT CASH ORDER");
            }
        }

        [FormMemberMapping("receiptTitle", FormMemberType.Field)]
        public static string ReceiptTitle{
            get {
                return Translator.GetString ("CASH OUT RECEIPT");
            }
        }

        [FormMemberMapping("receiptSubTitle", FormMemberType.Field)]
        public static string ReceiptSubTitle{
            get {
                return Translator.GetString ("CREDIT CASH ORDER");
            }
        }
        #endregion

        #region Form members
        /// <summary>
        /// Stored as plain text, so any date formatting is the caller's job.
        /// </summary>
        [FormMemberMapping("date", FormMemberType.Field)]
        public string Date {
            get {
                return date;
            }
            set {
                date = value;
            }
        }

        /// <summary>
        /// Free text name of the person who accepted the order.
        /// </summary>
        [FormMemberMapping("acceptedBy", FormMemberType.Field)]
        public string AcceptedBy {
            get {
                return acceptedBy;
            }
            set {
                acceptedBy = value;
            }
        }

        /// <summary>
        /// The form key is for, while the value lives in the field forReason.
        /// </summary>
        [FormMemberMapping("for", FormMemberType.Field)]
        public string For {
            get {
                return forReason;
            }
            set {
                forReason = value;
            }
        }

        /// <summary>
        /// Free text name of the receiver; nothing here checks it.
        /// </summary>
        [FormMemberMapping("receivedBy", FormMemberType.Field)]
        public string ReceivedBy {
            get {
                return receivedBy;
            }
            set {
                receivedBy = value;
            }
        }

        /// <summary>
        /// Filled into the headAccountant key, next to the HeadAccountantLabel caption.
        /// </summary>
        [FormMemberMapping("headAccountant", FormMemberType.Field)]
        public string HeadAccountant {
            get {
                return headAccountant;
            }
            set {
                headAccountant = value;
            }
        }
        #endregion
    }
}
