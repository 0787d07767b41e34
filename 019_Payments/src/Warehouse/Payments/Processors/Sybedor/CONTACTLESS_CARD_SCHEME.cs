/*
 * Contactless card schemes by number; UNKNOWN is -1, and the default value 0 matches no member.
 */
namespace Warehouse.Payments.Processors.Sybedor {

	public enum CONTACTLESS_CARD_SCHEME
	{
		CONTACTLESS_CARD_SCHEME_UNKNOWN = -1,
		CONTACTLESS_CARD_SCHEME_VISA_ASIA_PACIFIC = 1,
		CONTACTLESS_CARD_SCHEME_MASTERCARD_PAYPASS = 2,
		CONTACTLESS_CARD_SCHEME_VISA = 3,
		CONTACTLESS_CARD_SCHEME_AMEX = 4,
		CONTACTLESS_CARD_SCHEME_JCB = 5,
		CONTACTLESS_CARD_SCHEME_DISCOVER = 6,
		CONTACTLESS_CARD_SCHEME_BCARD = 10
	};
}
