/// <summary>
/// The names of the pictures the Hub's dialogs show (a missing one is a blank placeholder).
/// </summary>
internal static class ImageResourceNames
{
	public const string ApplicationIcon = "ic_warehouse_sync";
	public const string ApplicationSplashScreenLogo = "warehouse_sync_48";
	public const string ButtonOK = "ok.png";
	public const string ButtonCancel = "cancel.png";
	public const string DocumentManufacture = "document-manufacture.png";
	public const string DocumentReceive = "document-receive.png";
}
