/*
 * Abstract base for printable payment receipts. Each string property carries a FormMemberMapping
 * attribute that names the receipt field it fills. Subclasses or callers set the merchant, card,
 * authorization and chip values.
 */
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using static Warehouse.Business.BusinessDomain;

abstract class PaymentReceiptDocument : DocumentBase
{
  [FormMemberMapping("SaleNumber")]
  public string SaleNumber { get; set; }

  [FormMemberMapping("MerchantName")]
  public string MerchantName { get; set; }

  [FormMemberMapping("MerchantAddress")]
  public string MerchantAddress { get; set; }

  [FormMemberMapping("MerchantCity")]
  public string MerchantCity { get; set; }

  [FormMemberMapping("MerchantPhone")]
  public string MerchantPhone { get; set; }

  /// <summary>
  /// Computed on every read from the inherited Date, so changing Date changes both the date and the
  /// time fields.
  /// </summary>
  [FormMemberMapping("Date")]
  public string DateValue => GetFormattedDate(Date);

  [FormMemberMapping("Time")]
  public string Time => GetFormattedTime(Date);

  [FormMemberMapping("CardNumber")]
  public string CardNumber { get; set; }

  [FormMemberMapping("CardType")]
  public string CardType { get; set; }

  [FormMemberMapping("Amount")]
  public string Amount { get; set; }

  [FormMemberMapping("AuthCode")]
  public string AuthCode { get; set; }

  [FormMemberMapping("TransactionId")]
  public string TransactionId { get; set; }

  [FormMemberMapping("EntryMode")]
  public string EntryMode { get; set; }

  [FormMemberMapping("LocationCode")]
  public string LocationCode { get; set; }

  [FormMemberMapping("ResponseCode")]
  public string ResponseCode { get; set; }

  [FormMemberMapping("ResponseMessage")]
  public string ResponseMessage { get; set; }

  [FormMemberMapping("ApplicationIdentifier")]
  public string ApplicationIdentifier { get; set; }

  [FormMemberMapping("ApplicationName")]
  public string ApplicationName { get; set; }

  [FormMemberMapping("Cryptogram")]
  public string Cryptogram { get; set; }

  [FormMemberMapping("PinVerifiedMessage")]
  public string PinVerifiedMessage { get; set; }

  /// <summary>
  /// Protected, so only subclasses can create instances.
  /// </summary>
  protected PaymentReceiptDocument()
  {
  }

  /// <summary>
  /// The default file name format comes from a resource string filled in with the document Name.
  /// </summary>
  public override string DefaultFileFormat => string.Format(ResourceStrings.GetLocalizedString(1533600991), Name);

  /// <summary>
  /// MemberwiseClone gives a shallow copy; the string properties are immutable, so changing them on
  /// the copy leaves the source unchanged.
  /// </summary>
  public override object Clone()
  {
    return MemberwiseClone();
  }
}
