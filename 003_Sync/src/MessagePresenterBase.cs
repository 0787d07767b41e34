/// <summary>
/// Contract for the UI that shows limitation notices and install prompts.
/// </summary>
internal abstract class MessagePresenterBase
{
	public abstract string ConstructTemporaryMessage ();

	public abstract object GetImage ();

	public abstract bool Confirm (string productName);

	public abstract void ShowNotice ();

	public abstract void ShowOnMainThread ();
}
