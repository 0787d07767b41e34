using Mono.Addins;

namespace Warehouse.Business
{
	/// <summary>A <see cref="IDataWorkflowExtender"/> the program loads from /Warehouse/Business/Extend.</summary>
	[TypeExtensionPoint ("/Warehouse/Business/Extend")]
	public interface IDataWorkflowExtenderAddin : IDataWorkflowExtender
	{
	}
}
