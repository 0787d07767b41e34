namespace Warehouse.Component
{
	/// <summary>The size of the screen the program shows on.</summary>
	public static class ScreenInfo
	{
		public static int Height => Gdk.Screen.Default.Height;
	}
}
