using System.Runtime.CompilerServices;

namespace Warehouse.Business
{
	public abstract partial class ConfigurationBase
	{
		/// <summary>Sets a setting of a reference type (a string) as SetValueConfig does.</summary>
		protected void SetClassConfig<T> (ref T field, T value, [CallerMemberName] string name = null) where T : class
		{
			SetValueConfig (ref field, value, name);
		}
	}
}
