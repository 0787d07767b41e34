namespace Warehouse.Component
{
	/// <summary>
	/// The pointer buttons, numbered as Gdk numbers them.
	/// </summary>
	public enum MouseButton
	{
		Left = 1,
		Middle = 2,
		Right = 3
	}
}
