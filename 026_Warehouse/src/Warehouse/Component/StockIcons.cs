namespace Warehouse.Component
{
	/// <summary>
	/// The names of the pictures the program's buttons share, as FormHelper.LoadImage takes them.
	/// </summary>
	public static class StockIcons
	{
		public const string Ok = "Ok.png";
	}
}
