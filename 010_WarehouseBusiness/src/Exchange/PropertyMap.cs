using System.Reflection;

namespace Warehouse.Business.Exchange
{
	/// <summary>The column of an imported file that fills each exchange property of the imported type.</summary>
	public class PropertyMap : Dictionary<PropertyInfo, int>
	{
	}

	/// <summary>Told of each object read by an import with its row's number, its index and the rows' count; <paramref name="cancel"/> stops the import.</summary>
	public delegate void ImportObjectCallback<T> (T entity, long? ordinalNum, int currentNum, int totalNum, out bool cancel);
}
