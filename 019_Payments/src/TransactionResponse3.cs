/*
 * Reads the fields of one pinpad transaction response from its TLV list on demand; the constructor
 * only stores the array. Each getter finds the last TLV with a fixed tag through Tlv.FindLastTag
 * and returns it as text, hex, an integer or a formatted amount. When the tag is absent, most
 * getters fall back to an empty string, 0, -1, an UNKNOWN member or a localized text. The message
 * type (tag 0xDF10) and the result (tag 0xDF05) drive the derived checks for voiding, the UI
 * screen and the error text. Amounts are integers in minor units, printed with two decimals.
 */
using System;
using Warehouse.Payments.Processors.Sybedor;

internal sealed class TransactionResponse3
{
	/// <summary>
	/// Pinpad codes above this value are payment-engine errors, and GetErrorDescription shows them
	/// with the base removed, so 32770 prints as #2.
	/// </summary>
	private const int PaymentEngineErrorBase = 32768;
	/// <summary>
	/// Code page used to decode the merchant address lines, city, phone, tax number and the card
	/// owner name.
	/// </summary>
	private const int MerchantCodePage = 1251;

	/// <summary>
	/// Kept by reference and searched on every call, so a tag that appears more than once resolves
	/// to its last occurrence.
	/// </summary>
	private Tlv[] mTlvs;
			
	public TransactionResponse3(Tlv[] tlvs)
	{
		mTlvs = tlvs;
	}
	
	public PinpadCommand GetMessageType()
	{
		// There is no null check, so tag 0xDF10 must be present or this throws; the value is
		// narrowed to int and then cast to the command enum.
		return (PinpadCommand)(int)Tlv.FindLastTag(0xDF10u, mTlvs).IntValue;
	}
	
	public bool IsVoidMessage() 
	{
		switch (GetMessageType())
		{
			case PinpadCommand.TRANSACTION_VOID_PURCHASE:
				return true;
			case PinpadCommand.TRANSACTION_VOID_AUTHORIZATION:
				return true;
			default:
				return false;
		}
	}
	
	/// <summary>
	/// A missing tag 0xDF12, or any value other than 2, reads as not set.
	/// </summary>
	public bool IsSecondaryFlagSet()
	{
		Tlv tlv = Tlv.FindLastTag(0xDF12u, mTlvs);
		return tlv != null && tlv.IntValue == 2;
	}
	
	/// <summary>
	/// Accepts the same commands as IsAuthorizableType except TRANSACTION_AUTHORIZATION_NO_ADVICE,
	/// which only IsAuthorizableType accepts.
	/// </summary>
	public static bool IsPurchaseType(PinpadCommand value) { return value == PinpadCommand.TRANSACTION_PURCHASE || value == PinpadCommand.TRANSACTION_AUTHORIZATION || value == PinpadCommand.TRANSACTION_PURCHASE_ADDITIONAL; }
	
	public static bool IsAuthorizableType(PinpadCommand value) { return value == PinpadCommand.TRANSACTION_PURCHASE || value == PinpadCommand.TRANSACTION_AUTHORIZATION || value == PinpadCommand.TRANSACTION_AUTHORIZATION_NO_ADVICE || value == PinpadCommand.TRANSACTION_PURCHASE_ADDITIONAL; }
	
	public bool IsPurchaseType() { return IsPurchaseType(GetMessageType()); }
	
	public bool IsAuthorizableType() { return IsAuthorizableType(GetMessageType()); }
	
	/// <summary>
	/// Maps each authorizable command to its void: AUTHORIZATION_NO_ADVICE maps to
	/// VOID_AUTHORIZATION, and the other three map to VOID_PURCHASE. Any other command yields -1
	/// cast to the enum, which IsVoidable treats as having no void.
	/// </summary>
	public PinpadCommand GetVoidType()
	{
		switch (GetMessageType())
		{
			case PinpadCommand.TRANSACTION_PURCHASE:
				return PinpadCommand.TRANSACTION_VOID_PURCHASE;
			case PinpadCommand.TRANSACTION_AUTHORIZATION:
				return PinpadCommand.TRANSACTION_VOID_PURCHASE;
			case PinpadCommand.TRANSACTION_AUTHORIZATION_NO_ADVICE:
				return PinpadCommand.TRANSACTION_VOID_AUTHORIZATION;
			case PinpadCommand.TRANSACTION_PURCHASE_ADDITIONAL:
				return PinpadCommand.TRANSACTION_VOID_PURCHASE;
			default:
				return (PinpadCommand)(-1);
		}
	}
	
