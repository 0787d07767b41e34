using System.Reflection;
using Warehouse.Data;

namespace Warehouse.Business
{
	/// <summary>
	/// Marks a property that an exchanger writes as a column and reads back from one: the column's
	/// name, whether an import needs that column, and the field the column shows.
	/// </summary>
	[AttributeUsage (AttributeTargets.Property)]
	public class ExchangePropertyAttribute : Attribute
	{
		public string Name { get; }
		public bool Required { get; }
		public DataField Field { get; }

		public ExchangePropertyAttribute (string name, bool required, DataField field)
		{
			Name = name;
			Required = required;
			Field = field;
		}

		/// <summary>The marked properties of <paramref name="type"/> with their attributes, in declaration order.</summary>
		public static KeyValuePair<PropertyInfo, ExchangePropertyAttribute> [] GetProperties (Type type)
		{
			return type.GetProperties ()
				.Select (p => new KeyValuePair<PropertyInfo, ExchangePropertyAttribute> (p, p.GetCustomAttribute<ExchangePropertyAttribute> ()))
				.Where (p => p.Value != null).ToArray ();
		}
	}
}
