using Mono.Addins;

namespace Warehouse.Business
{
	/// <summary>
	/// The settings of an add-in, registered at /Warehouse/Business/Config; each configuration
	/// holder keeps one of each in its Addins, by type.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Business/Config")]
	public interface IConfigurationAddin
	{
	}
}
