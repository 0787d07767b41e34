using Gtk;
using Mono.Addins;
using Warehouse.Business.Operations;
using Warehouse.Presentation;

namespace Warehouse.Business.TouchOperations
{
	/// <summary>
	/// An add-in that puts its own editors on a touch-screen operation page, offers its
	/// configuration widgets there and has its say before the operation is saved.
	/// </summary>
	[TypeExtensionPoint ("/TouchScreen/OperationScreenCustomizers")]
	public interface ITouchOperationScreenCustomizer
	{
		/// <summary>The place of the customizer's widgets among the others'.</summary>
		int Order { get; }

		void InitializePage (WbpBase page, Operation operation, Alignment area);

		/// <summary>The widgets that configure the customizer, drawn in the theme given.</summary>
		object [] GetConfigurationWidgets (object valueEditorRelatedObject, object theme);

		/// <summary>Whether the operation may be saved as it stands.</summary>
		bool ValidateOperation (Operation operation);
	}
}
