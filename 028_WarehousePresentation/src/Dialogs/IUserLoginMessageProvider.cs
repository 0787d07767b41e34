using Mono.Addins;
using Warehouse.Data;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// An add-in at /Warehouse/Presentation/Dialogs/UserLoginMessageProvider: a message the login
	/// dialog shows, when it has one, with its severity.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/Dialogs/UserLoginMessageProvider")]
	public interface IUserLoginMessageProvider
	{
		bool TryGetMessage (out string message, out ErrorSeverity severity);
	}
}
