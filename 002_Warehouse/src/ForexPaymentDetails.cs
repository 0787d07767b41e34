/*
 * Holds the details of one payment: an optional partner document type, a payment type, and text
 * for reference, beneficiary, bank name, bank address and SWIFT code. Each value sits in a private
 * field that is reached only through its own Get/Set pair. The setters store what they are given
 * without checks, so a field never set stays null, or at its default value for the payment type.
 */
using Warehouse.Business.Entities;

internal sealed class ForexPaymentDetails
{
    private PartnerDocumentProperty.DocumentType? documentType;
    private Warehouse.Server.TZBureauDeChange.ForexPaymentType paymentType;
    private string reference;
    private string beneficiary;
    private string bankName;
    private string bankAddress;
    private string swiftCode;

    public PartnerDocumentProperty.DocumentType? GetDocumentType() => documentType;

    public void SetDocumentType(PartnerDocumentProperty.DocumentType? value) => documentType = value;

    public Warehouse.Server.TZBureauDeChange.ForexPaymentType GetPaymentType() => paymentType;

    public void SetPaymentType(Warehouse.Server.TZBureauDeChange.ForexPaymentType value) => paymentType = value;

    public string GetReference() => reference;

    public void SetReference(string value) => reference = value;

    public string GetBeneficiary() => beneficiary;

    public void SetBeneficiary(string value) => beneficiary = value;

    public string GetBankName() => bankName;

    public void SetBankName(string value) => bankName = value;

    public string GetBankAddress() => bankAddress;

    public void SetBankAddress(string value) => bankAddress = value;

    public string GetSwiftCode() => swiftCode;

    public void SetSwiftCode(string value) => swiftCode = value;
}
