using Warehouse.Business.Documenting;

namespace Warehouse.Business.Documents
{
	/// <summary>A document printed for an operation on its form (a receipt, a protocol), which several can be printed of at once.</summary>
	public abstract class Document : DocumentBase
	{
	}
}
