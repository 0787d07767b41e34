namespace Warehouse.Presentation
{
	/// <summary>A work book page of which the main window holds one at a time.</summary>
	public interface IOperationSingletonPage
	{
	}
}
