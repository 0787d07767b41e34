/// <summary>
/// The transaction types of the PIN pad: the code sent as the first byte of a transaction command,
/// and the same code the result carries back in tag DF10 (57104), read there as the message and
/// receipt type. The void types 5 and 9 are the ones the approved-records read leaves out.
/// </summary>
internal enum PinpadCommand
{
	Sale = 1,
	SaleWithCashback = 2,
	Reversal = 3,
	Refund = 4,
	Void = 5,
	Completion = 8,
	AuthCancel = 9,
	EndOfDay = 10,
	TransactionJournal = 13,
	DeviceReset = 14,

	TRANSACTION_PURCHASE = Sale,
	TRANSACTION_PURCHASE_ADDITIONAL = SaleWithCashback,
	TRANSACTION_VOID_PURCHASE = Void,
	TRANSACTION_AUTHORIZATION = 6,
	TRANSACTION_AUTHORIZATION_NO_ADVICE = 7,
	TRANSACTION_VOID_AUTHORIZATION = AuthCancel,
	TRANSACTION_END_OF_DAY = EndOfDay,
	TRANSACTION_TEST_CONNECTION = 11,
	TRANSACTION_TERMINAL_UPDATE = 12,

	RECEIPT_TYPE_PAYMENT = Sale,
	RECEIPT_TYPE_OFFLINE_REFUND = Refund,
	RECEIPT_TYPE_OFFLINE_VOID = Void,
	RECEIPT_TYPE_SPECIAL = Completion
}
