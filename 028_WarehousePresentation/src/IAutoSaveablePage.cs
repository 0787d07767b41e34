namespace Warehouse.Presentation
{
	/// <summary>A work book page that hands out its state and takes it back.</summary>
	public interface IAutoSaveablePage
	{
		AutoSavePageState GetCurrentState ();

		void SetCurrentState (AutoSavePageState state);
	}
}
