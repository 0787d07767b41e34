namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// The group type of a ChooseEdit dialog whose entities are sorted into no groups.
	/// </summary>
	public sealed class EmptyGroup
	{
	}
}
