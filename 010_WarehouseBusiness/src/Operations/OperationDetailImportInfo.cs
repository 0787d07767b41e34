namespace Warehouse.Business.Operations
{
	/// <summary>
	/// Where an operation's line came from when it was imported from an outside service's document:
	/// the code and the barcode that the document gave its item.
	/// </summary>
	public class OperationDetailImportInfo
	{
		public string SourceItemCode { get; set; }
		public string SourceItemBarcode { get; set; }
	}
}
