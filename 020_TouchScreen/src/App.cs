/// <summary>
/// The restriction names the order page asks of the logged-in user; no part registers them, so
/// they are free to every user (RestrictionTree.HasAccess).
/// </summary>
internal static class App
{
	internal static class Operators
	{
		public const string Quicksale_Change_Quantity = "Quicksale_Change_Quantity";
	}
}
