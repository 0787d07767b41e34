namespace Warehouse.Component
{
	/// <summary>
	/// A dialog that adjusts its own widgets when it is shown on a touch screen.
	/// </summary>
	public interface ITouchFriendlyCustomizable
	{
		void MakeForTouchFriendly ();
	}
}
