using Mono.Addins;

namespace Warehouse.Business.Licensing
{
	/// <summary>
	/// A component whose features depend on a licence. The add-ins register it at
	/// /Warehouse/Business/LicenseConsumer; BusinessDomain.AllLicenseConsumers lists them.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Business/LicenseConsumer")]
	public interface ILicenseConsumer
	{
		string Name { get; }

		string Description { get; }

		string LicenseType { get; }

		LicenseConsumerStatus Status { get; }

		/// <summary>Reads the licences again, after one was added or removed.</summary>
		void Reinit ();
	}
}
