/// <summary>
/// Which stored record of the PIN pad a read asks for: the first, or the one after the last read.
/// Sent as a big-endian 16-bit value before the requested tags.
/// </summary>
internal enum ReadStep
{
	First = 0,
	Next = 1
}
