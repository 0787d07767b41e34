using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Warehouse.Business
{
	/// <summary>
	/// Settings of an add-in, each a property marked with [ConfigurationMember]: they start at
	/// their defaults, a setting with a DbKey is read from the connected database and stored
	/// there when it changes.
	/// </summary>
	public abstract partial class ConfigurationBase
	{
		bool loaded;

		/// <summary>Sets the defaults, then what the connected database holds.</summary>
		internal void Load ()
		{
			foreach (PropertyInfo property in GetType ().GetProperties (BindingFlags.Public | BindingFlags.Instance)) {
				var member = property.GetCustomAttribute<ConfigurationMemberAttribute> ();
				if (member == null || !property.CanWrite)
					continue;
				string text = member.DbKey != null && BusinessDomain.IsDatabaseConnected ? BusinessDomain.DataAccessProvider.GetConfigurationByKey (member.DbKey) : null;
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
			if (loaded && member?.DbKey != null && BusinessDomain.IsDatabaseConnected)
				BusinessDomain.DataAccessProvider.SetConfiguration (member.DbKey, null, Convert.ToString (value, CultureInfo.InvariantCulture));
		}
	}
}
