/*
 * Holds the data for one printed cash receipt and exposes it to a form layout through properties
 * tagged with FormMemberMapping, most of them returning ready-formatted strings. Callers assign
 * raw numbers (total, original total, VAT, VAT breakdown, payments) and fill the exposed lists
 * directly. The mapped getters derive labels, discounts, VAT sums and change from those fields on
 * every read, so they always reflect the last values assigned. Empty strings are returned where a
 * line should vanish from the printout, for example when there is no discount or the total is not
 * positive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Hardware.Obrarix.Receipts
{
	public abstract class CashReceiptBase : DocumentBase
	{
		/// <summary>
		/// Fallback display names keyed by base payment type, used by PaymentValues when a payment
		/// has no better name; filled once per instance in the constructor.
		/// </summary>
		private readonly Dictionary<BasePaymentType, string> baseTypeNames;

		public CashReceiptBase()
		{
			// ToDictionary throws if two pairs map to the same BasePaymentType, so the source
			// pairs must have distinct keys.
			baseTypeNames = PaymentType.GetAllBaseTypePairsWithAdvance().ToDictionary(pair => (BasePaymentType)pair.Key, pair => pair.Value);
		}

		private string receiptTitle = string.Empty;

		[FormMemberMapping("ReceiptTitle")]
		public string ReceiptTitle
		{
			get { return receiptTitle; }
			set { receiptTitle = value; }
		}

		private readonly List<string> headerDetails = new List<string>();

		[FormMemberMapping("HeaderDetails")]
		public List<string> HeaderDetails => headerDetails;

		private string receiptLabel = string.Empty;

		[FormMemberMapping("ReceiptLabel")]
		public string ReceiptLabel
		{
			get { return receiptLabel; }
			set { receiptLabel = value; }
		}

		/// <summary>
		/// Static, so every receipt shows the same translated label regardless of instance state.
		/// </summary>
		[FormMemberMapping("DocumentLabel")]
		public static string DocumentLabel => Translator.GetString("Receipt", null);

		private long documentNumber;

		public long DocumentNumberValue
		{
			get { return documentNumber; }
			set { documentNumber = value; }
		}

		/// <summary>
		/// Text form of documentNumber for the layout; DocumentNumberValue reads and writes the
		/// same field.
		/// </summary>
		[FormMemberMapping("DocumentNumber")]
		public string DocumentNumber
		{
			get { return Operation.GetFormattedOperationNumber(documentNumber); }
			// long.Parse throws on null or non-numeric text, so only digit strings (within long
			// range) can be assigned here.
			set { documentNumber = long.Parse(value); }
		}

		public override string DefaultFileFormat => Name + ".vht";

		private DateTime documentDate;

		public DateTime DocumentDate
		{
			get { return documentDate; }
			set { documentDate = value; }
		}

		/// <summary>
		/// Date and DocumentDate share documentDate, so setting either changes DateValue and
		/// TimeValue too.
		/// </summary>
		public override DateTime Date
		{
			get { return documentDate; }
			set { documentDate = value; }
		}

		[FormMemberMapping("DateValue")]
		public string DateValue => BusinessDomain.GetFormattedDate(documentDate);

		[FormMemberMapping("TimeValue")]
		public virtual string TimeValue => BusinessDomain.GetFormattedTime(documentDate);

		private readonly List<string> freeText = new List<string>();

		[FormMemberMapping("FreeText")]
		public List<string> FreeText => freeText;

		private readonly List<KeyValuePair<string, string>> freeKeyValueText = new List<KeyValuePair<string, string>>();

		[FormMemberMapping("FreeKeyValueText")]
		public List<KeyValuePair<string, string>> FreeKeyValueText => freeKeyValueText;

		private readonly List<ReceiptDetail> details = new List<ReceiptDetail>();

		[FormMemberMapping("Details")]
		public List<ReceiptDetail> Details => details;

		[FormMemberMapping("qttySum")]
		public string QttySum => Quantity.ToString(details?.Sum(detail => detail.Quantity) ?? 0);

		private readonly List<ReceiptDetail> modifiedDetails = new List<ReceiptDetail>();

		[FormMemberMapping("ModificationsLabel")]
		public string ModificationsLabel
		{
			get
			{
				// The "Modifications" heading appears only when at least one modified detail was
				// added, so an empty section prints no title.
				if (modifiedDetails.Count > 0)
				{
					return Translator.GetString("Modifications", null);
				}

				return string.Empty;
			}
		}

		[FormMemberMapping("ModifiedDetails")]
		public List<ReceiptDetail> ModifiedDetails => modifiedDetails;

		private double originalTotal;

		public double OriginalTotal
		{
			get { return originalTotal; }
			set { originalTotal = value; }
		}

		[FormMemberMapping("SubTotalLabel")]
		public string SubTotalLabel
		{
			get
			{
				// The subtotal line is hidden when the total is zero or negative, or when no
				// discount or surcharge changed it. Example: originalTotal 100, total 90 gives
				// "Sub total" and 100.
				if (total <= 0 || Warehouse.Data.Number.IsEqualTo(originalTotal, total))
				{
					return string.Empty;
				}

				return Translator.GetString("Sub total", null);
			}
		}

		[FormMemberMapping("SubTotalValue")]
		public string SubTotalValue
		{
			get
			{
				if (total <= 0 || Warehouse.Data.Number.IsEqualTo(originalTotal, total))
				{
					return string.Empty;
				}

				return Currency.ToString(originalTotal);
			}
		}

		[FormMemberMapping("TotalDiscountLabel")]
		public string TotalDiscountLabel
		{
			get
			{
				// Unlike the subtotal, this label does not check whether total is positive; it
				// only needs originalTotal and total to differ.
				if (Warehouse.Data.Number.IsEqualTo(originalTotal, total))
				{
					return string.Empty;
				}

				// A total above the original means a surcharge ("Ekstra"); any smaller total is
				// shown as a discount ("Rabat").
				if (total > originalTotal)
				{
					return Translator.GetString("Ekstra", null);
				}

				return Translator.GetString("Rabat", null);
			}
		}

		[FormMemberMapping("TotalDiscountPercent")]
		public string TotalDiscountPercent
		{
			get
			{
				if (Warehouse.Data.Number.IsEqualTo(originalTotal, total))
				{
					return string.Empty;
				}

				// Negative difference means a discount; the result is negated so discounts print
				// as positive percentages.
				double difference = total - originalTotal;

				// Example: originalTotal 100, total 90 gives difference -10, then -(-10 * 100 /
				// 100) = 10 percent; total 110 gives -10. A zero original total yields 0 instead
				// of dividing by zero.
				return Percent.ToString(-(Warehouse.Data.Number.IsZero(originalTotal) ? 0 : difference * 100 / originalTotal));
			}
		}

		[FormMemberMapping("TotalDiscountValue")]
		public string TotalDiscountValue
		{
			get
			{
				if (Warehouse.Data.Number.IsEqualTo(originalTotal, total))
				{
					return string.Empty;
				}

				// Signed as total minus original, so a discount prints negative: 90 - 100 = -10.
				return Currency.ToString(total - originalTotal);
			}
		}

		[FormMemberMapping("TotalDiscountNegativeValue")]
		public string TotalDiscountNegativeValue
		{
			get
			{
				if (Warehouse.Data.Number.IsEqualTo(originalTotal, total))
				{
					return string.Empty;
				}

				// Mirror of TotalDiscountValue with the sign flipped: 100 - 90 = 10 for the same
				// discount.
				return Currency.ToString(originalTotal - total);
			}
		}

		private double total;

		public double Total
		{
			get { return total; }
			set { total = value; }
		}

		[FormMemberMapping("TotalLabel")]
		public string TotalLabel
		{
			get
			{
				// Both TotalLabel and TotalValue go blank for a zero or negative total, dropping
				// the total line from the printout.
				if (total <= 0)
				{
					return string.Empty;
				}

				return Translator.GetString("Total", null);
			}
		}

		[FormMemberMapping("TotalValue")]
		public string TotalValue
		{
			get
			{
				if (total <= 0)
				{
					return string.Empty;
				}

				return Currency.ToString(total);
			}
		}

		private double totalVat;

		public double TotalVat
		{
			get { return totalVat; }
			set { totalVat = value; }
		}

		[FormMemberMapping("TotalVATLabel")]
		public string TotalVATLabel => Translator.GetString("TotalVATLabel", null);

		[FormMemberMapping("TotalVATValue")]
		public string TotalVATValue => Currency.ToString(totalVat);

		[FormMemberMapping("TotalNetAmountLabel")]
		public string TotalBeforeVATLabel => Translator.GetString("TotalBeforeVATLabel", null);

		/// <summary>
		/// Net amount is derived, not stored: total 120 with totalVat 20 gives 100.
		/// </summary>
		[FormMemberMapping("TotalNetAmountValue")]
		public string TotalBeforeVATValue => Currency.ToString(total - totalVat);

		/// <summary>
		/// Protected so derived receipts can fill it; each entry pairs a VAT group with the VAT
		/// amount for that group.
		/// </summary>
		protected readonly List<KeyValuePair<VATGroup, double>> vatBreakdown = new List<KeyValuePair<VATGroup, double>>();

		public List<KeyValuePair<VATGroup, double>> VatBreakdown => vatBreakdown;

		[FormMemberMapping("VatBreakdownValues")]
		public virtual List<KeyValuePair<string, string>> VatBreakdownValues
		{
			get
			{
				var result = new List<KeyValuePair<string, string>>();
				double vatSum = 0;

				foreach (var entry in vatBreakdown)
				{
					// Label combines group name and its rate, e.g. the group name followed by the
					// formatted percent; the value is the group's VAT amount.
					result.Add(new KeyValuePair<string, string>(entry.Key.Name + " " + Percent.ToString(entry.Key.VatValue), Currency.ToString(entry.Value)));
					vatSum += entry.Value;
				}

				// The summary row is added only for two or more groups, since with one group its
				// line already equals the sum.
				if (vatBreakdown.Count > 1)
				{
					result.Add(new KeyValuePair<string, string>(Translator.GetString("TotalVATValue", null), Currency.ToString(vatSum)));
				}

				return result;
			}
		}

		/// <summary>
		/// Each entry pairs a payment type with the amount paid through it; TotalPaid and Change
		/// are derived from this list.
		/// </summary>
		protected readonly List<KeyValuePair<PaymentType, double>> payments = new List<KeyValuePair<PaymentType, double>>();

		public List<KeyValuePair<PaymentType, double>> Payments => payments;

		[FormMemberMapping("PaymentValues")]
		public virtual List<KeyValuePair<string, string>> PaymentValues
		{
			get
			{
				var result = payments.Select(payment =>
				{
					string output = null;

					// Name precedence: advances always use the translated "Advance" label, even
					// when the type has an Id.
					if (payment.Key.BaseType == BasePaymentType.Advance)
					{
						output = Translator.GetString("Advance", null);
					}
					else if (payment.Key.Id > 0)
					{
						var cachedType = PaymentType.Cache.GetById(payment.Key.Id);

						if (cachedType != null)
						{
							output = cachedType.Name;
						}
					}

					if (output == null)
					{
						// The dictionary indexer throws KeyNotFoundException if the base type has
						// no entry in baseTypeNames.
						output = baseTypeNames[payment.Key.BaseType];
					}

					return new KeyValuePair<string, string>(output, Currency.ToString(payment.Value));
				}).ToList();

				// No change row when paid equals total, within Number.IsZero tolerance.
				if (!Warehouse.Data.Number.IsZero(Change))
				{
					// Positive change is money returned, negative is still owed and printed as a
					// positive amount. Example: total 95, paid 100 gives "Change" 5; paid 80 gives
					// "ChangeDue" 15.
					result.Add(Change > 0 ? new KeyValuePair<string, string>(Translator.GetString("Change", null), Currency.ToString(Change)) : new KeyValuePair<string, string>(Translator.GetString("ChangeDue", null), Currency.ToString(-Change)));
				}

				return result;
			}
		}

		/// <summary>
		/// Sum of all payment amounts; an empty payments list gives 0.
		/// </summary>
		public double TotalPaid => payments.Sum(
			payment =>
			{
				return payment.Value;
			});

		/// <summary>
		/// Recomputed on every read from payments and total, so adding payments or changing Total
		/// updates it immediately.
		/// </summary>
		public double Change => TotalPaid - Total;

		private readonly List<string> footerDetails = new List<string>();

		[FormMemberMapping("FooterDetails")]
		public List<string> FooterDetails => footerDetails;

		private string receiptId;

		[FormMemberMapping("ReceiptId")]
		public string ReceiptId
		{
			get { return receiptId; }
			set { receiptId = value; }
		}

		private string dailyReceiptId;

		[FormMemberMapping("DailyReceiptId")]
		public string DailyReceiptId
		{
			get { return dailyReceiptId; }
			set { dailyReceiptId = value; }
		}

		private string zReportId;

		[FormMemberMapping("ZReportId")]
		public string ZReportId
		{
			get { return zReportId; }
			set { zReportId = value; }
		}

		private string deviceId;

		[FormMemberMapping("DeviceId")]
		public string DeviceId
		{
			get { return deviceId; }
			set { deviceId = value; }
		}

		private string companyNumber;

		[FormMemberMapping("CompanyNumber")]
		public string CompanyNumber
		{
			get { return companyNumber; }
			set { companyNumber = value; }
		}

		private string companyName;

		[FormMemberMapping("CompanyName")]
		public string CompanyName
		{
			get { return companyName; }
			set { companyName = value; }
		}

		private string companyAddress;

		[FormMemberMapping("CompanyAddress")]
		public string CompanyAddress
		{
			get { return companyAddress; }
			set { companyAddress = value; }
		}

		private string fiscalDateTime;

		[FormMemberMapping("FiscalDateTime")]
		public string FiscalDateTime
		{
			get { return fiscalDateTime; }
			set { fiscalDateTime = value; }
		}

		private DateTime fiscalDateTimeValue;

		public DateTime FiscalDateTimeValue
		{
			get { return fiscalDateTimeValue; }
			// Setting the value also rewrites the FiscalDateTime text; assigning FiscalDateTime
			// afterwards changes only the text and leaves this value as it was.
			set { fiscalDateTimeValue = value; FiscalDateTime = BusinessDomain.GetFormattedDateTime(value); }
		}

		private string fiscalNumber;

		[FormMemberMapping("FiscalNumber")]
		public string FiscalNumber
		{
			get { return fiscalNumber; }
			set { fiscalNumber = value; }
		}

		private string lotteryNumber;

		[FormMemberMapping("LotteryNumber")]
		public string LotteryNumber
		{
			get { return lotteryNumber; }
			set { lotteryNumber = value; }
		}

		private string wonPrize;

		[FormMemberMapping("WonPrize")]
		public string WonPrize
		{
			get { return wonPrize; }
			set { wonPrize = value; }
		}

		private double fiscalTotalValue;

		public double FiscalTotalValue
		{
			get { return fiscalTotalValue; }
			set { fiscalTotalValue = value; }
		}

		[FormMemberMapping("FiscalTotal")]
		public string FiscalTotal => Currency.ToString(FiscalTotalValue);

		private double fiscalChangeValue;

		public double FiscalChangeValue
		{
			get { return fiscalChangeValue; }
			set { fiscalChangeValue = value; }
		}

		[FormMemberMapping("FiscalChange")]
		public string FiscalChange => Currency.ToString(FiscalChangeValue);

		private double customerBalanceValue;

		public double CustomerBalanceValue
		{
			get { return customerBalanceValue; }
			set { customerBalanceValue = value; }
		}

		[FormMemberMapping("CustomerBalance")]
		public string CustomerBalance => Currency.DefaultForPartnersBalance.ToStringFromBaseCurrency(CustomerBalanceValue, PriceType.SaleTotal);

		private string orderCode;

		[FormMemberMapping("OrderCode")]
		public string OrderCode
		{
			get { return orderCode; }
			set { orderCode = value; }
		}

		private string customerName;

		[FormMemberMapping("CustomerName")]
		public string CustomerName
		{
			get { return customerName; }
			set { customerName = value; }
		}

		private string customerIdType;

		[FormMemberMapping("CustomerIdType")]
		public string CustomerIdType
		{
			get { return customerIdType; }
			set { customerIdType = value; }
		}

		private string customerId;

		[FormMemberMapping("CustomerId")]
		public string CustomerId
		{
			get { return customerId; }
			set { customerId = value; }
		}

		private string customerTelephone;

		[FormMemberMapping("CustomerTelephone")]
		public string CustomerTelephone
		{
			get { return customerTelephone; }
			set { customerTelephone = value; }
		}

		private string customerTaxNumber;

		[FormMemberMapping("CustomerTaxNumber")]
		public string CustomerTaxNumber
		{
			get { return customerTaxNumber; }
			set { customerTaxNumber = value; }
		}

		private string receiptVerificationCode;

		[FormMemberMapping("ReceiptVerificationCode")]
		public string ReceiptVerificationCode
		{
			get { return receiptVerificationCode; }
			set { receiptVerificationCode = value; }
		}

		private string receiptVerificationQRCode;

		[FormMemberMapping("ReceiptVerificationQRCode")]
		public string ReceiptVerificationQRCode
		{
			get { return receiptVerificationQRCode; }
			set { receiptVerificationQRCode = value; }
		}

		public override object Clone()
		{
			// MemberwiseClone is a shallow copy: the clone shares every list (details, payments,
			// VAT breakdown, text lists) with the original, so filling one also changes the other.
			return MemberwiseClone();
		}
	}
}
