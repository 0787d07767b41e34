namespace Warehouse.Business
{
	/// <summary>
	/// Marks a setting of a configuration class. The default is written as text and parsed to the
	/// property's type; a setting with a DbKey is kept in the database under that key, the others
	/// in the configuration file.
	/// </summary>
	[AttributeUsage (AttributeTargets.Property)]
	public class ConfigurationMemberAttribute : Attribute
	{
		public string DefaultValue { get; }

		public string DbKey { get; set; }

		public bool MigrateToDb { get; set; }

		public bool PerWorkstation { get; set; }

		/// <summary>The value is kept encrypted (Encryption) where it is stored.</summary>
		public bool Encrypted { get; set; }

		public ConfigurationMemberAttribute (string defaultValue)
		{
			DefaultValue = defaultValue;
		}
	}
}