	/// <summary>
	/// Checks for an APPROVED result first, so tag 0xDF05 must be present; after that, the void
	/// type must be something other than -1.
	/// </summary>
	public bool IsVoidable()
	{
		if (GetTransactionResult() != TRANSACTION_RESULT.APPROVED)
			return false;
		
		return GetVoidType() != (PinpadCommand)(-1);
	}
	
	public TRANSACTION_RESULT GetTransactionResult()
	{
		return (TRANSACTION_RESULT)(int)Tlv.FindLastTag(0xDF05u, mTlvs).IntValue;
	}
	
	/// <summary>
	/// The ?? keeps the result non-null even when StringValue is null, so callers can compare or
	/// test it without a null check.
	/// </summary>
	public string GetReferenceNumber() { return Tlv.FindLastTag(0xDF08u, mTlvs)?.StringValue ?? string.Empty; }
	
	/// <summary>
	/// Returns false when this response is not voidable, or when any response in the list is a void
	/// with the same reference number. For example, if this purchase has reference 123 and the list
	/// holds a void with reference 123, the result is false. A reference missing on both sides
	/// compares as two empty strings and also matches. Each list entry is read through
	/// GetMessageType, so every entry needs tag 0xDF10.
	/// </summary>
	public bool IsVoidableAndUnique(Tlv[][] transactions)
	{
		if (!IsVoidable())
			return false;
		
		string rrnForVoid = GetReferenceNumber();
		
		foreach (var transactionTlvs in transactions)
		{
			TransactionResponse3 response = new TransactionResponse3(transactionTlvs);
			
			if (response.IsVoidMessage() && response.GetReferenceNumber() == rrnForVoid)
				return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Localized text for the screen that GetUiScreen picks.
	/// </summary>
	public string GetTransactionUiText() { return Language.Get(GetUiScreen()); }
	
	public DateTime GetTransactionDateTime()
	{
		Tlv tlvDate = Tlv.FindLastTag(0x9Au, mTlvs);
		Tlv tlvTime = Tlv.FindLastTag(0x9F21u, mTlvs);
		
		// The current time is used when either the date or the time tag is missing.
		if (tlvDate == null || tlvTime == null)
			return DateTime.Now;
		
		// The first tag supplies yyMMdd and the second supplies HHmmss, both as hex digits, so
		// together they form 12 characters; ParseExact throws if they do not form a valid date and
		// time.
		DateTime result = DateTime.ParseExact(tlvDate.HexStringValue + tlvTime.HexStringValue, "yyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
		return result;
	}
	
	public string GetAuthorizationCode()
	{
		var tlv = Tlv.FindLastTag(0x5F20u, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		return string.Empty;
	}
	
	/// <summary>
	/// AUTHORIZATION and PURCHASE_ADDITIONAL share the purchase screen, only
	/// AUTHORIZATION_NO_ADVICE gets the authorization screen, and unlisted commands get
	/// TransactionUnknown.
	/// </summary>
	public UI GetUiScreen()
	{
		switch (GetMessageType())
		{
			case PinpadCommand.TRANSACTION_PURCHASE:
				return UI.TransactionPurchase;
			case PinpadCommand.TRANSACTION_AUTHORIZATION:
				return UI.TransactionPurchase;
			case PinpadCommand.TRANSACTION_AUTHORIZATION_NO_ADVICE:
				return UI.TransactionAuthorization;
			case PinpadCommand.TRANSACTION_PURCHASE_ADDITIONAL:
				return UI.TransactionPurchase;
			
			case PinpadCommand.TRANSACTION_VOID_PURCHASE:
				return UI.TransactionVoidPurchase;
			case PinpadCommand.TRANSACTION_VOID_AUTHORIZATION:
				return UI.TransactionVoidAuthorization;
			
			case PinpadCommand.TRANSACTION_END_OF_DAY:
				return UI.TransactionEndOfDay;
			case PinpadCommand.TRANSACTION_TEST_CONNECTION:
				return UI.TransactionTestConnection;
			case PinpadCommand.TRANSACTION_TERMINAL_UPDATE:
				return UI.TransactionTerminalUpdate;
				
			default:
				return UI.TransactionUnknown;
		}
	}
	
	public string GetTerminalId()
	{
		var tlv = Tlv.FindLastTag(0xDF0Au, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		return string.Empty;
	}
	
	public string GetStanText()
	{
		var tlv = Tlv.FindLastTag(0xDF0Bu, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		return string.Empty;
	}
	
	/// <summary>
	/// Reads the same tag 0xDF0B as GetStanText, but as a number; the result is 0 when the tag is
	/// missing.
	/// </summary>
	public int GetStan()
	{
		var tlv = Tlv.FindLastTag(0xDF0Bu, mTlvs);
		if (tlv != null)
			return (int)tlv.IntValue;
		
		return 0;
	}
	
	public string GetBaseAmountString()
	{
		var tlv = Tlv.FindLastTag(0x81u, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		return string.Empty;
	}
	
	public int GetBaseAmount()
	{
		var tlv = Tlv.FindLastTag(0x81u, mTlvs);
		if (tlv != null)
			return (int)tlv.IntValue;
		
		return 0;
	}
	
	public int GetVendorCodeValue()
	{
		var tlv = Tlv.FindLastTag(0xDF8004u, mTlvs);
		if (tlv != null)
			return (int)tlv.IntValue;
		
		return 0;
	}
	
	public string GetVendorCodeHex()
	{
		var tlv = Tlv.FindLastTag(0xDF8006u, mTlvs);
		if (tlv != null)
			return tlv.HexStringValue;
		
		return string.Empty;
	}
	
	public string FormatBaseAmount()
	{
		int amount = GetBaseAmount();
		// The amount is in minor units, so 1234 prints as "12.34".
		return string.Format("{0:0.00}", amount / 100m);
	}
	
	public string FormatBaseAmountUnits()
	{
		int amount = GetBaseAmount();
		// Integer division keeps only whole units: a base of 1234 gives 12 here and 34 in
		// FormatBaseAmountCents.
		return string.Format(ResourceStrings.GetLocalizedString(1533554558), amount / 100);
	}
	
	public string FormatBaseAmountCents()
	{
		int amount = GetBaseAmount();
		return string.Format(ResourceStrings.GetLocalizedString(1533554546), amount % 100);
	}
	
	public string GetReceiptHeader()
	{
		var tlv = Tlv.FindLastTag(0xDF27u, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		// Unlike most text getters, a missing header falls back to a localized text rather than an
		// empty string.
		return ResourceStrings.GetLocalizedString(1533553370);
	}
	
	public string GetVendorText()
	{
		var tlv = Tlv.FindLastTag(0xDF8005u, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		return string.Empty;
	}
	
	public int GetTotalAmountRaw()
	{
		var tlv = Tlv.FindLastTag(0xDF04u, mTlvs);
		if (tlv != null)
			return (int)tlv.IntValue;
		
		return 0;
	}
	
	public string FormatTotalAmount()
	{
		var tlv = Tlv.FindLastTag(0xDF04u, mTlvs);
		if (tlv != null)
		{
			ulong value = tlv.IntValue;
			// Same format as FormatBaseAmount. The value is in minor units, so the cents are kept.
			return string.Format("{0:0.00}", value / 100m);
		}
		
		return string.Empty;
	}
	
	public string FormatTotalUnits()
	{
		var tlv = Tlv.FindLastTag(0xDF04u, mTlvs);
		if (tlv != null)
		{
			ulong value = tlv.IntValue;
			// The division happens on the unsigned value before it is narrowed to int.
			return string.Format(ResourceStrings.GetLocalizedString(1533554558), (int)(value / 100));
		}
		
		return string.Empty;
	}
	
	public string FormatTotalCents()
	{
		var tlv = Tlv.FindLastTag(0xDF04u, mTlvs);
		if (tlv != null)
		{
			ulong value = tlv.IntValue;
			return string.Format(ResourceStrings.GetLocalizedString(1533554546), (int)(value % 100));
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Base minus cashback: a base of 5000 and a cashback of 2000 give 3000, which
	/// FormatChangeAmount prints as 30.00.
	/// </summary>
	public int GetChangeAmount() { return GetBaseAmount() - GetCashbackAmount(); }
	
	public string FormatChangeAmount()
	{
		int amount = GetChangeAmount();
		return string.Format("{0:0.00}", amount / 100m);
	}
	
	public int GetTipAmount()
	{
		var tlv = Tlv.FindLastTag(0x9F04u, mTlvs);
		if (tlv != null)
			return (int)tlv.IntValue;
		
		return 0;
	}
	
	public string FormatTipAmount()
	{
		var tlv = Tlv.FindLastTag(0x9F04u, mTlvs);
		if (tlv != null)
		{
			ulong value = tlv.IntValue;
			return string.Format("{0:0.00}", value / 100m);
		}
		
		return string.Empty;
	}
	
	public string GetAidHex()
	{
		var tlv = Tlv.FindLastTag(0xDF7Du, mTlvs);
		if (tlv != null)
			return tlv.HexStringValue;
		
		// A missing AID tag here, or TVR tag in GetTvrHex below, yields a localized text instead
		// of an empty string.
		return ResourceStrings.GetLocalizedString(1533554503);
	}
	
	public string GetTvrHex()
	{
		var tlv = Tlv.FindLastTag(0xDF7Eu, mTlvs);
		if (tlv != null)
			return tlv.HexStringValue;
		
		return ResourceStrings.GetLocalizedString(1533554503);
	}
	
	public string GetSignatureText()
	{
		var tlv = Tlv.FindLastTag(0xDF7Fu, mTlvs);
		if (tlv == null)
			return string.Empty;
		
		return tlv.StringValue;
	}
	
	public int GetCashbackAmount()
	{
		var tlv = Tlv.FindLastTag(0xDF63u, mTlvs);
		if (tlv != null)
			return (int)tlv.IntValue;
		
		return 0;
	}
	
	public string FormatCashbackAmount()
	{
		var tlv = Tlv.FindLastTag(0xDF63u, mTlvs);
		if (tlv != null)
		{
			ulong value = tlv.IntValue;
			return string.Format("{0:0.00}", value / 100m);
		}
		
		return string.Empty;
	}
	
	public int GetSurchargeAmount()
	{
		var tlv = Tlv.FindLastTag(0xDF24u, mTlvs);
		if (tlv != null)
			return (int)tlv.IntValue;
		
		return 0;
	}
	
	public string FormatSurchargeAmount()
	{
		var tlv = Tlv.FindLastTag(0xDF24u, mTlvs);
		if (tlv != null)
		{
			ulong value = tlv.IntValue;
			return string.Format("{0:0.00}", value / 100m);
		}
		
		return string.Empty;
	}
	
	public string GetIssuerName()
	{
		var tlv = Tlv.FindLastTag(0xDF19u, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		return ResourceStrings.GetLocalizedString(1533554520);
	}
	
	/// <summary>
	/// Adds base, cashback and tip, each 0 when its tag is missing: 1000 + 500 + 100 gives 1600,
	/// which FormatGrandTotal prints as 16.00.
	/// </summary>
	public int GetGrandTotalAmount() { return GetBaseAmount() + GetCashbackAmount() + GetTipAmount(); }
	
	public string FormatGrandTotal()
	{
		int amount = GetGrandTotalAmount();
		return string.Format("{0:0.00}", amount / 100m);
	}
	
	/// <summary>
	/// Raw total from tag 0xDF04 plus surcharge from tag 0xDF24: 1000 and 50 give 1050.
	/// </summary>
	public int GetSubtotalAmount() { return GetTotalAmountRaw() + GetSurchargeAmount(); }
	
	public string FormatSubtotal()
	{
		int amount = GetSubtotalAmount();
		return string.Format("{0:0.00}", amount / 100m);
	}
	
	/// <summary>
	/// Tag 0xDF23 equal to 1 makes this true, and 2 makes IsOfflineAuthorized true; a missing tag
	/// or any other value makes both false.
	/// </summary>
	public bool IsOnlineAuthorized()
	{
		var tlv = Tlv.FindLastTag(0xDF23u, mTlvs);
		return tlv != null && (int)tlv.IntValue == 1;
	}
	
	public bool IsOfflineAuthorized()
	{
		var tlv = Tlv.FindLastTag(0xDF23u, mTlvs);
		return tlv != null && tlv.IntValue == 2;
	}
	
	public string GetCardLabel()
	{
		var tlv = Tlv.FindLastTag(0xDF01u, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		return string.Empty;
	}
	
	public string GetCardSchemeText()
	{
		var tlv = Tlv.FindLastTag(0xDF02u, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		return string.Empty;
	}
	
	public string GetAcquirerName()
	{
		var tlv = Tlv.FindLastTag(0xDF07u, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		return string.Empty;
	}
	
	public string GetBankName()
	{
		var tlv = Tlv.FindLastTag(0x9F1Cu, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		return string.Empty;
	}
	
	public string GetMerchantAddressLine1()
	{
		var tlv = Tlv.FindLastTag(0xDF31u, mTlvs);
		// Merchant text is decoded with MerchantCodePage instead of the plain StringValue that
		// most text tags use.
		if (tlv != null)
			return tlv.StringValueWithEncoding(MerchantCodePage);
		
		return string.Empty;
	}
	
	public string GetMerchantAddressLine2()
	{
		var tlv = Tlv.FindLastTag(0xDF30u, mTlvs);
		if (tlv != null)
			return tlv.StringValueWithEncoding(MerchantCodePage);
		
		return string.Empty;
	}
	
	public string GetMerchantCity()
	{
		var tlv = Tlv.FindLastTag(0xDF2Fu, mTlvs);
		if (tlv != null)
			return tlv.StringValueWithEncoding(MerchantCodePage);
		
		return string.Empty;
	}
	
	public string GetMerchantPhone()
	{
		var tlv = Tlv.FindLastTag(0xDF29u, mTlvs);
		if (tlv != null)
			return tlv.StringValueWithEncoding(MerchantCodePage);
		
		return string.Empty;
	}
	
	public string GetMerchantTaxNumber()
	{
		var tlv = Tlv.FindLastTag(0xDF2Eu, mTlvs);
		if (tlv != null)
			return tlv.StringValueWithEncoding(MerchantCodePage);
		
		return string.Empty;
	}
	
	public string GetOperatorId()
	{
		var tlv = Tlv.FindLastTag(0xDF28u, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		return string.Empty;
	}
	
	public string GetCardOwnerName()
	{
		var tlv = Tlv.FindLastTag(0x9F16u, mTlvs);
		if (tlv != null)
			return tlv.StringValueWithEncoding(MerchantCodePage);
		
		return string.Empty;
	}
	
	public string GetCardMaskedNumber()
	{
		var tlv = Tlv.FindLastTag(0x9F41u, mTlvs);
		// Skips the first two hex characters of tag 0x9F41; Substring throws if the hex text is
		// shorter than two characters.
		if (tlv != null)
			return tlv.HexStringValue.Substring(2);
		
		return string.Empty;
	}
	
	public string GetTerminalSerial()
	{
		var tlv = Tlv.FindLastTag(0xDF00u, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		return string.Empty;
	}
	
	public int GetErrorCode()
	{
		var tlv = Tlv.FindLastTag(0xDF79u, mTlvs);
		if (tlv != null)
			return (int)tlv.IntValue;
		
		// A missing tag gives -1 here, whereas GetPinPadErrorCode and GetEngineErrorCode give 0.
		return -1;
	}
	
	public string GetCardPanHex()
	{
		var tlv = Tlv.FindLastTag(0x9F06u, mTlvs);
		if (tlv != null)
			return tlv.HexStringValue;
		
		return string.Empty;
	}
	
	public string GetPanHexOrFallback()
	{
		// Tries tag 0x84 first, then tag 0x9F06 through GetCardPanHex, then falls back to an empty
		// string.
		var tlv = Tlv.FindLastTag(0x84u, mTlvs);
		if (tlv != null)
			return tlv.HexStringValue;
		
		return GetCardPanHex();
	}
	
	public string GetAccountHex()
	{
		var tlv = Tlv.FindLastTag(0x9F26u, mTlvs);
		if (tlv != null)
			return tlv.HexStringValue;
		
		return string.Empty;
	}
	
	public int GetPinPadErrorCode()
	{
		var tlv = Tlv.FindLastTag(0xDF06u, mTlvs);
		if (tlv != null)
			return (int)tlv.IntValue;
		
		return 0;
	}
	
	public int GetEngineErrorCode()
	{
		var tlv = Tlv.FindLastTag(0xDF09u, mTlvs);
		if (tlv != null)
			return (int)tlv.IntValue;
		
		return 0;
	}
	
	/// <summary>
	/// A non-blank reference number counts as success whatever the error codes say. Otherwise both
	/// the engine code and the pinpad code must be 0, which is also what a missing tag yields.
	/// </summary>
	public bool HasNoErrors()
	{
		if (!string.IsNullOrWhiteSpace(GetReferenceNumber()))
			return true;
		
		int engineError = GetEngineErrorCode();
		int pinPadError = GetPinPadErrorCode();
		return engineError == 0 && pinPadError == 0;
	}
	
	/// <summary>
	/// Codes are checked in order: a positive engine code, then a pinpad code above
	/// PaymentEngineErrorBase, then any other positive pinpad code. A pinpad code of 32775 gives
	/// the payment-engine text for that code with #7 appended. A code of exactly 32768 is not above
	/// the base, so it is reported as a pinpad error. The result is empty when no code is positive.
	/// </summary>
	public string GetErrorDescription()
	{
		int engineError = GetEngineErrorCode();
		
		if (engineError > 0)
			return
				Language.GetBorica(engineError) + " #" + engineError + "'";
		
		int pinPadError = GetPinPadErrorCode();
		
		if (pinPadError > PaymentEngineErrorBase)
			return
				Language.GetPaymentEngineError((PEErrors)pinPadError) + " #" + (pinPadError - PaymentEngineErrorBase) + "'";
		
		if (pinPadError > 0)
			return
				Language.GetPinPadError((PPErrors)pinPadError) + " #" + pinPadError + "'";
		
		return string.Empty;
	}
	
	public PAYMENT_INTERFACE GetPaymentInterface()
	{
		var tlv = Tlv.FindLastTag(0xDF25u, mTlvs);
		if (tlv != null)
			return (PAYMENT_INTERFACE)(int)tlv.IntValue;
		
		// A missing tag gives the UNKNOWN member, and any value that is present is cast directly.
		return PAYMENT_INTERFACE.PAYMENT_INTERFACE_UNKNOWN;
	}
	
	public CONTACTLESS_CARD_SCHEME GetCardScheme()
	{
		var tlv = Tlv.FindLastTag(0xDF60u, mTlvs);
		if (tlv != null)
			return (CONTACTLESS_CARD_SCHEME)(int)tlv.IntValue;
		
		return CONTACTLESS_CARD_SCHEME.CONTACTLESS_CARD_SCHEME_UNKNOWN;
	}
	
	public int GetSchemeCode()
	{
		var tlv = Tlv.FindLastTag(0xDF61u, mTlvs);
		if (tlv != null)
			return (int)tlv.IntValue;
		
		// Returns -1, not 0, when tag 0xDF61 is absent.
		return -1;
	}
	
	public string GetSchemeName()
	{
		var tlv = Tlv.FindLastTag(0xDF62u, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		return string.Empty;
	}
	
	public string GetCardType()
	{
		var tlv = Tlv.FindLastTag(0xDF03u, mTlvs);
		if (tlv != null)
			return tlv.StringValue;
		
		return string.Empty;
	}
}
