namespace Warehouse.Business.Operations
{
	/// <summary>Which operations a list takes by their documents' state.</summary>
	public enum OperationDocumentState
	{
		Any = -1,
		NotSet = Any,
		All = Any
	}
}
