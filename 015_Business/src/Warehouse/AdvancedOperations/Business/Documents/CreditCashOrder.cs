using System.Text;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Documents;
using Warehouse.Data;
using Warehouse.Data.DataBinding;

namespace Warehouse.AdvancedOperations.Business.Documents
{
	/// <summary>
	/// A cash order for collecting fees; its free text fields are set by the caller and printed as
	/// they stand.
	/// </summary>
	public class CreditCashOrder : Warehouse.Business.Documents.Document
	{
		/// <summary>
		/// Initializes a new instance of the CreditCashOrder class.
		/// </summary>
		public CreditCashOrder() { }

		/// <summary>
		/// Gets the 'Number' label text
		/// </summary>
		[FormMemberMapping("numberLabel")]
		public static string NumberLabel
		{
			get
			{
				// This label is returned as it stands and is not passed through the translator,
				// unlike the other labels.
				return "И.Н.:";
			}
		}

		/// <summary>
		/// Gets the localized 'Date' label text
		/// </summary>
		[FormMemberMapping("dateLabel")]
		public static string DateLabel
		{
			get
			{
				return Translator.GetString("Date:");
			}
		}

		/// <summary>
		/// Gets the localized 'Company' label text
		/// </summary>
		[FormMemberMapping("companyLabel")]
		public static string CompanyLabel
		{
			get
			{
				return Translator.GetString("Company:");
			}
		}

		/// <summary>
		/// Gets the company name.
		/// </summary>
		[FormMemberMapping("company")]
		public static string Company
		{
			get
			{
				// The company name is read from the default company record each time, so the
				// printout shows the current record.
				return CompanyRecord.Default.Name;
			}
		}

		/// <summary>
		/// Gets the localized 'For' label text
		/// </summary>
		[FormMemberMapping("putOnLabel")]
		public static string PutOnLabel
		{
			get
			{
				return Translator.GetString("На:");
			}
		}

		/// <summary>
		/// Gets the localized 'Address' label text
		/// </summary>
		[FormMemberMapping("addressLabel")]
		public static string AddressLabel
		{
			get
			{
				return Translator.GetString("Адрес:");
			}
		}

		/// <summary>
		/// Gets the localized 'ID' label text
		/// </summary>
		[FormMemberMapping("idLabel")]
		public static string IDLabel
		{
			get
			{
				return Translator.GetString("ЕГН:");
			}
		}

		/// <summary>
		/// Gets the localized 'Issued on' label text
		/// </summary>
		[FormMemberMapping("issuedOnLabel")]
		public static string IssuedOnLabel
		{
			get
			{
				return Translator.GetString("Личная карта №:");
			}
		}

		/// <summary>
		/// Gets the localized 'Issued by' label text
		/// </summary>
		[FormMemberMapping("issuedByLabel")]
		public static string IssuedByLabel
		{
			get
			{
				return Translator.GetString("Издадена от:");
			}
		}

		/// <summary>
		/// Gets the localized 'For' label text
		/// </summary>
		[FormMemberMapping("forLabel")]
		public static string ForLabel
		{
			get
			{
				return Translator.GetString("За:");
			}
		}

		/// <summary>
		/// Gets the localized 'Amount' label text
		/// </summary>
		[FormMemberMapping("amountLabel")]
		public static string AmountLabel
		{
			get
			{
				return Translator.GetString("Сума:");
			}
		}

		/// <summary>
		/// The For, PutOn, IssuedOn, IssuedBy and ID fields start as null and are only filled by
		/// callers.
		/// </summary>
		string _for;
		[FormMemberMapping("for")]
		public string For
		{
			get { return this._for; }
			set { this._for = value; }
		}

		[FormMemberMapping("date")]
		public string DateValue
		{
			get
			{
				// The date is formatted with the application's date format rather than the culture
				// default.
				return BusinessDomain.GetFormattedDate(this.Date);
			}
		}

		/// <summary>
		/// Gets the localized 'Received by' label text
		/// </summary>
		[FormMemberMapping("receivedByLabel")]
		public static string ReceivedByLabel
		{
			get
			{
				return Translator.GetString("Получил:");
			}
		}

		/// <summary>
		/// Gets the localized 'Counted by' label text
		/// </summary>
		[FormMemberMapping("countedByLabel")]
		public static string CountedByLabel
		{
			get
			{
				return Translator.GetString("Брояч:");
			}
		}

		/// <summary>
		/// Gets the localized 'Signature' label text
		/// </summary>
		[FormMemberMapping("signatureLabel")]
		public static string SignatureLabel
		{
			get
			{
				return Translator.GetString("Подпис:");
			}
		}

		/// <summary>
		/// Gets the localized 'Seal' label text
		/// </summary>
		[FormMemberMapping("sealLabel")]
		public static string SealLabel
		{
			get
			{
				return Translator.GetString("Печат:");
			}
		}

		/// <summary>
		/// Gets a value indicating the document's name.
		/// </summary>
		public override string Name
		{
			get
			{
				return Translator.GetString("Credit cash order");
			}
		}

		/// <summary>
		/// Gets the localized 'Title' label text
		/// </summary>
		[FormMemberMapping("titleLabel")]
		public static string Title
		{
			get
			{
				return Translator.GetString("Title");
			}
		}

		/// <summary>
		/// Gets the localized receipt title text
		/// </summary>
		[FormMemberMapping("receiptTitle")]
		public static string ReceiptTitle
		{
			get
			{
				return Translator.GetString("CREDIT CASH ORDER");
			}
		}

		/// <summary>
		/// Gets the localized receipt subtitle text
		/// </summary>
		[FormMemberMapping("receiptSubTitle")]
		public static string ReceiptSubTitle
		{
			get
			{
				return Translator.GetString("CUSTOM POLICY FEE COLLECTION");
			}
		}

		/// <summary>
		/// Gets the document's form name.
		/// </summary>
		public override string FormName
		{
			get
			{
				// This name selects the print form template and differs from the class name.
				return "CreditCashOrderProtocol";
			}
		}

		/// <summary>
		/// Gets a value indicating whether the user can interfere before printing.
		/// </summary>
		public override bool CanAskUserBeforePrint { get { return false; } }

		[FormMemberMapping("number")]
		public string DocumentNumber { get; set; }

		[FormMemberMapping("address")]
		public string SupplierAddress { get; set; }

		[FormMemberMapping("amount")]
		public double TotalPlusVat { get; set; }

		string _putOn;
		[FormMemberMapping("putOn")]
		public string PutOn
		{
			get { return this._putOn; }
			set { this._putOn = value; }
		}

		string _issuedOn;
		[FormMemberMapping("issuedOn")]
		public string IssuedOn
		{
			get { return this._issuedOn; }
			set { this._issuedOn = value; }
		}

		string _issuedBy;
		[FormMemberMapping("issuedBy")]
		public string IssuedBy
		{
			get { return this._issuedBy; }
			set { this._issuedBy = value; }
		}

		string _id;
		[FormMemberMapping("id")]
		public string ID
		{
			get { return this._id; }
			set { this._id = value; }
		}

		/// <summary>
		/// Left empty on purpose, because this document carries no item lines to take partner
		/// codes.
		/// </summary>
		public override void SetItemPartnerCodes()
		{
			// nothing
		}
	}
}
