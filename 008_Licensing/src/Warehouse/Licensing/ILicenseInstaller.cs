/*
 * Declares the add-in extension point at which license installers are registered and started
 * through Launch.
 */
using Mono.Addins;
namespace Warehouse.Licensing
{
	[Mono.Addins.TypeExtensionPoint("/Warehouse/Licensing/LicenseInstaller")]
	public interface ILicenseInstaller
	{
		bool Launch();

	}
}
