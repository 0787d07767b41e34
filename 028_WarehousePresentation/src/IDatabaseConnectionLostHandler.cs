using Gtk;
using Mono.Addins;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Presentation
{
	/// <summary>
	/// An add-in at /Warehouse/Presentation/DatabaseConnectionLostHandler that takes part in the
	/// message the program shows when the database connection is lost: it may add its own buttons
	/// and handle the answer they give.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/DatabaseConnectionLostHandler")]
	public interface IDatabaseConnectionLostHandler
	{
		void OnErrorMessageCreated (MessageError messageError);

		/// <summary>True when the handler took the answer.</summary>
		bool OnErrorMessageResponse (ResponseType response);
	}
}
