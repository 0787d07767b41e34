/// <summary>The restrictions on the label sheets: saving a sheet and deleting one.</summary>
internal static class Authorization
{
	public const string BARCODECREATION = "BarcodeCreation";
	public const string BARCODEDELETION = "BarcodeDeletion";
}
