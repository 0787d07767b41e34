/*
 * Registers the print-server settings as a configuration add-in under the business config
 * extension point. Each setting is marked per workstation and migrated to the database, and
 * carries a default given as a string. Setters delegate to ConfigurationBase: SetValueConfig for
 * the bool and int settings and SetClassConfig for the string. The static Addin property returns
 * the registered instance from the application's add-in table by type. License consumer info is
 * loaded from BusinessDomain once and then cached.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;

// ReSharper disable once CheckNamespace

namespace Warehouse.Hardware.Obrarix.PrintServer
{
	[Extension("/Warehouse/Business/Config")]
	public class PrintServerConfiguration: ConfigurationBase, IConfigurationAddin
	{
		#region License consumer private members

		private static LicenseConsumerInfo licenseConsumer;

		internal static LicenseConsumerInfo GetLicenseConsumer()
		{
			// The first non-null result is cached in the static field. A null result is not
			// cached, so the next call fetches again.
			return licenseConsumer ?? (licenseConsumer = BusinessDomain.GetLicenseConsumer<LicenseConsumerInfo>());
		}

		#endregion

		#region Constructors

		public PrintServerConfiguration()
		{
		}

		#endregion

		/// <summary>
		/// Инстанцията на този конфигурационен клас, регистриран като конфигурационно разширение (аддин).
		/// </summary>
		public static PrintServerConfiguration Addin => (PrintServerConfiguration)BusinessDomain.AppConfiguration.Addins[
			typeof(PrintServerConfiguration)];

		/// <summary>
		/// Дали е показвано предупреждение за ограничения на лиценза.
		/// </summary>
		public static bool LicenseLimitationWarningDisplayed { get; set; }

		/// <summary>
		/// The default "false" leaves the print server off on a workstation until it is enabled.
		/// </summary>
		[ConfigurationMember("false", DbKey = "PrintServerEnabled", MigrateToDb = true, PerWorkstation = true)]
		public bool PrintServerEnabled
		{
			get => this.printServerEnabled;
			set => this.SetValueConfig(ref this.printServerEnabled, value, nameof(this.PrintServerEnabled));
		}

		[ConfigurationMember("1", DbKey = "PrintServerLogicalAddress", MigrateToDb = true, PerWorkstation = true)]
		public string PrintServerLogicalAddress
		{
			get => this.printServerLogicalAddress;
			// A string is a reference type, which is why this setter goes through SetClassConfig
			// rather than SetValueConfig.
			set => this.SetClassConfig(ref this.printServerLogicalAddress, value, nameof(this.PrintServerLogicalAddress));
		}

		/// <summary>
		/// The default is "3"; the unit is not fixed here.
		/// </summary>
		[ConfigurationMember("3", DbKey = "PrintServerPollInterval", MigrateToDb = true, PerWorkstation = true)]
		public int PrintServerPollInterval
		{
			get => this.printServerPollInterval;
			set => this.SetValueConfig(ref this.printServerPollInterval, value, nameof(this.PrintServerPollInterval));
		}

		#region Private members

		private bool printServerEnabled;
		private string printServerLogicalAddress;
		private int printServerPollInterval;

		#endregion
	}
}
