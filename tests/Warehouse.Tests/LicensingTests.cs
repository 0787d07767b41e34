using System.IO;
using System.Linq;
using Warehouse.Business;
using Warehouse.Data;
using Xunit;

namespace Warehouse.Tests
{
	public class LicensingTests : IDisposable
	{
		private readonly string folder = Path.Combine (Path.GetTempPath (), "licensing-tests-" + Guid.NewGuid ().ToString ("N"));
		private readonly string commonFolder = StoragePaths.CommonAppDataFolder;

		public LicensingTests ()
		{
			Directory.CreateDirectory (folder);
			StoragePaths.CommonAppDataFolder = folder;
		}

		public void Dispose ()
		{
			StoragePaths.CommonAppDataFolder = commonFolder;
			Directory.Delete (folder, true);
		}

		[Fact]
		public void TheLicenceFilesAreTheLicenseDataFilesOfTheCommonFolderAndNoneIsThere ()
		{
			Assert.Empty (BusinessDomain.GetLicenseData ());

			File.WriteAllBytes (Path.Combine (folder, "License(1.data"), new byte [] { 6, 1, 2 });
			File.WriteAllText (Path.Combine (folder, "settings.xml"), "<a/>");

			var data = Assert.Single (BusinessDomain.GetLicenseData ());
			Assert.Equal ("License(1.data", Path.GetFileName (data.Key));
			Assert.Equal (new byte [] { 6, 1, 2 }, data.Value);
		}

		[Fact]
		public void TheLicenceConsumersAreTheAddinsAtTheirExtensionPoint ()
		{
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));

			Mono.Addins.Addin root = Mono.Addins.AddinManager.Registry.GetAddinRoots ().Single (a => a.LocalId == "Warehouse");
			Assert.Contains ("/Warehouse/Business/LicenseConsumer", root.Description.ExtensionPoints.Cast<Mono.Addins.Description.ExtensionPoint> ().Select (p => p.Path));
			// The exchange's consumer (017) reads its licence keys through hidden strings as it is made,
			// and the kiosk's (020) its settings, which stop at their hidden names: the host logs that
			// and goes on without them.
			// Drivers that other tests connected join the list too (RegisterLicenseConsumer): only the add-ins' are counted.
			List<Type> types = Mono.Addins.AddinManager.GetExtensionNodes ("/Warehouse/Business/LicenseConsumer").Cast<Mono.Addins.TypeExtensionNode> ().Select (n => n.Type).ToList ();
			Assert.Equal (types.Count - 2, BusinessDomain.AllLicenseConsumers.Count (consumer => types.Contains (consumer.GetType ())));
			Assert.DoesNotContain (BusinessDomain.AllLicenseConsumers, consumer => consumer.GetType ().FullName == "Warehouse.Exchange.LicenseConsumer");
		}
	}
}
