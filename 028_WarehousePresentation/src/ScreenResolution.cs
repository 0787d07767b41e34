namespace Warehouse.Presentation
{
	/// <summary>
	/// The shape of a screen by its width to its height, narrowest first: narrower than 5:4,
	/// 5:4 to 4:3 (square), wider (wide screen).
	/// </summary>
	public enum ScreenResolution
	{
		NarrowScreenResolution,
		SquareScreenResolution,
		WideScreenResolution
	}
}
