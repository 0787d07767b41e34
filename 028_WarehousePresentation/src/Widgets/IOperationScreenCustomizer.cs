using Mono.Addins;
using Warehouse.Component.ListView;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// An add-in at /Warehouse/Presentation/WbpOperationBase/Customizer that adds its own page to
	/// an operation page's book and its own columns to the page's grids, by Order.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/WbpOperationBase/Customizer")]
	public interface IOperationScreenCustomizer
	{
		int Order { get; }

		void InitializePanel (WbpOperationBase wbpOperation, CustomEntityBook book);

		/// <summary>Adds the columns to the details grid, or to the totals grid when isTotals; before firstColumn where one is given.</summary>
		void InitializeGrid (WbpOperationBase wbpOperation, ListView listView, GridNavigator listViewGridNavigator, Column firstColumn, bool isTotals);

		void OnSetReadOnly (WbpOperationBase wbpOperation);
	}
}
