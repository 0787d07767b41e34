using System.Reflection;

namespace Warehouse.Business
{
	public abstract partial class ConfigurationBase
	{
		/// <summary>The setting that a setter names: by its property's name, or by its DbKey.</summary>
		ConfigurationMemberAttribute Member (string name)
		{
			return (GetType ().GetProperty (name) ?? GetType ().GetProperties ().FirstOrDefault (property =>
				property.GetCustomAttribute<ConfigurationMemberAttribute> ()?.DbKey == name))?.GetCustomAttribute<ConfigurationMemberAttribute> ();
		}
	}
}
