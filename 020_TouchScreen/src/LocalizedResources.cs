namespace Warehouse.Resources.LocalizedResources
{
	/// <summary>
	/// Texts of the touch screen's dialogs, passed to Translator.GetString; classes of the add-in's
	/// resources that no part held (only the names the built callers use).
	/// </summary>
	internal static class TouchScreenResources
	{
		public const string configureLoyaltyProvider = "Loyalty program settings";
	}

	internal static class FormsPopupResources
	{
		public const string ok = "OK";
		public const string cancel = "Cancel";
	}
}
