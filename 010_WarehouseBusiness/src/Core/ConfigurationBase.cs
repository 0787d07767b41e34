using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Warehouse.Business
{
	/// <summary>
	/// Settings of an add-in, each a property marked with [ConfigurationMember]: they start at
	/// their defaults, a setting with a DbKey is read from the connected database and stored
	/// there when it changes; the others are kept by the holder (the configuration file) under
	/// the add-in's name and theirs.
	/// </summary>
	public abstract class ConfigurationBase : System.ComponentModel.INotifyPropertyChanged
	{
		bool loaded;
		ConfigurationHolder holder;

		/// <summary>Raised when a setting is changed once the settings are loaded.</summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>Sets the defaults, then what the connected database or the holder holds.</summary>
		internal void Load (ConfigurationHolder owner)
		{
			holder = owner;
			foreach (PropertyInfo property in GetType ().GetProperties (BindingFlags.Public | BindingFlags.Instance)) {
				var member = property.GetCustomAttribute<ConfigurationMemberAttribute> ();
				if (member == null || !property.CanWrite)
					continue;
				string text = member.DbKey == null ? holder.ReadConfigSetting (GetType ().Name + "." + property.Name) :
					BusinessDomain.IsDatabaseConnected ? BusinessDomain.DataAccessProvider.GetConfigurationByKey (member.DbKey) : null;
				if (member.Encrypted && !string.IsNullOrEmpty (text))
					text = Encryption.DecryptFromBase64 (text);
				SetText (property, text ?? member.DefaultValue);
			}
			loaded = true;
		}

		static object Parse (Type type, string text)
		{
			type = Nullable.GetUnderlyingType (type) ?? type;
			if (type == typeof (string))
				return text;
			return type.IsEnum ? Enum.Parse (type, text) : Convert.ChangeType (text, type, CultureInfo.InvariantCulture);
		}

		void SetText (PropertyInfo property, string text)
		{
			if (property.PropertyType == typeof (string) || !string.IsNullOrEmpty (text))
				property.SetValue (this, Parse (property.PropertyType, text));
		}

		protected void SetValueConfig<T> (ref T field, T value, [CallerMemberName] string name = null)
		{
			if (Equals (field, value))
				return;
			field = value;
			var member = Member (name);
			if (!loaded || member == null)
				return;
			PropertyChanged?.Invoke (this, new System.ComponentModel.PropertyChangedEventArgs (name));

			Store (member, name, value, true);
		}

		void Store (ConfigurationMemberAttribute member, string name, object value, bool saveDatabase)
		{
			string text = Convert.ToString (value, CultureInfo.InvariantCulture);
			if (member.Encrypted && !string.IsNullOrEmpty (text))
				text = Encryption.EncryptToBase64 (text);
			if (member.DbKey == null)
				holder.SaveConfigSetting (GetType ().Name + "." + name, text);
			else if (saveDatabase && BusinessDomain.IsDatabaseConnected)
				BusinessDomain.DataAccessProvider.SetConfiguration (member.DbKey, null, text);
		}

		/// <summary>Stores every setting again: those the holder keeps, and with <paramref name="saveDatabase"/> the database ones.</summary>
		internal void Save (bool saveDatabase)
		{
			foreach (PropertyInfo property in GetType ().GetProperties (BindingFlags.Public | BindingFlags.Instance)) {
				var member = property.GetCustomAttribute<ConfigurationMemberAttribute> ();
				if (member != null && property.CanWrite && holder != null)
					Store (member, property.Name, property.GetValue (this), saveDatabase);
			}
		}

		/// <summary>Stores one setting, named by its property.</summary>
		internal void Save (string name)
		{
			Store (Member (name), name, GetType ().GetProperty (name).GetValue (this), true);
		}

		/// <summary>The form of SetValueConfig the settings of a reference type (text) use.</summary>
		protected void SetClassConfig<T> (ref T field, T value, [CallerMemberName] string name = null) where T : class
		{
			SetValueConfig (ref field, value, name);
		}

		/// <summary>The setting that a setter names: by its property's name, or by its DbKey.</summary>
		ConfigurationMemberAttribute Member (string name)
		{
			return (GetType ().GetProperty (name) ?? GetType ().GetProperties ().FirstOrDefault (property =>
				property.GetCustomAttribute<ConfigurationMemberAttribute> ()?.DbKey == name))?.GetCustomAttribute<ConfigurationMemberAttribute> ();
		}
	}
}
