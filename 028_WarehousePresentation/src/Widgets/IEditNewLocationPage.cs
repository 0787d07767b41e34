using Mono.Addins;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>A page of the location editor, registered at /Warehouse/Presentation/EditNewLocationPage.</summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/EditNewLocationPage")]
	public interface IEditNewLocationPage : IEditNewPage<Location>
	{
	}
}
