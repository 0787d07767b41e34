namespace Warehouse.Widgets.CustomDraw
{
	/// <summary>
	/// Messages of the exceptions the custom-drawn widgets throw.
	/// </summary>
	internal static class StringResources
	{
		public const string NullThemeArgumentExceptionMessage = "The theme cannot be null.";
	}
}
