/// <summary>The restrictions on the labels: designing a label and deleting one.</summary>
internal static class RestrictionIds
{
	public const string PRINCIPAL_FORM_BARCODES_DESIGN = "BarcodesDesign";
	public const string PRINCIPAL_FORM_BARCODES_PRINTDELETE = "BarcodesPrintDelete";
}
