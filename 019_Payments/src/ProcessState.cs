/// <summary>
/// Holds a card reader session together with an activity flag.
/// </summary>
sealed class ProcessState
{
	public CardReaderState session;
	public bool isActive;

	public ProcessState()
	{
	}
}
