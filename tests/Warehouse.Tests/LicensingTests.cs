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
			// the consumers are listed once, from the add-in host's instances: both are made anew here, as at the program's
			// start, and not taken from an earlier test that had the kiosk's settings registered; the list the later tests
			// had (whose consumers keep their first instance, as LicenseConsumer.Current does) is put back
			System.Reflection.FieldInfo list = typeof (BusinessDomain).GetField ("licenseConsumers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			object earlier = list.GetValue (null);
			if (Mono.Addins.AddinManager.IsInitialized)
				Mono.Addins.AddinManager.Shutdown ();
			list.SetValue (null, null);
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
			try {
				Mono.Addins.Addin root = Mono.Addins.AddinManager.Registry.GetAddinRoots ().Single (a => a.LocalId == "Warehouse");
				Assert.Contains ("/Warehouse/Business/LicenseConsumer", root.Description.ExtensionPoints.Cast<Mono.Addins.Description.ExtensionPoint> ().Select (p => p.Path));
				// The exchange's consumer (017) reads its licence keys through hidden strings as it is made,
				// and the kiosk's (020) its settings, which stop at their hidden names: the host logs that
				// and goes on without them.
				List<Type> types = Mono.Addins.AddinManager.GetExtensionNodes ("/Warehouse/Business/LicenseConsumer").Cast<Mono.Addins.TypeExtensionNode> ().Select (n => n.Type).ToList ();
				Assert.Equal (types.Count - 2, BusinessDomain.AllLicenseConsumers.Count);
				Assert.DoesNotContain (BusinessDomain.AllLicenseConsumers, consumer => consumer.GetType ().FullName == "Warehouse.Exchange.LicenseConsumer");
			} finally {
				list.SetValue (null, earlier);
			}
		}
	}
}
