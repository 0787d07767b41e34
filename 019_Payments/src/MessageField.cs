/// <summary>
/// The fields of an Ingenico terminal frame, each sent as its number byte, a two-byte length and
/// its text (DeviceMessage2). The numbers of the card fields follow the ISO 8583 data elements
/// their names carry; the receipt, host channel and header fields are this project's choice, as
/// no file gives the terminal's own numbering.
/// </summary>
internal enum MessageField : byte
{
	Operation = 1,
	PrimaryAccountNumber = 2,
	ProcessingCode = 3,
	TransactionAmount = 4,
	STAN = 11,
	DateAndTime = 12,
	FunctionType = 24,
	AcquirerResponseCode = 39,
	TerminalId = 41,
	CurrencyCode = 49,
	SubfieldIdBit = 60,
	HostRequestStatus = 61,
	HostRequestErrorCode = 62,
	ReceiptData = 63,
	HostSocketConnection = 64
}
