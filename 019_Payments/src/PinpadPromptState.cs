/// <summary>
/// The prompt the PIN pad shows, reported as a big-endian code in a raw packet whose first byte is
/// 130; codes the session does not know come as -1.
/// </summary>
internal enum PinpadPromptState
{
	INSERT_CARD = 3,
	INSERT_SWIPE = 7,
	REMOVE_CARD = 9,
	HAS_PIN_PPRESENTED = 15,
	CONTINUE_CONTACTLESS = 16,
	RETRY_CONTACTLESS = 19,
	MULTIPLE_CARDS = 20,
	CLOSE_READER_INSERT_CHIP = 21,
	CARD_BLOCKED = 22,
	EMV_FAILED = 23,
	EMV_MALFUNCTION = 24,
	ONLINE_SUCCESSFUL = 25,
	ONLINE_DECLINED = 26,
	DECLINED = 27
}
