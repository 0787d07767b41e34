using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// An add-in at /Warehouse/Presentation/Dialogs/UserLogin: a login dialog of its own for the
	/// login actions it supports; UserLoginBase.Create uses the first one by Order.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/Dialogs/UserLogin")]
	public interface IUserLogin
	{
		int Order { get; }

		string Type { get; }

		string TypeFriendlyName { get; }

		bool IsCustomizable { get; }

		bool SupportsLoginAction (UserLoginBase.LoginAction action);

		UserLoginBase CreateDialog (UserLoginBase.LoginAction action);

		Image CreatePreview ();

		void ShowCustomization (ConfigurationHolder config, Workstation workstation);
	}
}
