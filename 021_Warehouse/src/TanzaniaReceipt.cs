/*
 * A printable receipt model built on TanzaniaReportBase; its FormMemberMapping-attributed
 * properties supply values by name to a form. Company name, address and serial are read from the
 * base class, whose constructor receives the optional RegistrationResponse. The caller sets the
 * customer, numbering, item, total and verification fields. The original flag switches the title,
 * label prefix, source label and Name between two decoded texts, the duplicate flag adds a marker,
 * and IsSigned and the verification label depend on whether a verification code is present.
 */
using System.Collections.Generic;
using Warehouse.Business.Documents;
using Warehouse.Hardware.Obrarix.Receipts;
using Warehouse.Hardware.Obrarix.Tanzania;

internal sealed class TanzaniaReceipt : TanzaniaReportBase
{
	/// <summary>
	/// Both flags start false, so a new receipt uses the non-original texts and no duplicate marker
	/// until SetOriginal or SetDuplicate is called.
	/// </summary>
	private bool _isOriginal;
	private bool _isDuplicate;
	private string _bureauLicenseNumber;
	private string _customerName;
	private string _customerId;
	private string _customerIdType;
	private string _customerCountry;
	private long _receiptNumber;
	private long _zReportId;
	private long _dailyReceiptId;
	private string _documentNumber;
	/// <summary>
	/// Starts as an empty list, so Items is not null unless a caller assigns null.
	/// </summary>
	private List<PaymentFormRow> _items = new List<PaymentFormRow>();
	private double _total;
	private string _source;
	private string _instrument;
	private string _receiptVerificationCode;
	private string _receiptVerificationQRCode;

	/// <summary>
	/// Passes null as the registration to the base constructor.
	/// </summary>
	public TanzaniaReceipt() : base(null)
	{
	}

	public TanzaniaReceipt(RegistrationResponse registration) : base(registration)
	{
	}

	public bool IsOriginal()
	{
		return this._isOriginal;
	}

	public void SetOriginal(bool value)
	{
		this._isOriginal = value;
	}

	public bool IsDuplicate()
	{
		return this._isDuplicate;
	}

	public void SetDuplicate(bool value)
	{
		this._isDuplicate = value;
	}

	[FormMemberMapping("BureauLicenseNumber", FormMemberType.Primitive)]
	public string BureauLicenseNumber
	{
		get
		{
			return this._bureauLicenseNumber;
		}
		set
		{
			this._bureauLicenseNumber = value;
		}
	}

	[FormMemberMapping("Duplicate", FormMemberType.Primitive)]
	public string Duplicate
	{
		get
		{
			// When the receipt is not a duplicate this returns an empty string, not null, so the
			// form gets a blank value.
			if (!this.IsDuplicate())
			{
				return string.Empty;
			}
			return StringDecoder.GetString(442638860);
		}
	}

	[FormMemberMapping("Title", FormMemberType.Primitive)]
	public string Title
	{
		get
		{
			// Non-original receipts take the first decoded title and originals the second.
			if (!this.IsOriginal())
			{
				return StringDecoder.GetString(442638908);
			}
			return StringDecoder.GetString(442639042);
		}
	}

	/// <summary>
	/// All three customer label properties use this method, so every label switches prefix with the
	/// original flag. Each label is this prefix followed by its own fixed decoded suffix.
	/// </summary>
	private string GetLabelPrefix()
	{
		if (!this.IsOriginal())
		{
			return StringDecoder.GetString(442638999);
		}
		return StringDecoder.GetString(442638981);
	}

	[FormMemberMapping("CustomerNameLabel", FormMemberType.Primitive)]
	public string CustomerNameLabel
	{
		get
		{
			return this.GetLabelPrefix() + StringDecoder.GetString(442639028);
		}
	}

	[FormMemberMapping("CustomerIdLabel", FormMemberType.Primitive)]
	public string CustomerIdLabel
	{
		get
		{
			return this.GetLabelPrefix() + StringDecoder.GetString(442639032);
		}
	}

	[FormMemberMapping("CustomerIdTypeLabel", FormMemberType.Primitive)]
	public string CustomerIdTypeLabel
	{
		get
		{
			return this.GetLabelPrefix() + StringDecoder.GetString(442639010);
		}
	}

	[FormMemberMapping("CompanyName", FormMemberType.Primitive)]
	public string CompanyName
	{
		// These properties read the base values on each access and cache nothing here.
		get
		{
			return base.Company;
		}
	}

	[FormMemberMapping("CompanyAddress", FormMemberType.Primitive)]
	public string CompanyAddress
	{
		get
		{
			return base.Address;
		}
	}

	[FormMemberMapping("SerialNumber", FormMemberType.Primitive)]
	public string SerialNumber
	{
		get
		{
			return base.Serial;
		}
	}

	[FormMemberMapping("CustomerName", FormMemberType.Primitive)]
	public string CustomerName
	{
		get
		{
			return this._customerName;
		}
		set
		{
			this._customerName = value;
		}
	}

