using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Addins;
using Warehouse.Business.Licensing;
using Warehouse.Data;

namespace Warehouse.Business
{
	/// <summary>
	/// The licence consumers the add-ins register and the licence files installed on this machine.
	/// </summary>
	public static partial class BusinessDomain
	{
		static List<ILicenseConsumer> licenseConsumers;

		/// <summary>The consumers at /Warehouse/Business/LicenseConsumer, made once.</summary>
		public static IList<ILicenseConsumer> AllLicenseConsumers
		{
			get { return licenseConsumers ?? (licenseConsumers = AddinManager.GetExtensionObjects<ILicenseConsumer> ("/Warehouse/Business/LicenseConsumer").ToList ()); }
		}

		/// <summary>Every consumer reads the licences again.</summary>
		public static void ReinitLicenseConsumers ()
		{
			foreach (ILicenseConsumer consumer in AllLicenseConsumers)
				consumer.Reinit ();
		}

		/// <summary>A consumer that the program makes itself (a device driver) joins the add-in ones.</summary>
		public static void RegisterLicenseConsumer (ILicenseConsumer consumer)
		{
			AllLicenseConsumers.Add (consumer);
		}

		public static void UnregisterLicenseConsumer (ILicenseConsumer consumer)
		{
			AllLicenseConsumers.Remove (consumer);
		}

		public static T GetLicenseConsumer<T> () where T : ILicenseConsumer
		{
			return AllLicenseConsumers.OfType<T> ().FirstOrDefault ();
		}

		/// <summary>The version of this build (its library's).</summary>
		public static Version ApplicationVersion
		{
			get { return typeof (BusinessDomain).Assembly.GetName ().Version; }
		}

		/// <summary>The date this build was made (its library's file date): licences dated before it are outdated.</summary>
		public static DateTime ApplicationVersionDate
		{
			get { return File.GetLastWriteTimeUtc (typeof (BusinessDomain).Assembly.Location).Date; }
		}

		/// <summary>The open files that hold this process's claim on a licence code.</summary>
		public static Dictionary<string, FileStream> LicenseUsers { get; } = new Dictionary<string, FileStream> ();

		/// <summary>
		/// The licence files (License*.data in the common data folder, where new ones are saved) by
		/// file name, with their bytes.
		/// </summary>
		public static IEnumerable<KeyValuePair<string, byte []>> GetLicenseData ()
		{
			if (!Directory.Exists (StoragePaths.CommonAppDataFolder))
				yield break;

			foreach (string file in Directory.GetFiles (StoragePaths.CommonAppDataFolder, "License*.data"))
				yield return new KeyValuePair<string, byte []> (file, File.ReadAllBytes (file));
		}
	}
}
