using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

namespace Warehouse.Business
{
	/// <summary>
	/// The program's settings. Each one is a property marked with [ConfigurationMember]: the
	/// constructor sets the defaults and then LoadConfigSettings reads what is stored.
	/// </summary>
	public abstract partial class ConfigurationHolder
	{
		#region Settings

		[ConfigurationMember ("")]
		public string Localization { get; set; }

		[ConfigurationMember ("", DbKey = "LocalizationCode")]
		public string LocalizationCode { get; set; }

		[ConfigurationMember ("warehouse")]
		public string LocalePackageFileName { get; set; }

		[ConfigurationMember ("false")]
		public bool UseSystemLocalization { get; set; }

		[ConfigurationMember ("true")]
		public bool Mode24Hours { get; set; }

		[ConfigurationMember ("Warehouse.Data.SQLite.DataProvider")]
		public string DbProvider { get; set; }

		[ConfigurationMember ("localhost")]
		public string DbServer { get; set; }

		[ConfigurationMember ("3306")]
		public uint DbServerPort { get; set; }

		[ConfigurationMember ("root")]
		public string DbUser { get; set; }

		[ConfigurationMember ("")]
		public string DbPassword { get; set; }

		[ConfigurationMember ("")]
		public string DbDatabase { get; set; }

		[ConfigurationMember ("20")]
		public int DbConnectTimeout { get; set; }

		[ConfigurationMember ("100")]
		public int DbCommandTimeout { get; set; }

		[ConfigurationMember ("false", DbKey = "VATIncluded")]
		public bool VATIncluded { get; set; }

		[ConfigurationMember ("false", DbKey = "RoundedPrices")]
		public bool RoundedPrices { get; set; }

		/// <summary>Operations produce what they lack from the items' recipes (Operation.AutomaticProduction).</summary>
		[ConfigurationMember ("false", DbKey = "AutoProduction")]
		public bool AutoProduction { get; set; }

		[ConfigurationMember ("2", DbKey = "CurrencyPrecision")]
		public int CurrencyPrecision { get; set; }

		[ConfigurationMember ("3", DbKey = "PurchaseCurrencyPrecision")]
		public int PurchaseCurrencyPrecision { get; set; }

		[ConfigurationMember ("3", DbKey = "QuantityPrecision")]
		public int QuantityPrecision { get; set; }

		[ConfigurationMember ("false", DbKey = "AllowNegativeAvailability")]
		public bool AllowNegativeAvailability { get; set; }

		[ConfigurationMember ("false", DbKey = "ItemsManagementUseLots")]
		public bool ItemsManagementUseLots { get; set; }

		[ConfigurationMember ("true", DbKey = "AutoGenerateItemCodes")]
		public bool AutoGenerateItemCodes { get; set; }

		[ConfigurationMember ("true", DbKey = "AutoGeneratePartnerCodes")]
		public bool AutoGeneratePartnerCodes { get; set; }

		[ConfigurationMember ("true", DbKey = "AutoGenerateLocationCodes")]
		public bool AutoGenerateLocationCodes { get; set; }

		[ConfigurationMember ("true", DbKey = "AutoGenerateUserCodes")]
		public bool AutoGenerateUserCodes { get; set; }

		[ConfigurationMember ("#", DbKey = "ItemCodePattern")]
		public string ItemCodePattern { get; set; }

		[ConfigurationMember ("#", DbKey = "PartnerCodePattern")]
		public string PartnerCodePattern { get; set; }

		[ConfigurationMember ("#", DbKey = "LocationCodePattern")]
		public string LocationCodePattern { get; set; }

		[ConfigurationMember ("#", DbKey = "UserCodePattern")]
		public string UserCodePattern { get; set; }

		[ConfigurationMember ("")]
		public string DocumentTemplatesFolder { get; set; }

		[ConfigurationMember ("")]
		public string BackupFolder { get; set; }

		[ConfigurationMember ("")]
		public string SmtpServer { get; set; }

		[ConfigurationMember ("25")]
		public int SmtpPort { get; set; }

		/// <summary>The address e-mail is sent from.</summary>
		[ConfigurationMember ("")]
		public string EmailSender { get; set; }

		#endregion

		protected ConfigurationHolder ()
		{
			foreach (var member in Members)
				SetText (member.Key, member.Value.DefaultValue);

			LoadConfigSettings ();
		}

