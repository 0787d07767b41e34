namespace Warehouse.Business
{
	/// <summary>Whether a question is asked, or answered by a stored choice.</summary>
	public enum AskDialogState
	{
		NotSaved,
		Ask,
		Yes,
		No,
		AlwaysYes,
		AlwaysNo,
		/// <summary>No choice is stored.</summary>
		Default = NotSaved,
		NotSet = NotSaved,
		ShouldAsk = Ask,
		Undefined = NotSaved,
		Always = AlwaysYes,
		Never = AlwaysNo
	}
}