	[FormMemberMapping("CustomerId", FormMemberType.Primitive)]
	public string CustomerId
	{
		get
		{
			return this._customerId;
		}
		set
		{
			this._customerId = value;
		}
	}

	[FormMemberMapping("CustomerIdType", FormMemberType.Primitive)]
	public string CustomerIdType
	{
		get
		{
			return this._customerIdType;
		}
		set
		{
			this._customerIdType = value;
		}
	}

	[FormMemberMapping("CustomerCountry", FormMemberType.Primitive)]
	public string CustomerCountry
	{
		get
		{
			return this._customerCountry;
		}
		set
		{
			this._customerCountry = value;
		}
	}

	[FormMemberMapping("ReceiptNumber", FormMemberType.Primitive)]
	public long ReceiptNumber
	{
		get
		{
			return this._receiptNumber;
		}
		set
		{
			this._receiptNumber = value;
		}
	}

	[FormMemberMapping("ZReportId", FormMemberType.Primitive)]
	public long ZReportId
	{
		get
		{
			return this._zReportId;
		}
		set
		{
			this._zReportId = value;
		}
	}

	[FormMemberMapping("DailyReceiptId", FormMemberType.Primitive)]
	public long DailyReceiptId
	{
		get
		{
			return this._dailyReceiptId;
		}
		set
		{
			this._dailyReceiptId = value;
		}
	}

	[FormMemberMapping("DocumentNumber", FormMemberType.Primitive)]
	public string DocumentNumber
	{
		get
		{
			return this._documentNumber;
		}
		set
		{
			this._documentNumber = value;
		}
	}

	/// <summary>
	/// The getter hands out the live list, so changes made through it show up on the receipt, and
	/// the setter replaces the reference.
	/// </summary>
	[FormMemberMapping("Items", FormMemberType.Primitive)]
	public List<PaymentFormRow> Items
	{
		get
		{
			return this._items;
		}
		set
		{
			this._items = value;
		}
	}

	[FormMemberMapping("Total", FormMemberType.Primitive)]
	public double Total
	{
		get
		{
			return this._total;
		}
		set
		{
			this._total = value;
		}
	}

	[FormMemberMapping("TotalValue", FormMemberType.Primitive)]
	public string TotalValue
	{
		get
		{
			// Total is formatted with a decoded format string under the current culture, because
			// no IFormatProvider is passed.
			return this.Total.ToString(StringDecoder.GetString(442639185));
		}
	}

	[FormMemberMapping("Source", FormMemberType.Primitive)]
	public string Source
	{
		get
		{
			return this._source;
		}
		set
		{
			this._source = value;
		}
	}

	[FormMemberMapping("SourceOrPurposeLabel", FormMemberType.Primitive)]
	public string SourceOrPurposeLabel
	{
		get
		{
			// Uses the same original/non-original switch as Title and Name.
			if (!this.IsOriginal())
			{
				return StringDecoder.GetString(442639194);
			}
			return StringDecoder.GetString(442639179);
		}
	}

	[FormMemberMapping("Instrument", FormMemberType.Primitive)]
	public string Instrument
	{
		get
		{
			return this._instrument;
		}
		set
		{
			this._instrument = value;
		}
	}

	[FormMemberMapping("IsSigned", FormMemberType.Primitive)]
	public bool IsSigned
	{
		get
		{
			// A receipt counts as signed when the verification code is non-empty; the QR code
			// field is not checked.
			return !string.IsNullOrEmpty(this.ReceiptVerificationCode);
		}
	}

	[FormMemberMapping("ReceiptVerificationLabel", FormMemberType.Primitive)]
	public string ReceiptVerificationLabel
	{
		get
		{
			// When unsigned this returns null, unlike Duplicate's empty string, so the form sees
			// no value.
			if (!this.IsSigned)
			{
				return null;
			}
			return StringDecoder.GetString(442639227);
		}
	}

	[FormMemberMapping("ReceiptVerificationCode", FormMemberType.Primitive)]
	public string ReceiptVerificationCode
	{
		get
		{
			return this._receiptVerificationCode;
		}
		set
		{
			this._receiptVerificationCode = value;
		}
	}

	[FormMemberMapping("ReceiptVerificationQRCode", FormMemberType.Primitive)]
	public string ReceiptVerificationQRCode
	{
		get
		{
			return this._receiptVerificationQRCode;
		}
		set
		{
			this._receiptVerificationQRCode = value;
		}
	}

	public override string Name
	{
		get
		{
			if (!this.IsOriginal())
			{
				return StringDecoder.GetString(442639131);
			}
			return StringDecoder.GetString(442639167);
		}
	}

	public override string DefaultFileFormat
	{
		get
		{
			// Built from Name, so the default file format also changes with the original flag.
			return this.Name + StringDecoder.GetString(442638491);
		}
	}

	public override string FormName
	{
		get
		{
			// Stays the same whatever the flags, unlike Name.
			return StringDecoder.GetString(442639314);
		}
	}

	public override object Clone()
	{
		// MemberwiseClone makes a shallow copy, so the clone shares the same Items list with the
		// source and edits to rows affect both.
		return base.MemberwiseClone();
	}
}
