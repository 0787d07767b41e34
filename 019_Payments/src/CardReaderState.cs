/// <summary>
/// The card reader's state as the PIN pad's security state read reports it in its first byte:
/// 0 idle, 'R' ready, 'C' card present.
/// </summary>
internal enum CardReaderState
{
	Idle = 0,
	Ready = 82,
	CardPresent = 67
}
