using Gtk;
using Mono.Addins;
using Warehouse.Component.ListView;
using Warehouse.Data;

namespace Warehouse.Presentation
{
	/// <summary>
	/// An add-in at /Warehouse/Presentation/OperationChoose/Customizer that adds, by Order, its own
	/// filter beside an operation chooser's text filter and its own columns to the chooser's grid.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/OperationChoose/Customizer")]
	public interface IOperationChooseCustomizer
	{
		int Order { get; }

		/// <summary>Adds its filter beside the entry; <paramref name="key"/> names the chooser's last query, <paramref name="refresh"/> reads the operations again.</summary>
		void CustomizeFilter (Entry entry, string key, System.Action refresh);

		/// <summary>Adds its filter to the query the operations are read with.</summary>
		void GetFilter (DataQuery query);

		void AddAddonColumns (ColumnController columns);
	}
}
