using System.Reflection;

namespace Warehouse.Component
{
	public static class ObjectExtensions
	{
		/// <summary>The value of the public property named <paramref name="property"/>; null where the object has none.</summary>
		public static object GetPropertyValue (this object obj, string property)
		{
			return obj?.GetType ().GetProperty (property, BindingFlags.Public | BindingFlags.Instance)?.GetValue (obj);
		}
	}
}
