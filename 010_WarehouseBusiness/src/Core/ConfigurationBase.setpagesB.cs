using System.Reflection;
using System.Runtime.CompilerServices;

namespace Warehouse.Business
{
	public abstract partial class ConfigurationBase
	{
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
