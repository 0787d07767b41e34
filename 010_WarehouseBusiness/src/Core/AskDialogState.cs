namespace Warehouse.Business
{
	/// <summary>
	/// A question the user may answer once for all: NotSaved (Ask) until an answer is kept, then Yes or No.
	/// </summary>
	public enum AskDialogState
	{
		NotSaved,
		Ask = NotSaved,
		Yes,
		No
	}

}
