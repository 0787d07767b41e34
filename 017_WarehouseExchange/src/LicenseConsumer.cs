/*
 * Reports whether the Exchange features are licensed: the consumer keeps the license found by
 * LicenseHelper and reports Valid exactly when one was found. The exporters and the importer read
 * Current to decide whether to cap row counts.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Licensing;

namespace Warehouse.Exchange
{
	[Extension("/Warehouse/Business/LicenseConsumer")]
	class LicenseConsumer : ILicenseConsumer
	{
		private License license;
		private static LicenseConsumer current;

		public LicenseConsumer()
		{
			Reinit();
		}

		#region ILicenseConsumer Members

		public string Name { get { return "Exchange"; } }
		public string Description { get { return Translator.GetString("Supports import and export"); } }
		public string LicenseType { get { return Translator.GetString("Exchange", "License Type"); } }
		public LicenseConsumerStatus Status { get { return license != null ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid; } }

		#endregion

		/// <summary>
		/// The instance comes from BusinessDomain on first access and is cached, so later calls
		/// reuse it and a changed license shows only after Reinit.
		/// </summary>
		public static LicenseConsumer Current { get { return current ?? (current = BusinessDomain.GetLicenseConsumer<LicenseConsumer>()); } }

		/// <summary>
		/// Replaces the stored license with a fresh lookup; the constructor also calls it, so
		/// Status is set from the start.
		/// </summary>
		public void Reinit()
		{
			license = new LicenseHelper().GetAnyLicense(false);
		}
	}
}
