using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Widgets;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>Makes or edits a user, with the pages at /Warehouse/Presentation/EditNewUserPage.</summary>
	public class EditNewUser : EditNewWithPages<User, IEditNewUserPage>
	{
		/// <param name="user">The user to edit, or null for a new one.</param>
		public EditNewUser (User user)
			: base (user, user?.Code, user?.Name, user == null ? Translator.GetString ("New user") : Translator.GetString ("Edit user"))
		{
			InitializePages<EditNewUserMainWidget> ("/Warehouse/Presentation/EditNewUserPage", "/Warehouse/Presentation/EditNewUserMainWidget",
				widget => widget.LoadSettings (Entity, nbkMain, pages));
		}

		protected override void CollectEntity (string code, string name)
		{
			Entity.Code = code;
			Entity.Name = name;
		}
	}
}
