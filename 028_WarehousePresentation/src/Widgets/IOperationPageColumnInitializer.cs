using Mono.Addins;
using Warehouse.Component.ListView;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// An add-in at /Warehouse/Presentation/WbpOperationBase/InitializeColumn that an operation
	/// page hands each column of its grids (isSecond: of its second grid) once they are set, and
	/// the grid again when its columns are replaced.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/WbpOperationBase/InitializeColumn")]
	public interface IOperationPageColumnInitializer
	{
		void Initialize (WbpOperationBase page, ListView listView, Column column, bool isSecond);

		void Deinitialize (ListView listView);
	}
}