		/// <summary>
		/// Reads the stored settings over the defaults.
		/// </summary>
		protected abstract void LoadConfigSettings ();

		/// <summary>
		/// Every setting of this holder with its attribute.
		/// </summary>
		protected IEnumerable<KeyValuePair<PropertyInfo, ConfigurationMemberAttribute>> Members =>
			GetType ().GetProperties (BindingFlags.Public | BindingFlags.Instance)
				.Select (p => new KeyValuePair<PropertyInfo, ConfigurationMemberAttribute> (p, p.GetCustomAttribute<ConfigurationMemberAttribute> ()))
				.Where (p => p.Value != null && p.Key.CanWrite);

		protected string GetText (PropertyInfo property)
		{
			return Convert.ToString (property.GetValue (this), CultureInfo.InvariantCulture);
		}

		protected void SetText (PropertyInfo property, string text)
		{
			Type type = Nullable.GetUnderlyingType (property.PropertyType) ?? property.PropertyType;
			object value;
			if (type == typeof (string))
				value = text;
			else if (string.IsNullOrEmpty (text))
				return;
			else if (type.IsEnum)
				value = Enum.Parse (type, text);
			else
				value = Convert.ChangeType (text, type, CultureInfo.InvariantCulture);
			property.SetValue (this, value);
		}

		private static PropertyInfo GetProperty<T> (Expression<Func<T>> setting)
		{
			if (setting.Body is MemberExpression member && member.Member is PropertyInfo property)
				return property;

			throw new ArgumentException ("The expression must name a setting property.", nameof (setting));
		}

		/// <summary>
		/// Reads one database setting again from the connected database.
		/// </summary>
		public void ReloadDatabaseSetting<T> (Expression<Func<T>> setting)
		{
			PropertyInfo property = GetProperty (setting);
			LoadDatabaseSetting (property, property.GetCustomAttribute<ConfigurationMemberAttribute> ());
		}

		/// <summary>
		/// Reads every database setting from the connected database; a setting it does not hold
		/// gets its default.
		/// </summary>
		public void DatabaseLoad ()
		{
			foreach (var member in Members)
				LoadDatabaseSetting (member.Key, member.Value);
		}

		private void LoadDatabaseSetting (PropertyInfo property, ConfigurationMemberAttribute member)
		{
			if (member?.DbKey == null)
				return;

			string text = BusinessDomain.DataAccessProvider.GetConfigurationByKey (member.DbKey);
			SetText (property, text ?? member.DefaultValue);
		}

		/// <summary>
		/// Stores one setting: a database setting in the connected database, the others in the
		/// configuration file.
		/// </summary>
		public void SaveSetting<T> (Expression<Func<T>> setting)
		{
			PropertyInfo property = GetProperty (setting);
			var member = property.GetCustomAttribute<ConfigurationMemberAttribute> ();
			if (member?.DbKey == null)
				SaveConfigSetting (property);
			else
				BusinessDomain.DataAccessProvider.SetConfiguration (member.DbKey, null, GetText (property));
		}

		/// <summary>
		/// Stores a setting that is not kept in the database; a holder without a file keeps it
		/// in memory only.
		/// </summary>
		protected virtual void SaveConfigSetting (PropertyInfo property)
		{
			SaveConfigSetting (property.Name, GetText (property));
		}

		/// <summary>Stores the text of a setting kept outside the database under <paramref name="key"/>.</summary>
		protected internal virtual void SaveConfigSetting (string key, string text)
		{
		}

		/// <summary>The stored text of a setting kept outside the database, or null.</summary>
		protected internal virtual string ReadConfigSetting (string key)
		{
			return null;
		}

		/// <summary>
		/// Gives the settings named, that hold no stored value, their custom defaults
		/// (ConfigurationProvider.CustomDefaults) and stores them.
		/// </summary>
		public void SaveCustomDefaults (ICollection<string> names)
		{
			foreach (var member in Members.Where (m => m.Value.DbKey == null && names.Contains (m.Key.Name) && ReadConfigSetting (m.Key.Name) == null).ToList ()) {
				SetText (member.Key, ConfigurationProvider.CustomDefaults [member.Key.Name]);
				SaveConfigSetting (member.Key);
			}
		}
	}
}
