using Mono.Addins;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>A page of the user editor, registered at /Warehouse/Presentation/EditNewUserPage.</summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/EditNewUserPage")]
	public interface IEditNewUserPage : IEditNewPage<User>
	{
	}
}
